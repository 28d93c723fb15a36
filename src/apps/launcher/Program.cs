using System;
using System.Windows.Forms;
using GarmeNix.Modules.SysOptimize;

namespace GarmeNix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new SystemOptimizeForm());
        }
    }
}
