using System;
using System.CodeDom.Compiler;
using BriviRix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Stylet;
using PelriRio.net;
using PelriRio.Utils;
using BriviRix.gl;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using Microsoft.Win32;

namespace BriviRix;
public partial class MainWindow : Window, INotifyPropertyChanged
{
    private string curLangName;

    private string curLangDisplayName;

    private string regCode;

    private string zoneMsg;

    private bool MInSetup;

    private string systemLangName;

    private string systemDisplayName;

    public string CurLangName
    {
        get
        {
            return curLangName;
        }
        set
        {
            if (!string.Equals(curLangName, value, StringComparison.Ordinal))
            {
                curLangName = value;
                OnPropertyChanged(Extensions.CurLangName);
            }
        }
    }

    public string CurLangDisplayName
    {
        get
        {
            return curLangDisplayName;
        }
        set
        {
            if (!string.Equals(curLangDisplayName, value, StringComparison.Ordinal))
            {
                curLangDisplayName = value;
                OnPropertyChanged(Extensions.CurLangDisplayName);
            }
        }
    }

    public string MRegCode
    {
        get
        {
            return regCode;
        }
        set
        {
            if (!string.Equals(regCode, value, StringComparison.Ordinal))
            {
                regCode = value;
                OnPropertyChanged(Extensions.MRegCode);
            }
        }
    }

    public string MZoneMsg
    {
        get
        {
            return zoneMsg;
        }
        set
        {
            if (!string.Equals(zoneMsg, value, StringComparison.Ordinal))
            {
                zoneMsg = value;
                OnPropertyChanged(Extensions.MZoneMsg);
            }
        }
    }

    public bool MLinked
    {
        get
        {
            return linked;
        }
        set
        {
            if (linked != value)
            {
                linked = value;
                OnPropertyChanged(Extensions.MLinked);
            }
        }
    }

    private bool linked = true;

    public string SystemLangName
    {
        get
        {
            return systemLangName;
        }
        set
        {
            if (!string.Equals(systemLangName, value, StringComparison.Ordinal))
            {
                systemLangName = value;
                OnPropertyChanged(Extensions.SystemLangName);
            }
        }
    }

    public string SystemDisplayName
    {
        get
        {
            return systemDisplayName;
        }
        set
        {
            if (!string.Equals(systemDisplayName, value, StringComparison.Ordinal))
            {
                systemDisplayName = value;
                OnPropertyChanged(Extensions.SystemDisplayName);
            }
        }
    }

    private BindableCollection<string> listMsg = new BindableCollection<string>();

