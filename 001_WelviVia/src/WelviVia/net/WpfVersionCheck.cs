/*
 * Version window that compares the running build with the latest one on the server, downloads the
 * installer package and runs it. The state is shared through static Global fields.
 * Global_ChkVersionSync posts to the update endpoint and fills the cloud fields, including URL,
 * MD5 and whether an upgrade is needed. DnldSysSync reads those fields, streams the package to
 * gl_localMsiPath, and records the file's MD5 in the ini INSTALL section. UpgradeSys accepts the
 * package only when that MD5 matches the cloud MD5, then launches msiexec. ShowVerionInfo copies
 * the Global fields into the text boxes after each step, and progress lines go to MListMsg.
 */
using Stylet;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.net {
    /// <summary>
    /// WpfVersionCheck.xaml 的交互逻辑
    /// </summary>
    public partial class WpfVersionCheck : Window, INotifyPropertyChanged {
        /// <summary>
        /// Raw isLatest value from the last check: 1 means up to date, 0 means an upgrade exists;
        /// any other value skips both branches and the check returns true without a toast.
        /// </summary>
        private static int m_isLatest;

        /// <summary>
        /// The window binds to this property through DataContext = this; the setter raises
        /// PropertyChanged only when a different collection instance is assigned, while Add and
        /// Clear notify through the collection itself.
        /// </summary>
        public BindableCollection<string> MListMsg {
            get { return m_prop_MListMsg; }
            set {
                if (Equals(m_prop_MListMsg, value)) {
                    return;
                }
                m_prop_MListMsg = value;
                this.OnPropertyChanged(nameof(MListMsg));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private BindableCollection<string> m_prop_MListMsg = new BindableCollection<string>();


        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            this.OnPropertyChanged(new
                PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Owner is read from Application.Current.MainWindow, so the main window must already exist
        /// when this window is constructed.
        /// </summary>
        public WpfVersionCheck() {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ShowVerionInfo();
        }

        /// <summary>
        /// Reads only Global fields, and any exception is swallowed, so fields set before the
        /// failure stay shown. Download is always re-enabled here, which undoes the disabling done
        /// in OnDownloadVersion; Upgrade is enabled only once a package is marked downloaded.
        /// </summary>
        private void ShowVerionInfo() {
            try {
                tbSelfVersion.Text = Global.gl_appVersion;
                tbSelfTime.Text = Global.gl_appDatetime;
                tbSelfSign.Text = Global.gl_localMD5;
                tbCloudVersion.Text = Global.gl_cloudVersion;
                tbCloudTime.Text = BRAVATIXTime.Timestamp2timestr(Global.gl_cloudDatetime);
                tbCloudSign.Text = Global.gl_cloudMD5;
                tbCloudMsg.Text = Global.gl_cloudMsg;
                tbCloudSize.Text = Global.gl_cloudSize + "Mb";
                tbUpgradeMsg.Text = Global.gl_needUpgrade ? LangUse.Get("NeedUpgrade") : LangUse.Get("BeNewest");
                tbDnldStatus.Text = Global.gl_newversionDnld ? LangUse.Get("NewVersionDnlded") : "";
                BtnDownload.IsEnabled = true;
                BtnUpgrade.IsEnabled = Global.gl_newversionDnld;
            }
            catch {

            }
        }
        private void OnCheckVersion(object sender, RoutedEventArgs e) {
            // Runs on the UI thread, so the window blocks during the HTTP request. bShow true with
            // bSync false lets the "already latest" toast appear.
            Global_ChkVersionSync(true, false);
            this.Dispatcher.Invoke(() => {
                ShowVerionInfo();
            });
        }
        private void OnDownloadVersion(object sender, RoutedEventArgs e) {
            // Both buttons stay disabled until ShowVerionInfo runs after the download thread
            // finishes.
            BtnDownload.IsEnabled = false;
            BtnUpgrade.IsEnabled = false;
            Thread t = new Thread(() => {
                DnldSysSync(DnldProgressBar);
                this.Dispatcher.Invoke(() => {
                    ShowVerionInfo();
                });
            });
            t.Start();
        }
        private async void OnUpgrade(object sender, RoutedEventArgs e) {
            // UpgradeSys runs on a pool thread; when the installer starts, the process exits, so
            // ShowVerionInfo here only runs if the upgrade stopped early.
            await System.Threading.Tasks.Task.Run(() => {
                UpgradeSys(true);
                this.Dispatcher.Invoke(() => {
                    ShowVerionInfo();
                });
            });
        }

        private void AddMsg(string msg) {
            MListMsg.Add(msg);
        }

        private void OnRecoverOld(object sender, RoutedEventArgs e) {
            AddMsg("恢复老系统");
        }

        /// <summary>
        /// Returns true when an upgrade is available, and also when isLatest is neither 0 nor 1.
        /// Returns false when already up to date, when the request returns null, or when parsing
        /// throws. The stored MD5 and package path come from the ini INSTALL section, with the path
        /// defaulting to the home directory plus WelviViaInstall.msi.
        /// </summary>
        public static bool Global_ChkVersionSync(bool bShow, bool bSync = false) {
            string localPath = BRAVATIXApplication.GetInstance().GetHome() + "WelviViaInstall.msi";
            IMJini ini = IMJini.GetInstance();
            Global.gl_localMD5 = ini.GetString("INSTALL", "MD5", "");
            Global.gl_localMsiPath = ini.GetString("INSTALL", "PATH", localPath);

            // The downloaded flag is based only on whether the file exists; its MD5 is reconciled
            // further down once the cloud MD5 is known.
            Global.gl_newversionDnld = File.Exists(Global.gl_localMsiPath);

            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            string ver = Global.gl_appVersion;
            // The server gets the version without its prefix, e.g. "v2.1.0" becomes "2.1.0".
            if (ver.StartsWith("v")) {
                ver = ver.Substring(1);
            }
            args.Put("version", ver);
            // The zone "internation" sends apkid welviviaInter, and every other zone sends
            // yinidpc.
            args.Put("apkid", BRAVATIXConfig.GetCurZone().Equals("internation")? "welviviaInter":"yinidpc");
            args.Put("type", "2");
            string s = HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/update", args);
            // A null reply leaves every cloud field as it was after the previous successful check.
            if (s == null) {
                return false;
            }
            try {
                Cjson contentObj = new Cjson(s);

                m_isLatest = contentObj.GetInt("isLatest");
                Global.gl_cloudDatetime = contentObj.GetStr("time");
                Global.gl_cloudMD5 = contentObj.GetStr("md5");
                Global.gl_cloudSize = contentObj.GetStr("size");
                Global.gl_cloudUrl = contentObj.GetStr("url");
                Global.gl_cloudMsg = contentObj.GetStr("msg");
                Global.gl_cloudVersion = contentObj.GetStr("name");
                Global.gl_needUpgrade = m_isLatest == 0;
                if (m_isLatest == 1) {
                    if (bShow && !bSync) {
                        BRAVATIXToast.Show("已是最新版本", 2);
                    }
                    return false;
                }
                else if (m_isLatest == 0) {
                    // With no local package there is nothing to reconcile, so this returns true
                    // with no toast.
                    if (!File.Exists(Global.gl_localMsiPath)) return true;
                    // A stored MD5 that differs from the cloud MD5 means the local package is not
                    // the announced build. The file is deleted and the flag and stored MD5 are
                    // cleared, which forces a fresh download. When they match, the package is kept
                    // and marked as downloaded.
                    if (!Global.gl_cloudMD5.Equals(Global.gl_localMD5)) {
                        File.Delete(Global.gl_localMsiPath);
                        Global.gl_newversionDnld = false;
                        Global.gl_localMD5 = "";
                        IMJini.GetInstance().PutString("INSTALL", "MD5", "");
                    }
                    if (bShow) {
                        BRAVATIXToast.Show("系统有新版本，需要更新：" + Global.gl_cloudMsg, 2);
                    }
                }
                return true;
            }
            catch (Exception e) {
                if (bShow) {
                    BRAVATIXToast.Show(e.Message, 2);
                }
                return false;

            }
        }

        /// <summary>
        /// Runs on a worker thread. Confirmation dialogs and every progress bar update are
        /// marshalled through a Dispatcher, and a null progress bar simply skips those updates.
        /// </summary>
        public void DnldSysSync(ProgressBar PrgBarDnld) {
            MListMsg.Clear();
            if (BRAVATIXString.IsNullOrEmpty(Global.gl_cloudUrl)) {
                AddMsg(LangUse.Get("NoDnldUrl"));
                return;
            }
            // Asks before downloading when no upgrade is needed, or when a package is already
            // present; declining returns without adding a message.
            if (!Global.gl_needUpgrade || Global.gl_newversionDnld) {
                if (!Global.gl_needUpgrade) {
                    if (!Dispatcher.Invoke(() => DialogAsk.Yes(this, LangUse.Get("NoNeedUpgrade"))))
                        return;
                }
                else if (Global.gl_newversionDnld && !Dispatcher.Invoke(() => DialogAsk.Yes(this, LangUse.Get("AskStillDnld")))) {
                    return;
                }
            }
            if (BRAVATIXString.IsNullOrEmpty(Global.gl_localMsiPath)) {
                Global.gl_localMsiPath = BRAVATIXApplication.GetInstance().GetHome() + "WelviViaInstall.msi";
            }
            AddMsg(LangUse.Get("StartDnld"));
            try {
                // GetResponse blocks until headers arrive; ContentLength then sets the bar's
                // Maximum, so Value counts bytes.
                WebRequest requestDownload = WebRequest.Create(Global.gl_cloudUrl);
                WebResponse respone = requestDownload.GetResponse();
                PrgBarDnld?.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                    PrgBarDnld.Visibility = Visibility.Visible;
                    PrgBarDnld.Maximum = respone.ContentLength;
                }));
                {
                    Stream netStream = respone.GetResponseStream();
                    Stream fileStream = new FileStream(Global.gl_localMsiPath, FileMode.Create);
                    // Each read takes at most 1024 bytes and the counter adds the bytes actually
                    // read. For example, reads of 1024, 1024 and 500 leave the bar at 2548. Invoke
                    // is synchronous, so the bar receives the counter's value at that moment.
                    byte[] read = new byte[1024];
                    long progressBarValue = 0;
                    int realReadLen = netStream.Read(read, 0, read.Length);
                    while (realReadLen > 0) {
                        //应该保存read数据
                        fileStream.Write(read, 0, realReadLen);
                        progressBarValue += realReadLen;
                        PrgBarDnld?.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            PrgBarDnld.Value = progressBarValue;
                        }));

                        realReadLen = netStream.Read(read, 0, read.Length);
                    }
                    // Both streams are closed before hashing so the MD5 covers the complete file.
                    // Saving it to the ini lets a later check compare it with the cloud MD5.
                    netStream.Close();
                    fileStream.Close();
                    Global.gl_localMD5 = BRAVATIXFile.GetMD5HashFromFile(Global.gl_localMsiPath);
                    IMJini.GetInstance().PutString("INSTALL", "MD5", Global.gl_localMD5);

                    Global.gl_newversionDnld = true;
                    AddMsg("下载成功");
                    PrgBarDnld?.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                        PrgBarDnld.Visibility = Visibility.Collapsed;
                        ShowVerionInfo();
                    }));
                }
            }
            catch (Exception e) {
                AddMsg(LangUse.Get("VersionDnldErr") + e.Message);
                // The file written so far is not deleted here. Only the flag is cleared, and a
                // later check resets it from File.Exists.
                Global.gl_newversionDnld = false;
                PrgBarDnld?.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                    PrgBarDnld.Visibility = Visibility.Collapsed;
                    ShowVerionInfo();
                }));
            }
        }

        /// <summary>
        /// Installs only when the package flag is set, the file exists and its recorded MD5 equals
        /// the cloud MD5. The inner catch reports launch errors, and anything else is swallowed by
        /// the outer catch.
        /// </summary>
        public void UpgradeSys(bool v) {
            MListMsg.Clear();
            try {
                if (!Global.gl_newversionDnld || !File.Exists(Global.gl_localMsiPath)) {
                    AddMsg(LangUse.Get("NewVersionNotDnld"));
                    return;
                }
                if (!Global.gl_cloudMD5.Equals(Global.gl_localMD5)) {
                    AddMsg(LangUse.Get("NewVersionCollapse"));
                    return;
                }
                if (!Global.gl_needUpgrade) {
                    // Reinstalling when no upgrade is needed requires a Yes in a dialog shown on
                    // the UI thread.
                    if (!Dispatcher.Invoke(() => DialogAsk.Yes(this, LangUse.Get("NewVersionAlready"))))
                        return;
                }
                AddMsg(LangUse.Get("StartInstall"));
                try {
                    // Produces /i followed by the quoted package path, so paths with spaces stay
                    // one argument.
                    string cmd = string.Format("/{0} \"{1}\"", "i", Global.gl_localMsiPath);
                    System.Diagnostics.ProcessStartInfo processStartInfo =
                        new System.Diagnostics.ProcessStartInfo("msiexec.exe", cmd) {
                            UseShellExecute = false,
                            WorkingDirectory = BRAVATIXApplication.GetInstance().GetHome()
                        };
                    System.Diagnostics.Process process = new System.Diagnostics.Process() {
                        StartInfo = processStartInfo
                    };
                    process.Start();
                    AddMsg(LangUse.Get("StartedInstall"));
                    // After a two-second pause the whole process ends, so no code after this point
                    // runs, not even the caller's ShowVerionInfo.
                    Thread.Sleep(2000);
                    Environment.Exit(0);
                }
                catch (Exception e) {
                    AddMsg(LangUse.Get("UpgradeErr") + e.Message);
                    return;
                }
            }
            catch(Exception) {
            }
           
        }

        /// <summary>
        /// 执行CMD命令
        /// </summary>
        /// <param name="Command">命令参数</param>
        /// <param name="Timeout">超时时间。单位为毫秒</param>
        public static int ExecuteCommand(string Command, int Timeout) {
            // Runs Command through cmd /C with no window and returns its exit code. If the command
            // is still running after Timeout milliseconds, a TimeoutException is thrown, and
            // finally only closes the handle, leaving the process running.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/C " + Command) {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            System.Diagnostics.Process p = System.Diagnostics.Process.Start(startInfo);
            try {
                if (!p.WaitForExit(Timeout))
                    throw new TimeoutException("Command did not exit within the timeout.");
                int result = p.ExitCode;
                return result;
            }
            finally {
                p.Close();
            }
        }
    }
}
