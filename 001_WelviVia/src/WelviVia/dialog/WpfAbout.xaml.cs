using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using Stylet;
using WelviVia.gl;
using WelviVia.net;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfAbout.xaml 的交互逻辑
    /// </summary>
    public partial class WpfAbout : Window, INotifyPropertyChanged
    {
        private string _versionTitle;

        public string VersionTitle
        {
            get => _versionTitle;
            set
            {
                // An ordinal comparison skips the assignment and the notification when the value
                // is unchanged, so bindings are not refreshed for nothing; the other three setters
                // follow the same pattern.
                if (string.Equals(_versionTitle, value, StringComparison.Ordinal))
                    return;
                _versionTitle = value;
                OnPropertyChanged(nameof(VersionTitle));
            }
        }

        private string _versionDescription;

        public string VersionDescription
        {
            get => _versionDescription;
            set
            {
                if (string.Equals(_versionDescription, value, StringComparison.Ordinal))
                    return;
                _versionDescription = value;
                OnPropertyChanged(nameof(VersionDescription));
            }
        }

        private string _versionInfo;

        public string VersionInfo
        {
            get => _versionInfo;
            set
            {
                if (string.Equals(_versionInfo, value, StringComparison.Ordinal))
                    return;
                _versionInfo = value;
                OnPropertyChanged(nameof(VersionInfo));
            }
        }

        private string _versionName;

        public string VersionName
        {
            get => _versionName;
            set
            {
                if (string.Equals(_versionName, value, StringComparison.Ordinal))
                    return;
                _versionName = value;
                OnPropertyChanged(nameof(VersionName));
            }
        }

        public WpfAbout()
        {
            InitializeComponent();
            // The XAML bindings resolve against this window's Version* properties, so this must be
            // set before they are filled in Window_Loaded.
            DataContext = this;

            string lang = Thread.CurrentThread.CurrentUICulture.Name;
            // Any culture name other than zh-CN, compared case-insensitively, gets the alternate
            // logo; for example "en-US" loads logo-e.png, while "zh-CN" keeps the image set in the
            // XAML.
            if (!lang.Equals("zh-CN", StringComparison.OrdinalIgnoreCase))
            {
                VLOGO.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../../Asset/Img/logo-e.png", System.UriKind.Relative));
            }

        }

        //窗口完成加载后触发此事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //当前最新版本信息
            Assembly assembly = Assembly.GetExecutingAssembly();
            string vc = assembly.GetName().Version.ToString();
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)
            Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)
            Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
            AssemblyCopyrightAttribute legalcopyright = (AssemblyCopyrightAttribute)
            Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            AssemblyDescriptionAttribute desp = (AssemblyDescriptionAttribute)
            Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute));

            VersionTitle = WelviVia.gl.LangUse.Get("T_VersionTitle");
            VersionInfo = WelviVia.gl.LangUse.Get("T_Version") + vc;
            VersionName = legalcopyright.Copyright + " " + company.Company + WelviVia.gl.LangUse.Get("T_VersionReserved");
            VersionDescription = WelviVia.gl.LangUse.Get("T_VersionDescription");

        }

        //关闭窗口
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = false;
        }


        //手工升级
        private void OnUpgrade(object sender, RoutedEventArgs e)
        {
            //版本主动检查更新
            if (!WpfVersionCheck.Global_ChkVersionSync(false))
            {
                //显示手工升级界面
                if (PelriRio.dialog.WpfMsgBox.Show(
                    this,
                    WelviVia.gl.LangUse.Get("NewVersionAlready"),
                    "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    // Reached when the sync check returns false and the user answers anything but
                    // Yes to the NewVersionAlready message; the about window then stays open.
                    return;
                }
            }
            // The about window closes before the version-check window opens modally, so the two
            // are not shown together.
            Close();
            WpfVersionCheck c = new WpfVersionCheck();
            c.ShowDialog();

        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the help URL to Process.Start, which opens it with the system's default
            // handler.
            Process.Start(WelviVia.gl.BRAVATIXConfig.UrlHelp());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when none is given; the setters above pass
        /// nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional invoke makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, eventArgs);
        }

    }
}