    public BindableCollection<string> MListMsg
    {
        get
        {
            return listMsg;
        }
        set
        {
            if (!object.Equals(listMsg, value))
            {
                listMsg = value;
                OnPropertyChanged(Extensions.MListMsg);
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }

    public MainWindow()
	{
		InitializeComponent();
		this.DataContext = this;
		ShowCurLang();
		Topmost = true;
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		ChangeCulture(Thread.CurrentThread.CurrentCulture.Name);
		SetCurLanguage();
		Activate();

		VCheckLink.Visibility = Visibility.Collapsed;
		MLinked = true;
	}

    public static void ChangeCulture(string lang, bool bSave = false)
	{
		CultureInfo obj = new CultureInfo(lang);
		Thread.CurrentThread.CurrentCulture = obj;
		Thread.CurrentThread.CurrentUICulture = obj;
		SetCurLanguage();
	}

	private static void SetCurLanguage()
	{
		string name = Thread.CurrentThread.CurrentUICulture.Name;
		List<ResourceDictionary> source = (from d in Application.Current.Resources.MergedDictionaries
		where d.Source != null
		select d).ToList();
		string requestedCulture = $"Style/StringResource.{name}.xaml";
		ResourceDictionary resourceDictionary = source.FirstOrDefault((ResourceDictionary d) => d.Source.OriginalString.Equals(requestedCulture));
		if (resourceDictionary == null)
		{
			requestedCulture = "Style/StringResource.xaml";
			resourceDictionary = source.FirstOrDefault((ResourceDictionary d) => d.Source.OriginalString.Equals(requestedCulture));
		}
		if (resourceDictionary != null)
		{
			Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
			Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
		}
	}
	private void OnChangeChinese(object sender, RoutedEventArgs e)
	{
		ChangeCulture("zh-CN", bSave: true);
		ShowCurLang();
	}


	private void OnChangeEnglish(object sender, RoutedEventArgs e)
	{
		ChangeCulture("en-US", bSave: true);
		ShowCurLang();
	}


	private void OnChangeJapenese(object sender, RoutedEventArgs e)
	{
		ChangeCulture("ja-JP", bSave: true);
		ShowCurLang();
	}


	private void OnChangeViet(object sender, RoutedEventArgs e)
	{
		ChangeCulture("vi-VN", bSave: true);
		ShowCurLang();
	}
	private void ShowCurLang()
	{
		CultureInfo installedUICulture = CultureInfo.InstalledUICulture;
		SystemLangName = installedUICulture.Name;
		SystemDisplayName = installedUICulture.DisplayName;
		CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
		CurLangDisplayName = currentUICulture.DisplayName;
		CurLangName = currentUICulture.Name;
		if (CurLangName != "zh-CN")
		{
			VGrpZone.Visibility = Visibility.Hidden;
			return;
		}
		VGrpZone.Visibility = Visibility.Visible;
	}
	private void OnClickContinue(object sender, RoutedEventArgs e)
	{
		if (MLinked)
		{
			new Thread(DoRegister).Start();
		}
		else
		{
			DoCloseAt(1);
		}
	}

	private async void OnConfirmZone(object sender, RoutedEventArgs e)
	{
		if (VPanelPartner.IsVisible) VPanelPartner.Visibility = Visibility.Collapsed;

		SetZone("");
		string url = HttpMainServer + "/partner/getzonebycode";
		BRAVATIXHttpArgs bravaTixHttpArgs = new BRAVATIXHttpArgs();
		bravaTixHttpArgs.Put("code", MRegCode);
		Cjson cjson = Cjson.ChkNetRespond(await Task.Run(() => HttpSyncUtils.RequestByGet(url, bravaTixHttpArgs)), true);

		if (cjson != null)
		{
			cjson = cjson.GetJsonObject("data");
			if (cjson != null)
			{
				string s = cjson.GetStr("zone");
				string s2 = cjson.GetStr("name");
				string s3 = cjson.GetStr("img");
				if (!VPanelPartner.IsVisible) VPanelPartner.Visibility = Visibility.Visible;
				MZoneMsg = string.Format(LangUse.Get("T_RegistSuccess"), s2);
				try
				{
					VImgPartner.Source = new BitmapImage(new Uri(s3));
				}
				catch { }
				SetZone(s);
				return;
			}
		}
		if (!VPanelPartner.IsVisible) VPanelPartner.Visibility = Visibility.Visible;
		MZoneMsg = LangUse.Get("T_RegistFail");
	}
	public static string HttpMainServer = "http://zone-server.example:8085";
	public static void SetZone(string zone)
	{
		IMJini.GetInstance().PutString("SYSTEM", "CURZONE", zone).Commit();
	}
	private void OnRegLink(object sender, RoutedEventArgs e)
	{

	}

	private async void ExecuteAfterDelay()
	{
		await Task.Delay(5000); // Wait for an interval of 5 seconds
		new Thread(DoRegister).Start();
	}

	public void DoRegister()
	{
		try
		{
			string tmpipath = AppDomain.CurrentDomain.BaseDirectory + @"WelviVia.exe";
			string iconPath = AppDomain.CurrentDomain.BaseDirectory + @"mainicon128.ico";
			RegisterFileExtLink(tmpipath, iconPath, ".xlsd");
		}
		catch (Exception ex)
		{
			DoShowMsg(ex.Message);
		}
    }

    public void RegisterFileExtLink(string _FilePathString, string _IconPathString, string p_FileTypeName)
	{
		string text = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";
		DoShowMsg($"{LangUse.Get("T_CLEAROLDLNK")}");

		RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("", writable: true);
		if (registryKey == null)
		{
			DoShowMsg($"{LangUse.Get("T_UNABLEOPENREG")}");
			return;
		}
		BRAVATIXTask.Sleep(1000);

		RegistryKey registryKey2 = registryKey.OpenSubKey(p_FileTypeName, writable: true);//删除扩展名和对应程序的关联信息
		if (registryKey2 != null)
		{
			if (registryKey2.OpenSubKey("DefaultIcon", writable: true) != null)//删除图标
			{
				registryKey2.DeleteSubKey("DefaultIcon", throwOnMissingSubKey: true);
			}
			registryKey.DeleteSubKeyTree(p_FileTypeName);
		}
		DoShowMsg($"{LangUse.Get("T_BUILDNEWLNK")}");
		registryKey.CreateSubKey(p_FileTypeName);
		registryKey2 = registryKey.OpenSubKey(p_FileTypeName, writable: true);
		if (_IconPathString != null)
		{
			registryKey2.CreateSubKey("DefaultIcon").SetValue("", _IconPathString);
		}
		registryKey2.SetValue("", text);
		registryKey2.Close();

		BRAVATIXTask.Sleep(1000);
		registryKey2 = registryKey.OpenSubKey(text, writable: true);
		if (registryKey2 != null)
		{
			registryKey.DeleteSubKeyTree(text);
		}

		registryKey.CreateSubKey(text);
		registryKey2 = registryKey.OpenSubKey(text, writable: true);
		if (registryKey2 == null)
		{
			DoShowMsg($"{LangUse.Get("T_UNABLEOPEN")}" + text);
			return;
		}
		registryKey2.CreateSubKey("shell");
		registryKey2 = registryKey2.OpenSubKey("shell", writable: true);
		registryKey2.CreateSubKey("open");
		registryKey2 = registryKey2.OpenSubKey("open", writable: true);
		registryKey2.CreateSubKey("command");
		registryKey2 = registryKey2.OpenSubKey("command", writable: true);
		string value = "\"" + _FilePathString + "\" \"%1\"";
		registryKey2.SetValue("", value);

		DoShowMsg($"{LangUse.Get("T_SUCCESSEXIT")}");
		DoCloseAt(1);
	}
	private void DoCloseAt(int v)
	{
		BRAVATIXTask.Sleep(v * 1000);

		this.Dispatcher.Invoke(() =>
		{
			Close();
		});

        string programDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        string exePath = Path.Combine((programDirectory + Path.DirectorySeparatorChar).TrimEnd('\\', '/'), "WelviVia.exe");

        // Launch WelviVia.exe
        Process.Start(new ProcessStartInfo
        {
            FileName = exePath,
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(exePath)
        });

        // Exit the program
        Environment.Exit(0);
    }
    public static void DelReg(string p_FileTypeName)
	{
		string text = p_FileTypeName.Substring(1, p_FileTypeName.Length - 1).ToUpper() + "_FileType";

		RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("", writable: true);
		RegistryKey registryKey2 = registryKey.OpenSubKey(p_FileTypeName);
		if (registryKey2 != null)
		{
			registryKey.DeleteSubKey(p_FileTypeName, throwOnMissingSubKey: true);
		}

		if (registryKey2 != null)
		{
			registryKey.DeleteSubKeyTree(text);
		}
	}
	private void DoShowMsg(string v)
	{
		this.Dispatcher.Invoke(() =>
		{
			VMsgBox.Text = v;
		});
	}
}
