using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarmeNix.Modules.SysOptimize;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    public class SystemOptimizeFormTests
    {
        // Opens the window as a user would, clicks the button with this text and returns the log box.
        private static string Click(string buttonText)
        {
            using (var form = new SystemOptimizeForm())
            {
                form.Show();
                form.Controls.OfType<Button>().Single(b => b.Text == buttonText).PerformClick();
                return form.Controls.OfType<TextBox>().Single().Text;
            }
        }

        // Clicks with the named Windows tool exiting with an error, as it does without rights or without the power plan.
        private static string ClickWithFailingTool(string tool, string buttonText)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, tool), "#!/bin/sh\nexit 1\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, tool)).WaitForExit();
            return ClickWithPath(dir + ":" + Environment.GetEnvironmentVariable("PATH"), buttonText);
        }

        // Clicks with PATH set to this value, then puts PATH back.
        private static string ClickWithPath(string newPath, string buttonText)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", newPath);
            try { return Click(buttonText); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        [Fact]
        public void WindowOpensWithItsButtonsAndReportsAdmin()
        {
            using (var form = new SystemOptimizeForm())
            {
                var texts = form.Controls.OfType<Button>().Select(b => b.Text).ToArray();
                Assert.Equal(new[] { "一键游戏优化", "清理临时文件", "刷新DNS缓存" }, texts);
                Assert.Contains("[OK] 管理员权限已确认", form.Controls.OfType<TextBox>().Single().Text);
            }
        }

        [Fact]
        public void GameBoostWritesGameModeAndDvrValues()
        {
            string log = Click("一键游戏优化");

            Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\GameBar", "AllowAutoGameMode", null));
            Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\GameBar", "AutoGameModeEnabled", null));
            Assert.Equal(0, Registry.GetValue(@"HKEY_CURRENT_USER\System\GameConfigStore", "GameDVR_Enabled", null));
            Assert.Equal(0, Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\GameDVR", "AppCaptureEnabled", null));
            Assert.DoesNotContain("[FAIL]", log);
            Assert.EndsWith("[OK] ===== 游戏优化完成 =====\r\n", log);
        }

        [Fact]
        public void GameBoostStepThatFailsIsLoggedAndTheOthersStillRun()
        {
            string log = ClickWithPath("/nonexistent", "一键游戏优化");

            Assert.Contains("[FAIL]   电源计划: 切换失败", log);
            Assert.Contains("[OK]   游戏模式: 已开启", log);
            Assert.Contains("[OK]   游戏录制(Game DVR): 已关闭", log);
            Assert.EndsWith("[OK] ===== 游戏优化完成 =====\r\n", log);

            log = ClickWithFailingTool("powercfg", "一键游戏优化");
            Assert.Contains("[FAIL]   电源计划: 切换失败 - 退出码 1", log);
            Assert.DoesNotContain("已切换为高性能", log);
        }

        [Fact]
        public void CleanTempEmptiesTheTempFoldersAndReportsTheCount()
        {
            // Safety: this job deletes everything in the temp folder; the test command points TMPDIR at a scratch folder.
            Assert.NotEqual("/tmp/", Path.GetTempPath());
            string[] temps = { Path.GetTempPath(), Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "Temp") };
            foreach (string temp in temps)
            {
                Directory.CreateDirectory(Path.Combine(temp, "sub"));
                File.WriteAllText(Path.Combine(temp, "sub", "x.tmp"), "x");
                File.WriteAllText(Path.Combine(temp, "y.tmp"), "y");
            }

            string log = Click("清理临时文件");

            foreach (string temp in temps)
            {
                Assert.False(Directory.Exists(Path.Combine(temp, "sub")));
                Assert.False(File.Exists(Path.Combine(temp, "y.tmp")));
            }
            var done = System.Text.RegularExpressions.Regex.Match(log, @"\[OK\] 临时文件清理完成，共清理 (\d+) 项");
            Assert.True(done.Success, log);
            Assert.True(int.Parse(done.Groups[1].Value) >= 4, log);
        }

        [Fact]
        public void FlushDnsReportsSuccessAndFailure()
        {
            Assert.Contains("[OK] DNS缓存已刷新", Click("刷新DNS缓存"));

            string log = ClickWithFailingTool("ipconfig", "刷新DNS缓存");
            Assert.Contains("[FAIL] DNS刷新失败: 退出码 1", log);
            Assert.DoesNotContain("DNS缓存已刷新", log);
        }
    }
}
