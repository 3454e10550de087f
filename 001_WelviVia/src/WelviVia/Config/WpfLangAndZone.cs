/*
 * Shows the system and current UI language, switches among four cultures, looks up a partner zone
 * from a registration code, and registers the .xlsd extension to open with the program. Language
 * buttons call Boot.ChangeCulture and then ShowCurLang. Registry work runs on a worker thread,
 * reports through DoShowMsg and finishes in DoCloseAt, which both marshal to the UI thread;
 * MInSetup picks DialogResult or Close.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PelriRio.net;
using PelriRio.Utils;
using System.Globalization;
using System.Runtime.CompilerServices;
using WelviVia.gl;

namespace WelviVia.Config
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public partial class WpfLangAndZone : Window
    {
        /// <summary>
        /// Setup mode hides the link checkbox, forces MLinked to true so Continue always registers,
        /// and makes DoCloseAt end the dialog through DialogResult instead of Close.
        /// </summary>
        bool MInSetup;
        public string SystemLangName { get; set; }
        public string SystemDisplayName { get; set; }
        public string CurLangName { get; set; }
        public string CurLangDisplayName { get; set; }
        public string MRegCode { get; set; }
        public string MZoneMsg { get; set; }
        public bool MLinked { get; set; } = true;
        public WpfLangAndZone (bool bInSetup)
        {
            MInSetup = bInSetup;
            this.InitializeComponent();
            this.DataContext = this;
            ShowCurLang();
        }

        private void OnWindowLoaded (object sender, RoutedEventArgs e)
        {
            if (MInSetup) {
                VCheckLink.Visibility=Visibility.Hidden;
                MLinked = true;
            }
        }

        private void OnChangeChinese (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("zh-CN");
            ShowCurLang();
        }

        private void OnChangeEnglish (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("en-US");
            ShowCurLang();
        }

        private void OnChangeJapenese (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("ja-JP");
            ShowCurLang();
        }

        private void OnChangeViet (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("vi-VN");
            ShowCurLang();
        }
        private void ShowCurLang ()
        {
            // InstalledUICulture is the operating system's language, not the thread's, so the
            // System and Cur property pairs can differ.
            var ci = System.Globalization.CultureInfo.InstalledUICulture;
            SystemLangName = ci.Name;
            SystemDisplayName = ci.DisplayName;
            var cu = System.Threading.Thread.CurrentThread.CurrentUICulture;

            CurLangDisplayName = cu.DisplayName;
            CurLangName = cu.Name;
            // The zone group is visible only for exactly "zh-CN"; names such as "en-US" or "zh-TW"
            // hide it.
            if (CurLangName!="zh-CN") {
                VGrpZone.Visibility = Visibility.Hidden;
                return;
            }
            VGrpZone.Visibility = Visibility.Visible;
        }

       

        private void OnClickContinue (object sender, RoutedEventArgs e)
        {
            // RegisterFileExtLink sleeps between steps, so it runs on its own thread; without a
            // link the window closes after DoCloseAt's one-second wait.
            if (MLinked) {
                Thread mThreadShow = new Thread(this.DoRegisterAndClose);
                mThreadShow.Start();
            } else {
                DoCloseAt(1);
            }
        }

        private async void OnConfirmZone (object sender, RoutedEventArgs e)
        {
            if (VPanelPartner.IsVisible)
                VPanelPartner.Visibility = Visibility.Hidden;
            // Cleared first, so the zone stays empty unless this lookup succeeds.
            gl.BRAVATIXConfig.SetZone("");
            string url = gl.BRAVATIXConfig.HttpMainServer+ "/partner/getzonebycode";
            BRAVATIXHttpArgs post_args = new BRAVATIXHttpArgs();
            post_args.Put("code", this.MRegCode);
            // The GET runs on the thread pool and the handler resumes on the UI thread, where the
            // panel and image are updated; a null from the response check or from the "data"
            // lookup shows the failure text.
            var res = Cjson.ChkNetRespond(await Task.Run(() => HttpSyncUtils.RequestByGet(url, post_args)));
            if (res != null) {
                res = res.GetJsonObject("data");
            }
            if (res != null) {
                var zone = res.GetStr("zone");
                var partnername = res.GetStr("name");
                var partnerimg = res.GetStr("img");
                if (VPanelPartner.IsVisible==false)
                    VPanelPartner.Visibility = Visibility.Visible;
                MZoneMsg = string.Format(gl.LangUse.Get("T_RegistSuccess"), partnername);
                // An empty or malformed image address makes Uri or BitmapImage throw; the error is
                // ignored so the zone is still saved.
                try {
                    VImgPartner.Source = new BitmapImage(new Uri(partnerimg));
                }catch { }
                gl.BRAVATIXConfig.SetZone(zone);
            } else {
                if (VPanelPartner.IsVisible == false)
                    VPanelPartner.Visibility = Visibility.Visible;
                MZoneMsg = gl.LangUse.Get("T_RegistFail");
            }
        }
       
        private void OnRegLink (object sender, RoutedEventArgs e)
        {
            ExecuteAfterDelay();
        }
        /// <summary>
        /// Waits one second without blocking the UI thread, then starts the same registration
        /// thread as Continue.
        /// </summary>
        private async void ExecuteAfterDelay ()
        {
            await Task.Delay(1000);
            Thread mThreadShow = new Thread(this.DoRegisterAndClose);
            mThreadShow.Start();
        }

        /// <summary>
        /// Runs on a worker thread with paths built from the program directory. An exception shows
        /// its message and leaves the window open; an early return from RegisterFileExtLink after a
        /// failure message still reaches DoCloseAt and closes.
        /// </summary>
        public void DoRegisterAndClose ()
        {
            try {
                string _FilePathString = AppDomain.CurrentDomain.BaseDirectory + "WelviVia.exe";
                string _IconPathString = AppDomain.CurrentDomain.BaseDirectory + "mainicon128.ico";
                RegisterFileExtLink(_FilePathString, _IconPathString, ".xlsd");
                DoCloseAt(1);
            } catch (Exception ex) {
                DoShowMsg(ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds two HKEY_CLASSES_ROOT entries: the extension key, whose default value names the
        /// file type and whose DefaultIcon holds the icon path, and the file-type key whose
        /// shell\open\command launches the program. Existing keys are deleted first, so repeat runs
        /// replace rather than merge. p_FileTypeName must start with a dot; ".xlsd" gives
        /// "XLSD_FileType", and an empty string throws in Substring.
        /// </summary>
        public void RegisterFileExtLink (
            string _FilePathString,
            string _IconPathString,
            string p_FileTypeName)
        {
            //首先判断是否已经注册了此类型的文件扩展名。如果已存在，则删除掉。
            string _NewFileType = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";
            DoShowMsg(gl.LangUse.Get("T_CLEAROLDLNK"));
            // Opened for writing; a null here stops before anything is changed.
            Microsoft.Win32.RegistryKey _RootKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("", true);
            if (_RootKey == null) {
                DoShowMsg(gl.LangUse.Get("T_UNABLEOPENREG"));
                return;
            }
            BRAVATIXTask.Sleep(1000);
            Microsoft.Win32.RegistryKey _FileTypeNameKey = _RootKey.OpenSubKey(p_FileTypeName, true);
            if (_FileTypeNameKey != null) {
                _FileTypeNameKey.DeleteSubKey("DefaultIcon", false);
                _FileTypeNameKey.Close();
                _RootKey.DeleteSubKeyTree(p_FileTypeName);
            }
            DoShowMsg(gl.LangUse.Get("T_BUILDNEWLNK"));
            #region "注册文件扩展名" 
            //第一步，注册文件扩展名
            _RootKey.CreateSubKey(p_FileTypeName).Close();
            _FileTypeNameKey = _RootKey.OpenSubKey(p_FileTypeName, true);
            if (_IconPathString != null) {
                Microsoft.Win32.RegistryKey _DefaultIconKey = _FileTypeNameKey.CreateSubKey("DefaultIcon");
                _DefaultIconKey.SetValue("", _IconPathString);
                _DefaultIconKey.Close();
            }
            _FileTypeNameKey.SetValue("", _NewFileType);
            _FileTypeNameKey.Close();
            #endregion
            BRAVATIXTask.Sleep(1000);
            _FileTypeNameKey = _RootKey.OpenSubKey(_NewFileType, true);
            if (_FileTypeNameKey != null) {
                _FileTypeNameKey.Close();
                _RootKey.DeleteSubKeyTree(_NewFileType);
            }
            _RootKey.CreateSubKey(_NewFileType).Close();
            _FileTypeNameKey = _RootKey.OpenSubKey(_NewFileType, true);
            if (_FileTypeNameKey == null) {
                DoShowMsg(gl.LangUse.Get("T_UNABLEOPEN") + _NewFileType);
                _RootKey.Close();
                return;
            }
            #region "注册对此文件类型的操作 - 改为仅注册打开操作，参考CHM格式或RTF格式"
            //第二步，注册对此文件类型的操作 - 改为仅注册打开操作，参考CHM格式或RTF格式
            _FileTypeNameKey.CreateSubKey("shell").Close();
            // Each step creates a child, opens it writable, then closes the parent, so only one
            // handle is held while walking shell\open\command.
            Microsoft.Win32.RegistryKey _ParentKey = _FileTypeNameKey;
            _FileTypeNameKey = _FileTypeNameKey.OpenSubKey("shell", true);
            _ParentKey.Close();
            _FileTypeNameKey.CreateSubKey("open").Close();
            _ParentKey = _FileTypeNameKey;
            _FileTypeNameKey = _FileTypeNameKey.OpenSubKey("open", true);
            _ParentKey.Close();
            _FileTypeNameKey.CreateSubKey("command").Close();
            _ParentKey = _FileTypeNameKey;
            _FileTypeNameKey = _FileTypeNameKey.OpenSubKey("command", true);
            _ParentKey.Close();
            // Quoted program path followed by a quoted "%1"; the shell replaces %1 with the opened
            // file's path, and the quotes keep paths with spaces intact.
            string _OpenCommand = "\"" + _FilePathString + "\" " + "\"" + "%1" + "\"";
            _FileTypeNameKey.SetValue("", _OpenCommand);
            _FileTypeNameKey.Close();
            _RootKey.Close();
            //第三步，完成对于此类型文件扩展名的注册
            DoShowMsg(gl.LangUse.Get("T_SUCCESSEXIT"));
            #endregion
        }

        private void DoCloseAt (int v)
        {
            // V is seconds; the sleep blocks whichever thread calls it before the close is
            // marshalled to the UI thread.
            BRAVATIXTask.Sleep(v * 1000);
            this.Dispatcher.Invoke(() => {
                if(MInSetup) {
                    this.DialogResult = true;
                }else
                    this.Close();
            });

        }

        /// <summary>
        /// Static undo of RegisterFileExtLink: deletes the extension key and the derived file-type
        /// key, both only when the extension key exists; the second deletion ignores a missing type
        /// key.
        /// </summary>
        public static void DelReg (string p_FileTypeName)
        {
            string _NewFileType = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";
            Microsoft.Win32.RegistryKey _RootKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("", true);
            Microsoft.Win32.RegistryKey _FileTypeNameKey = _RootKey.OpenSubKey(p_FileTypeName);
            if (_FileTypeNameKey != null) {
                _RootKey.DeleteSubKeyTree(p_FileTypeName);
            }
            if (_FileTypeNameKey != null) {
                _RootKey.DeleteSubKeyTree(_NewFileType, false);
            }
        }
        private void DoShowMsg (string v)
        {
            // Invoke runs the update on the UI thread and waits for it, since callers such as
            // RegisterFileExtLink run on a worker thread.
            this.Dispatcher.Invoke(() => VMsgBox.Text = v);
        }
    }
}
