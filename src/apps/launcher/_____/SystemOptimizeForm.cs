/*
 * Runs three maintenance actions from one dialog, each from its own button: a game boost through
 * GameBoostEngine, temp-file cleanup through TempCleaner and a DNS cache flush through ipconfig.
 * All work runs synchronously on the UI thread. Each handler disables its button, sets the status
 * label and sends progress to AppendLog, which writes timestamped lines into the read-only log
 * box. TempCleaner reports through the same (message, level) callback and returns a count of
 * removed entries that the form prints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Principal;
using System.IO;

namespace GarmeNix.Modules.SysOptimize
{
    public class SystemOptimizeForm : Form
    {
        private TextBox txtLog;
        private Button btnGameBoost, btnCleanTemp, btnFlushDNS;
        private Label lblStatus;
        private string logDir;

        public SystemOptimizeForm()
        {
            logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenroRo", "Logs");
            InitializeUI();
            // Runs after InitializeUI because AppendLog writes to txtLog, which must exist first.
            CheckAdmin();
        }

        private void InitializeUI()
        {
            this.Text = "系统优化 - norsarex";
            this.Size = new Size(700, 550);
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = Color.FromArgb(32, 32, 32);
            this.ForeColor = Color.White;
            this.Font = new Font("微软雅黑", 9f);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            var lblTitle = new Label { Text = "系统优化", Font = new Font("微软雅黑", 16f, FontStyle.Bold), ForeColor = Color.FromArgb(0, 122, 204), AutoSize = true, Location = new Point(25, 20) };

            btnGameBoost = new Button
            {
                Text = "一键游戏优化", Size = new Size(200, 50),
                Location = new Point(25, 70),
                BackColor = Color.FromArgb(0, 122, 204), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Font = new Font("微软雅黑", 11f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btnGameBoost.FlatAppearance.BorderSize = 0;
            btnGameBoost.Click += BtnGameBoost_Click;

            btnCleanTemp = new Button
            {
                Text = "清理临时文件", Size = new Size(200, 50),
                Location = new Point(240, 70),
                BackColor = Color.FromArgb(46, 204, 113), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Font = new Font("微软雅黑", 11f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btnCleanTemp.FlatAppearance.BorderSize = 0;
            btnCleanTemp.Click += BtnCleanTemp_Click;

            btnFlushDNS = new Button
            {
                Text = "刷新DNS缓存", Size = new Size(200, 50),
                Location = new Point(455, 70),
                BackColor = Color.FromArgb(155, 89, 182), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Font = new Font("微软雅黑", 11f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btnFlushDNS.FlatAppearance.BorderSize = 0;
            btnFlushDNS.Click += BtnFlushDNS_Click;

            txtLog = new TextBox
            {
                Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = true,
                Size = new Size(650, 330), Location = new Point(25, 140),
                BackColor = Color.FromArgb(20, 20, 20), ForeColor = Color.FromArgb(180, 200, 180),
                Font = new Font("Consolas", 9f), BorderStyle = BorderStyle.FixedSingle
            };

            lblStatus = new Label { Text = "就绪", ForeColor = Color.FromArgb(120, 120, 120), AutoSize = true, Location = new Point(25, 485) };

            Controls.Add(lblTitle);
            Controls.Add(btnGameBoost);
            Controls.Add(btnCleanTemp);
            Controls.Add(btnFlushDNS);
            Controls.Add(txtLog);
            Controls.Add(lblStatus);
        }

        private void CheckAdmin()
        {
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            // The result is only logged; no button is disabled, so each action still runs and
            // reports its own failures.
            if (!isAdmin) AppendLog("警告：当前未以管理员权限运行，部分功能可能受限", "WARN");
            else AppendLog("管理员权限已确认", "OK");
        }

        private void BtnGameBoost_Click(object sender, EventArgs e)
        {
            // The button is disabled before the work because AppendLog pumps messages, and a
            // second click could otherwise start a nested run; finally re-enables it even after an
            // exception.
            btnGameBoost.Enabled = false;
            lblStatus.Text = "正在执行游戏优化...";
            AppendLog("===== 开始游戏优化 =====", "INFO");

            try
            {
                var engine = new GameBoostEngine();
                // Engine messages keep their level, so the engine's log appears between the start
                // and end banners.
                engine.LogEvent += (msg, level) => AppendLog(msg, level);
                engine.Execute();

                AppendLog("===== 游戏优化完成 =====", "OK");
                lblStatus.Text = "游戏优化完成";
            }
            catch (Exception ex)
            {
                AppendLog($"错误: {ex.Message}", "FAIL");
                lblStatus.Text = "游戏优化失败";
            }
            finally { btnGameBoost.Enabled = true; }
        }

        private void BtnCleanTemp_Click(object sender, EventArgs e)
        {
            btnCleanTemp.Enabled = false;
            lblStatus.Text = "正在清理临时文件...";

            try
            {
                // The lambda adapts AppendLog to TempCleaner's callback; the returned total sums
                // directory entries, the recycle bin and browser caches.
                int cleaned = TempCleaner.CleanAll((msg, level) => AppendLog(msg, level));
                AppendLog($"临时文件清理完成，共清理 {cleaned} 项", "OK");
                lblStatus.Text = "清理完成";
            }
            catch (Exception ex)
            {
                AppendLog($"清理失败: {ex.Message}", "FAIL");
                lblStatus.Text = "清理失败";
            }
            finally { btnCleanTemp.Enabled = true; }
        }

        private void BtnFlushDNS_Click(object sender, EventArgs e)
        {
            btnFlushDNS.Enabled = false;
            lblStatus.Text = "正在刷新DNS...";

            try
            {
                // The hidden window and CreateNoWindow keep a console from appearing; WaitForExit
                // blocks the UI thread until ipconfig finishes.
                var psi = new System.Diagnostics.ProcessStartInfo("ipconfig", "/flushdns")
                {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                var proc = System.Diagnostics.Process.Start(psi);
                proc.WaitForExit();
                // A nonzero exit code is turned into an exception so it takes the same failure
                // path as a launch error.
                if (proc.ExitCode != 0) throw new Exception($"退出码 {proc.ExitCode}");
                AppendLog("DNS缓存已刷新", "OK");
                lblStatus.Text = "DNS刷新完成";
            }
            catch (Exception ex)
            {
                AppendLog($"DNS刷新失败: {ex.Message}", "FAIL");
                lblStatus.Text = "DNS刷新失败";
            }
            finally { btnFlushDNS.Enabled = true; }
        }

        private void AppendLog(string msg, string level)
        {
            // Each line has the form [HH:mm:ss] [LEVEL] message, for example [14:03:07] [WARN]
            // followed by the text.
            txtLog.AppendText($"[{DateTime.Now:HH:mm:ss}] [{level}] {msg}\r\n");
            txtLog.ScrollToCaret();
            // The calling work runs on the UI thread, so without DoEvents the box would only
            // repaint after the handler returns.
            Application.DoEvents();
        }
    }

    /// <summary>
    /// Deletes the contents of several temp and cache folders and empties the recycle bin, logging
    /// each step and counting what it removed.
    /// </summary>
    public static class TempCleaner
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        public static int CleanAll(Action<string, string> log)
        {
            int cleaned = 0;
            log("--- 开始清理临时文件 ---", "INFO");

            cleaned += CleanDirectory(Path.GetTempPath(), "用户临时文件夹", log);
            // SystemRoot gives the Windows folder, so this line and the next target its Temp and
            // Prefetch subfolders.
            cleaned += CleanDirectory(Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "Temp"), "Windows临时文件夹", log);
            cleaned += CleanDirectory(Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "Prefetch"), "预取文件", log);
            cleaned += CleanRecycleBin(log);
            cleaned += CleanBrowserCache(log);

            log($"--- 清理完成，共清理 {cleaned} 项 ---", "OK");
            return cleaned;
        }

        private static int CleanDirectory(string path, string name, Action<string, string> log)
        {
            int cleaned = 0;
            // A missing folder is logged as a warning and adds zero to the total.
            if (!Directory.Exists(path)) { log($"  {name}: 目录不存在", "WARN"); return 0; }

            try
            {
                var dir = new DirectoryInfo(path);
                // Each entry is deleted on its own and failures such as locked files are skipped
                // silently, so only successful deletes count. Three files with one locked plus two
                // subfolders gives 4. Subfolders are removed recursively but count as one item
                // each.
                foreach (var file in dir.GetFiles()) { try { file.Delete(); cleaned++; } catch { } }
                foreach (var sub in dir.GetDirectories()) { try { sub.Delete(true); cleaned++; } catch { } }
                log($"  {name}: 清理 {cleaned} 项", "OK");
            }
            catch (Exception ex) { log($"  {name}: 清理失败 - {ex.Message}", "FAIL"); }

            return cleaned;
        }

        private static int CleanRecycleBin(Action<string, string> log)
        {
            try
            {
                // A null root path targets the recycle bins of all drives, and 0x07 combines the
                // no-confirmation, no-progress and no-sound flags. The method returns 1 whenever
                // the call does not throw, however many items were removed.
                SHEmptyRecycleBin(IntPtr.Zero, null, 0x07);
                log("  回收站: 已清空", "OK");
                return 1;
            }
            catch (Exception ex) { log($"  回收站: 清理失败 - {ex.Message}", "WARN"); return 0; }
        }

        private static int CleanBrowserCache(Action<string, string> log)
        {
            int cleaned = 0;
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Only the Default profile's cache folder for each of the two browsers is cleared; a
            // missing folder is logged and adds zero.
            string chromeCache = Path.Combine(local, @"Google\Chrome\User Data\Default\Cache");
            cleaned += CleanDirectory(chromeCache, "Chrome缓存", log);

            string edgeCache = Path.Combine(local, @"Microsoft\Edge\User Data\Default\Cache");
            cleaned += CleanDirectory(edgeCache, "Edge缓存", log);

            return cleaned;
        }
    }
}
