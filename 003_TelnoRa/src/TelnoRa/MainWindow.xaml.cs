/*
 * Shows a list of status messages and handles two jobs: switching the UI language and launching a
 * downloaded MSI installer. The window is its own DataContext, and every handler reports through
 * AddMsg into MListMsg. On load, the language setting read via IMJini is applied: the thread
 * cultures are set and the matching string resource dictionary is moved to the end of the
 * application's merged dictionaries. UpgradeSys checks the shared state in gl.Global in order and,
 * if every check passes, starts msiexec and exits the process two seconds later.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using TelnoRa.behavior;

namespace TelnoRa
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged is raised only when a different collection instance is assigned; the
        /// collection reports added and removed items itself.
        /// </summary>
        public BindableCollection<string> MListMsg
        {
            get => _mListMsg;
            set
            {
                if (Equals(_mListMsg, value))
                    return;
                _mListMsg = value;
                OnPropertyChanged();
            }
        }
        private BindableCollection<string> _mListMsg = new BindableCollection<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var systemCultureName = Thread.CurrentThread.CurrentCulture.Name;
            // Reads the LANG entry under SYS, passing the thread's culture name as the third
            // argument, and applies it without saving.
            MainWindow.ChangeCulture(PelriRio.Utils.IMJini.GetInstance().GetString("SYS", "LANG", systemCultureName));
            MainWindow.SetCurLanguage();
        }

        public static void ChangeCulture(string lang, bool bSave = false)
        {
            // An unknown culture name makes this constructor throw; only the current thread's
            // cultures change.
            CultureInfo cInfo = new CultureInfo(lang);
            Thread.CurrentThread.CurrentCulture = cInfo;
            Thread.CurrentThread.CurrentUICulture = cInfo;
            // With bSave the name is written back to the same SYS/LANG entry that Window_Loaded
            // reads.
            if (bSave)
            {
                PelriRio.Utils.IMJini.GetInstance().PutString("SYS", "LANG", lang).Commit();
            }
            SetCurLanguage();
        }

        private static void SetCurLanguage()
        {
            var cultureName = Thread.CurrentThread.CurrentUICulture.Name;

            // Only dictionaries with a Source can be matched by file name, so dictionaries without
            // one are skipped.
            var dicResources = new List<ResourceDictionary>();
            foreach (ResourceDictionary dicSource in Application.Current.Resources.MergedDictionaries)
            {
                if (dicSource.Source != null)
                {
                    dicResources.Add(dicSource);
                }
            }

            // For example, UI culture "zh-CN" looks for "Style/StringResource.zh-CN.xaml"; if that
            // is not already merged, the neutral "Style/StringResource.xaml" is tried.
            var requestedCulture = $"Style/StringResource.{cultureName}.xaml";
            var s = dicResources.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (s == null)
            {
                requestedCulture = $"Style/StringResource.xaml";
                s = dicResources.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }
            // Removing and re-adding moves the dictionary to the end of MergedDictionaries, where
            // WPF lookup finds its keys before the keys of earlier dictionaries; if neither file
            // is merged, nothing changes.
            if (s != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(s);
                Application.Current.Resources.MergedDictionaries.Add(s);
            }
        }

        private void OnUpgrade(object sender, RoutedEventArgs e)
        {
            UpgradeSys(true);
        }

        private void OnDownloadVersion(object sender, RoutedEventArgs e)
        {
            AddMsg("下载");
        }

        private void OnCheckVersion(object sender, RoutedEventArgs e)
        {
            AddMsg("检查");
        }

        private void OnRecoverOld(object sender, RoutedEventArgs e)
        {
            AddMsg("恢复");
        }

        public void UpgradeSys(bool v)
        {
            MListMsg.Clear();
            try
            {
                // The checks run in order: download flag and file on disk, then checksum match,
                // then a confirmation only when no upgrade is flagged as needed. The first check
                // that fails adds its message and returns.
                if (!gl.Global.gl_newversionDnld || !System.IO.File.Exists(gl.Global.gl_localMsiPath))
                {
                    AddMsg("新版安装文件尚未下载, 请先下载！");
                    return;
                }
                if (!gl.Global.gl_cloudMD5.Equals(gl.Global.gl_localMD5))
                {
                    AddMsg("下载的新版安装文件已损坏，请重新下载！");
                    return;
                }

                if (!gl.Global.gl_needUpgrade)
                {
                    if (!DialogAsk.Yes(this, "已是最新版本。你一定要升级吗?"))
                        return;
                }

                AddMsg("启动安装程序");
                try
                {
                    // Gives, for example, /i "C:\dir\setup.msi"; the quotes keep a path with
                    // spaces as one argument.
                    string argument = string.Format("/{0} \"{1}\"", "i", gl.Global.gl_localMsiPath);
                    ProcessStartInfo startInfo = new ProcessStartInfo("msiexec.exe", argument);
                    startInfo.UseShellExecute = false;
                    startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    Process p = new Process();
                    p.StartInfo = startInfo;
                    p.Start();

                    AddMsg("安装程序已启动，本程序将退出，请等待安装完成后，重新启动！");
                    // The exit runs as a thread-pool continuation after 2000 ms, so the UI stays
                    // responsive and the last message can be seen; the exit code is 0.
                    System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ => System.Environment.Exit(0));
                }
                catch (Exception ee)
                {
                    AddMsg("升级错误: " + ee.Message);
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        private void AddMsg(string msg)
        {
            MListMsg.Add(msg);
        }

        /// <summary>
        /// Runs Command through "cmd.exe /C" with no window and returns its exit code; Timeout is
        /// in milliseconds.
        /// </summary>
        public static int ExecuteCommand(string Command, int Timeout)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/C " + Command);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Process p = Process.Start(startInfo);
            try
            {
                // On timeout the exception goes to the caller while the child keeps running;
                // finally still releases the Process handle.
                if (!p.WaitForExit(Timeout))               // Waits here for the process to exit.
                    throw new TimeoutException("Command did not exit within the timeout.");
                int rc = p.ExitCode;
                return rc;
            }
            finally
            {
                p.Close();
            }
        }
    }
}
