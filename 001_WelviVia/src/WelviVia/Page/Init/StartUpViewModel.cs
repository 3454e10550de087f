/*
 * Drives the splash window. When the view loads, Load may first show a modal language and zone
 * dialog, then RunStep performs the startup steps in order and updates ProgressStatus and
 * ProgressStep, which the view binds to its text and progress bar. Config, the last user,
 * directories and network settings load on the UI thread; the database and fonts load on pool
 * threads through Task.Run and are awaited, so the window keeps repainting. Each step's timing is
 * logged, the main window is shown, and this screen asks to close. Static helpers write or remove
 * a file extension association under HKEY_CLASSES_ROOT.
 */
using Stylet;
using System;
using System.Threading.Tasks;
using System.Windows;
using static WelviVia.Config.Boot;
using WelviVia.Config;
using WelviVia.Page.Main;
using WelviVia.gl;
using PelriRio.Utils;
using WelviVia.db;
using System.Web.Util;


namespace WelviVia.Page.Init
{
    public class StartUpViewModel : Screen
    { 
        /// <summary>
        /// 是否显示或隐藏主窗口并不关闭窗口
        /// </summary>
        private StartUpView _sView;
        /// <summary>
        /// Set from the Stylet-attached view in Load; it becomes the owner of the language dialog
        /// and is passed to UnitConvert.Init.
        /// </summary>
        private StartUpView SView
        {
            get { return _sView; }
            set
            {
                if (Equals(_sView, value))
                    return;

                _sView = value;
                NotifyOfPropertyChange(() => SView);
            }
        }

        private double _ProgressStep;
        /// <summary>
        /// 进度条的进度
        /// </summary>
        public double ProgressStep
        {
            get { return _ProgressStep; }
            set
            {
                // An unchanged value returns early, so no redundant change notification reaches
                // the progress bar.
                if (_ProgressStep == value)
                    return;

                _ProgressStep = value;
                NotifyOfPropertyChange(() => ProgressStep);
            }
        }

        private string _ProgressStatus;
        /// <summary>
        /// 当前状态
        /// </summary>
        public string ProgressStatus
        {
            get { return _ProgressStatus; }
            set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(_ProgressStatus, value, StringComparison.Ordinal))
                    return;

