/*
 * Holds two entry points: an installer class run by the setup engine and the application's startup
 * class. On commit the installer looks for WelviVia.exe in the install folder and, if the user
 * agrees, starts it with -S. Before install it asks for a language and stores it in the current
 * user's registry, and uninstall removes that key. AppMain keeps a single running copy. If another
 * same-named process owns the expected window, AppMain restores that window, forwards the first
 * argument and returns; otherwise it kills that process tree and starts the WPF App.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using WelviVia.Page.Main;
using PelriRio.Utils;

namespace WelviVia
{
    /// <summary>
    /// RunInstaller(true) lets installutil and setup custom actions find and run this installer.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class WelviViaInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        public WelviViaInstaller()
        {
            InitializeComponent();
        }

        public static void Main()
        {
            Console.WriteLine("Usage : installutil.exe Installer.exe ");
        }


        private void MyInstaller_Committing(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            Console.WriteLine("");
            Console.WriteLine("Committing Event occured.");
            Console.WriteLine("");
        }
        /// <summary>
        /// Runs after the base commit and swallows every error, so a failure here only writes a
        /// warning and never fails the installation.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            try
            {
                string targetDir = null;
                if (Context != null && Context.Parameters != null)
                {
                    // targetdir comes from the install context parameters; when it is missing or
                    // empty, the folder of this assembly is used instead.
                    targetDir = Context.Parameters["targetdir"];
                }

                if (string.IsNullOrEmpty(targetDir))
                {
                    // fallback to the directory of this installer assembly
                    string fallback = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    targetDir = fallback + Path.DirectorySeparatorChar;
                }

                // Trailing separators are trimmed before joining, so a folder given with or
                // without a final separator yields the same exe path.
                string welviViaPath = Path.Combine(targetDir.TrimEnd('\\', '/'), "WelviVia.exe");
                if (File.Exists(welviViaPath))
                {
                    // ask user if they want to start WelviVia (only if interactive)
                    bool doStart = false;
                    // The prompt appears only in an interactive session; a silent install never
                    // starts the app.
                    if (Environment.UserInteractive)
                    {
                        try
                        {
                            doStart = MessageBox.Show("是否在安装完成后立即启动 WelviVia？", "安装完成", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
                        }
                        catch
                        {
                            // if MessageBox unavailable (non-interactive), default to false
                            doStart = false;
                        }
                    }
                    else
                    {
                        // In silent/non-interactive mode, do not start WelviVia by default
                        doStart = false;
                    }

                    if (doStart)
                    {
                        // -S is the switch App.OnStartup turns into Global.gl_runAsConfig, and the
                        // working directory is the exe's own folder.
                        var startInfo = new ProcessStartInfo
                        {
                            FileName = welviViaPath,
                            Arguments = "-S",
                            UseShellExecute = true,
                            WorkingDirectory = Path.GetDirectoryName(welviViaPath)
                        };
                        Process.Start(startInfo);
                    }
                }
                else
                {
                    try
                    {
                        // Writing to the event log can fail on its own, for example when the
                        // source is not registered and rights are missing, so that failure is
                        // ignored too.
                        EventLog.WriteEntry("WelviViaInstaller", "WelviVia.exe not found at: " + welviViaPath, EventLogEntryType.Warning);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    EventLog.WriteEntry("WelviViaInstaller", "Failed to launch WelviVia: " + ex.ToString(), EventLogEntryType.Warning);
                }
                catch { }
            }
        }
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
        }


/// <summary>
/// Shows the language dialog. Confirming stores the Language value under the current user's key,
/// while cancelling throws InstallException, which stops the install.
/// </summary>
public void WelviViaInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            var getLang = new Config.WpfLangAndZone(true);
            if (getLang.ShowDialog() == true)
            {
                // 用户确认选择，继续安装
                string stLang = getLang.CurLangName;
                try
                {
                    // CreateSubKey opens the key, or creates it if missing; a write failure is
                    // only printed to the console, so installation continues.
                    var oRegistry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\YourCompany\YourApp");
                    oRegistry.SetValue("Language", stLang);
                    oRegistry.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to save language setting: " + ex.Message);
                }
            }
            else
            {
                // 用户取消选择，取消安装
                throw new InstallException("用户取消了语言选择，安装终止。");
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

        }

        /// <summary>
        /// Removes the key written before install. Passing false avoids an exception when the key
        /// is already gone, and any other failure is ignored.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            try
            {
                // 删除注册表中的安装信息
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\YourCompany\YourApp", false);
            }
            catch
            {
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.BeforeInstall += new InstallEventHandler(WelviViaInstaller_BeforeInstall);
        }
    }
    public static class AppMain
    {
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        const int SW_SHOWNOMAL = 1;

        /// <summary>
        /// WPF requires its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Only one other copy is considered; if it cannot take over the request, it is killed
            // and this copy starts instead.
            Process instance = FindSameNameProcess();
            if (instance != null)
            {
                if (HandleRunningInstance(instance, args.Length > 0 ? args[0] : null))
                {
                    return;
                }
                else
                {
                    //杀死进程
                    TaskKillByPid(instance.Id);
                }
            }

            //程序初始化

            try
            {
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception e)
            {
                PelriRio.Utils.Clog.E(e, "APP");
            }

        }
        /// <summary>
        /// Returns true only if the other process's main window has the title searched for and can
        /// be brought to the front. The first argument, if any, is then sent to that window through
        /// WM_COPYDATA and again as message 2078 with the same data.
        /// </summary>
        private static bool HandleRunningInstance(Process instance, string sendStr)
        {
            var hw= WinUtils.FindWindow(null, "WelviVia.Page.Main.MainViewModel");
            if (instance.MainWindowHandle != hw)
            {
                return false;
            }
            ShowWindowAsync(hw, SW_SHOWNOMAL);
            if (!SetForegroundWindow(hw))
            {
                return false;
            }
            if (sendStr != null)
            {
                //发送消息
                int count = Encoding.Default.GetBytes(sendStr).Length;
                var _copyData = new WinUtils.COPYDATASTRUCT();
                _copyData.dwData = (IntPtr)0;
                _copyData.cbData = count + 1;
                _copyData.lpData = sendStr;

                WinUtils.SendMessage(hw, WinUtils.WM_COPYDATA, 0,ref _copyData);
                WinUtils.SendMessage(hw, 2078, 0,ref _copyData);
            }
            return true;
        }
        /// <summary>
        /// Returns the first process, other than this one, with the same process name, or null.
        /// </summary>
        private static Process FindSameNameProcess()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    return process;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs taskkill in a hidden cmd shell: /t also ends child processes and -f forces them.
        /// The trailing &amp;exit closes the shell so that WaitForExit returns.
        /// </summary>
        static void TaskKillByPid(int PID)
        {
            //杀死进程 
            Process taskkill = new Process();
            taskkill.StartInfo.FileName = "cmd.exe";
            taskkill.StartInfo.UseShellExecute = false;
            taskkill.StartInfo.RedirectStandardInput = true;
            taskkill.StartInfo.RedirectStandardOutput = true;
            taskkill.StartInfo.RedirectStandardError = true;
            taskkill.StartInfo.CreateNoWindow = true;
            taskkill.Start();
            string killcmd = string.Format("taskkill /pid {0} -t -f", PID);
            taskkill.StandardInput.WriteLine(killcmd + "&exit");
            taskkill.StandardInput.AutoFlush = true;
            taskkill.WaitForExit();
            taskkill.Close();
        }
    }
}
