/*
 * Holds fixed server addresses and resolves the deploy folder, either a default one under the
 * user's local application data or a path the user saved under a current-user registry key.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace GarmeNix.Features
{
    public static class AppSettings
    {
        public const string ServerUrl = "http://203.0.113.10";
        public const string CosFileBase = "https://files.example";

        private const string RegSubKey = @"Software\GarmeNix";

        public static string DeployRoot
        {
            get
            {
                // The path is rebuilt on each read and the folder is created if absent, so callers
                // always receive an existing directory; CreateDirectory does nothing when it
                // already exists.
                string root = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "RenroRo", "Deploy");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>
        /// 从注册表读取用户保存的部署目录，未设置返回 null
        /// </summary>
        public static string SavedDeployPath
        {
            get
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(RegSubKey))
                    {
                        if (key != null)
                        {
                            var val = key.GetValue("DeployPath");
                            if (val != null)
                            {
                                string p = val.ToString();
                                // A stored path is returned only if the folder still exists; a
                                // missing key or value, a stale path or any registry exception all
                                // yield null.
                                if (Directory.Exists(p)) return p;
                            }
                        }
                    }
                }
                catch { }
                return null;
            }
            set
            {
                try
                {
                    // CreateSubKey opens the key or creates it; exceptions are swallowed, so a
                    // failed save gives no notice to the caller.
                    using (var key = Registry.CurrentUser.CreateSubKey(RegSubKey))
                    {
                        key?.SetValue("DeployPath", value);
                    }
                }
                catch { }
            }
        }
    }
}