                _ProgressStatus = value;
                NotifyOfPropertyChange(() => ProgressStatus);
            }
        }

        /// <summary>
        /// 当界面加载完成后执行此方法
        /// </summary>
        public void Load()
        {
            //我们可以通过绑定的 View 来访问对应的窗口对象
            this.SView = this.View as StartUpView;

            // ShowDialog blocks here, so RunStep starts only after the dialog closes.
            if (WelviVia.gl.Global.gl_runAsConfig)
            {
                new WpfLangAndZone(true) { Owner = SView, Topmost = true }.ShowDialog();
            }

            RunStep();
        }


        /// <summary>
        /// Runs on the UI thread, and each await resumes there, so the bound properties are always
        /// set on the UI thread. Because it is async void, Load cannot await it, and no caller sees
        /// an exception raised after the first await.
        /// </summary>
        public async void RunStep()
        {
            var clock = new BRAVATIXClock();
            UnitConvert.Init(SView);
            //1.读取基础配置
            ProgressStatus = WelviVia.gl.LangUse.Get("S_READBASECONFIG");
            WelviVia.gl.BRAVATIXConfig.LoadConfig();
            // Progress reaches 10 after config, 20 after network, 40 after the database and 60
            // after fonts, then climbs 61 to 99; it never reaches 100 before the main window
            // opens.
            ProgressStep = 10;
            // Each clock.Step result is used only in the timing log below.
            var t1 = clock.Step();
            //2.读取用户信息
            BRAVATIXApplication.GetInstance().LoadLastUserInfo();
            var t2 = clock.Step();
            //4.根据配置创建目录
            Global.CheckDirectories();
            var t3 = clock.Step();
            //5.读取网络和打印机配置
            BRAVATIXConfig.LoadNetConfig();
            ProgressStep = 20;
            var t4 = clock.Step();
            //6.初始化主数据库
            ProgressStatus = WelviVia.gl.LangUse.Get("S_INITEMBEDDB");
            // Awaiting the pool task frees the UI thread so the splash keeps rendering while the
            // database starts.
            await InitMainDB();
            ProgressStep = 40;
            var t5 = clock.Step();
            //7.字库初始化
            ProgressStatus = WelviVia.gl.LangUse.Get("S_INSTALLFONT");
            await InitFont();
            ProgressStep = 60;
            var t6 = clock.Step();
            //8.其他
            ProgressStatus = WelviVia.gl.LangUse.Get("S_COMPLETEOTHER");
            var mainV = new MainViewModel();

            // Each Task.Delay(1) lasts at least one timer tick, typically around 15 ms on Windows,
            // so the 39 steps take noticeably longer than 39 ms.
            for (int i = 61; i < 100; i++)
            {
                await System.Threading.Tasks.Task.Delay(1);
                ProgressStep = i;
            }
            
            var  t7 =clock.Step();
            PelriRio.Utils.Clog.V("TT:读配置:" + t1 + ",用户信息:" + t2  + ",目录配置:" + t3 + ",网络配置:" + t4
                + ",数据库：" + t5 + ",字库:" + t6 + ",其他:" + t7);

            // The main window is shown before this screen closes, so a window stays open
            // throughout. CanCloseAsync lets Stylet's close guard keep the splash open.
            Manager.ShowWindow(mainV);
            if (await this.CanCloseAsync())
            {
                this.RequestClose();
            }
        }
        /// <summary>
        /// db的初始化方法
        /// </summary>
        /// <returns></returns>
        private Task<string> InitMainDB()
        {
            // Any exception from StartDB is logged and turned into a result string, so startup
            // goes on to the font step even when the database fails.
            return Task.Run(() =>
            {
                try
                {
                    Clog.V("数据库初始化");
                    YinIDDBMain.StartDB();
                    return "数据库初始完成";
                }
                catch (Exception err)
                {
                    Clog.V("数据库初始化:"+err.Message);
                    return "数据库初始失败";
                }
                
            });
        }
        /// <summary>
        /// 字库初始化
        /// </summary>
        /// <returns></returns>
        private Task<string> InitFont()
        {
            // A font loading failure is logged only, and the task still returns its completion
            // text.
            return Task.Run(() =>
            {
                try
                {
                    Clog.V("字库初始化");
                    FontHelper.LoadFontPrivateFont();
                }
                catch (Exception err)
                {
                    Clog.V(err.Message);
                }
               
                return "字库初始完成";
            });
        }


        public void Close()
        {
            this.RequestClose();
        }
        /// <summary>
        /// g关联注册表 
        /// </summary>
        /// <param name="_FilePathString">程序的路径</param>
        /// <param name="p_FileTypeName">后缀名</param>
        public static void RegisterFileExtLink2(string _FilePathString, string p_FileTypeName)
        {
            // Derives the file type name from the extension, for example ".abc" gives
            // "ABC_FileType". Substring(1, ...) drops the first character, and an empty argument
            // throws ArgumentOutOfRangeException.
            string _RegisterKeyString = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";
            Microsoft.Win32.RegistryKey _RegistryKey1 = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("", true);
            Microsoft.Win32.RegistryKey _RegistryKey2 = _RegistryKey1.OpenSubKey(p_FileTypeName, true);
            if (_RegistryKey2 != null)
            {
                if (_RegistryKey2.OpenSubKey("DefaultIcon", true) != null)
                {
                    // DefaultIcon is removed first because DeleteSubKey throws
                    // InvalidOperationException while the key still has subkeys; any other subkey
                    // under the extension still makes the next delete throw.
                    _RegistryKey2.DeleteSubKey("DefaultIcon", true);
                }
                _RegistryKey1.DeleteSubKey(p_FileTypeName, true);    //如果此扩展名下有键值的话，先清除此键；        
            }
            // The recreated extension key's default value names the file type key built below.
            _RegistryKey1.CreateSubKey(p_FileTypeName);
            _RegistryKey2 = _RegistryKey1.OpenSubKey(p_FileTypeName, true);
            _RegistryKey2.SetValue("", _RegisterKeyString);     //默认值为_RegisterKeyString;
            _RegistryKey2.Close();

            _RegistryKey2 = _RegistryKey1.OpenSubKey(_RegisterKeyString, true);
            // The file type key's whole tree is deleted and rebuilt, so verbs from an earlier
            // registration do not carry over.
            if (_RegistryKey2 != null) _RegistryKey1.DeleteSubKeyTree(_RegisterKeyString);
            _RegistryKey1.CreateSubKey(_RegisterKeyString);
            _RegistryKey2 = _RegistryKey1.OpenSubKey(_RegisterKeyString, true);
            _RegistryKey2.CreateSubKey("shell");
            _RegistryKey2 = _RegistryKey2.OpenSubKey("shell", true);
            _RegistryKey2.CreateSubKey("open");
            _RegistryKey2 = _RegistryKey2.OpenSubKey("open", true);
            _RegistryKey2.CreateSubKey("command");
            _RegistryKey2 = _RegistryKey2.OpenSubKey("command", true);
            // Quoting both the program path and %1 keeps paths that contain spaces as single
            // arguments.
            string _cmdString = "\"" + _FilePathString + "\" \"%1\"";    //值中被双引号括起的内容为需要打开的文件名
            _RegistryKey2.SetValue("", _cmdString);
        }

        /// <summary>
        /// 删除注册表
        /// </summary>
        /// <param name="p_FileTypeName"></param>
        public static void DelReg(string p_FileTypeName)
        {
            string _RegisterKeyString = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";
            Microsoft.Win32.RegistryKey _RegistryKey1 = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("", true);

            Microsoft.Win32.RegistryKey _RegistryKey2 = _RegistryKey1.OpenSubKey(p_FileTypeName);
            // The file type tree is removed only when the extension key existed; DeleteSubKeyTree
            // throws ArgumentException if that tree is absent.
            if (_RegistryKey2 != null) _RegistryKey1.DeleteSubKey(p_FileTypeName, true);              //如果此扩展名下有键值的话，先清除此键；

            if (_RegistryKey2 != null) _RegistryKey1.DeleteSubKeyTree(_RegisterKeyString);
        }
    }
}
