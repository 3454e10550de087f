/*
 * Holds the application's process-wide settings as static fields: skin colours, ruler size,
 * editing and print limits, the list of selectable HTTP servers, and sync category names.
 * LoadConfig and LoadNetConfig overwrite the compiled-in defaults from the IMJini settings store,
 * so code that reads a colour or HttpServerUrl sees the defaults until those have run. The path
 * helpers build folders under the home directory that BRAVATIXApplication reports, and several of
 * them create the folder on demand. The Url* helpers append endpoint paths to HttpServerUrl, which
 * stays unset until LoadNetConfig assigns it.
 */
using PelriRio.Bean;
using PelriRio.Utils;
using PelriRio.core;
using System.Drawing;
using System.IO;
using System.Windows;
using System;

namespace WelviVia.gl
{
    internal class BRAVATIXConfig
    { 

        public static readonly string SysVersion = "1.0";

        /// <summary>
        /// Name of the active skin section. It stays empty when no skin is configured, and in that
        /// case LoadConfig leaves every colour below at these initial values.
        /// </summary>
        public static string kmskin = "";
        public static Color kmcolorTitle = Color.FromArgb(0xFF, 0x3B, 0xA8, 0xE3);     // 蓝色
        public static Color kmcolorBkg = Color.FromArgb(0xFF, 0xf3, 0xf3, 0xf3);   // 白色
        public static Color kmcolorEditBkg = Color.FromArgb(0xFF, 0xE4, 0xE7, 0xEB);
        public static Color kmcolorLabelBkg = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
        public static Color kmcolorLabelBorder = Color.FromArgb(0xFF, 0xE1, 0xE1, 0xE1);
        public static Color kmcolorPageBkg = Color.FromArgb(0xFF, 0xFD, 0xFD, 0xFD);   // 灰白色
        public static Brush kmcolorComment = Brushes.Cyan;  
        /// <summary>
        /// Has no initialiser. It only gets a real colour when LoadConfig finds a skin.
        /// </summary>
        public static Color kmcolorPopWndBkg;

        public static Color kmcolorRulerBkg = Color.FromArgb(0xFF, 0xFF, 0xFB, 0xE6);
        public static Color kmcolorRuler = Color.FromArgb(0xFF, 0x33, 0x33, 0x33);
        public static Color kmcolorRulerSelect = Color.FromArgb(0xFF, 0xC3, 0xE7, 0xFA);


        /// <summary>
        /// Ruler thickness, which a skin can override through its RulerSize key.
        /// </summary>
        public static int RulerSize = 24;
        public static bool NetAutoChk;
        public static bool NetAutoSave;
        /// <summary>
        /// Kept as text rather than a number; LoadNetConfig gives it "100" when the setting is
        /// absent.
        /// </summary>
        public static string NetTimeOut;

        public static readonly string shapeOpen = "M920.337 119.467l103.663 103.356-512 511.044-512-511.044 103.663-103.356 408.337 407.347z";
        public static readonly string shapeClose = "M998 800c0 -8 -4 -17 -10 -23l-466 -466c-6 -6 -15 -10 -23 -10s-17 4 -23 10l-466 466c-6 6 -10 15 -10 23s4 17 10 23l50 50c6 6 14 10 23 10c8 0 17 -4 23 -10l393 -393l393 393c6 6 15 10 23 10s17 -4 23 -10l50 -50c6 -6 10 -15 10 -23z";

        public static bool bAUTOCHKVERSION = true;
        public const string InstallFile = "WelviViaInstall.msi";

        /// <summary>
        /// Servers the user can choose between. LoadNetConfig falls back to entry 0 whenever it
        /// finds no usable name or URL, so the array must never be empty.
        /// </summary>
        public static HttpServerCls[] HttpServers = new HttpServerCls[]{
            new HttpServerCls("T_MainServer", "http://main-server.example:8085", false),
             new HttpServerCls("T_OptionServer", "http://option-server.example/prod-api", false),
            new HttpServerCls("T_TestServer", "http://127.0.0.1:8080", false),


        };
        internal static int ElementSelectRange = 10;

        /// <summary>
        /// LoadNetConfig never changes this field; only HttpServerName and HttpServerUrl follow the
        /// user's choice.
        /// </summary>
        public static string HttpMainServer = "http://main-server.example:8085";
        public static string HttpServerName;
        public static string HttpServerUrl;

        /// <summary>
        /// BRAVATIXResource tags each limit with a key, a value type and a default text. The field
        /// initialiser is the value in effect until something assigns the field.
        /// </summary>
        [BRAVATIXResource(Key = "LabelMaxSize", Type = "Double", Default = "500")]
        public static double LabelMaxSize = 500.0;
        [BRAVATIXResource(Key = "LabelMinSize", Type = "Double", Default = "10")]
        public static double LabelMinSize = 10.0;
        [BRAVATIXResource(Key = "ElementMaxSize", Type = "Double", Default = "10")]
        public static double ElementMaxSize = 500.0;
        [BRAVATIXResource(Key = "ElementMinSize", Type = "Double", Default = "10")]
        public static double ElementMinSize = 0.1;
        [BRAVATIXResource(Key = "ElementMaxPos", Type = "Double", Default = "10")]
        public static double ElementMaxPos = 500.0;
        [BRAVATIXResource(Key = "ElementMinPos", Type = "Double", Default = "10")]
        public static double ElementMinPos = -500.0;
        [BRAVATIXResource(Key = "PrintCopyNumMax", Type = "Double", Default = "255")]
        public static double PrintCopyNumMax = 255.0;
        [BRAVATIXResource(Key = "PrintPageNumMax", Type = "Double", Default = "255")]
        public static double PrintPageNumMax = 10.0;
        [BRAVATIXResource(Key = "PrintMaxOffset", Type = "Double", Default = "10")]
        public static double PrintMaxOffset = 10.0;
        [BRAVATIXResource(Key = "PrintMinOffset", Type = "Double", Default = "-10")]
        public static double PrintMinOffset = -10.0;

        /// <summary>
        /// Serves both as a zone name and as the shared user id. GetUserLabelPath omits the
        /// per-user folder when the id equals it, and SetLangZone and GetCurZone use it as the
        /// fallback zone.
        /// </summary>
        public const string COMMON = "common";
        public const string SYNC_MODEL = "模板";
        public const string SYNC_FAVORITE = "常用";
        public const string SYNC_VERSION = "版本";
        public const string SYNC_ASSET = "资源";
        public static string PartnerId { get; internal set; }

        /// <summary>
        /// Builds home, "labels", the user id and a trailing separator, leaving out the user level
        /// when the id is empty or equals COMMON. For example, uid "42" yields ...\labels\42\ and
        /// uid "common" yields ...\labels\. Unlike GetTempPath, it does not create the folder;
        /// Global.CheckDirectories does that.
        /// </summary>
        public static string GetUserLabelPath()
        {
            var home = BRAVATIXApplication.GetInstance().GetHome();
            string path = home + Path.DirectorySeparatorChar + "labels";
            var uid = BRAVATIXApplication.GetInstance().GetUserID();
            if (!BRAVATIXString.IsNullOrEmpty(uid) && !COMMON.Equals(uid))
            {
                path = path + Path.DirectorySeparatorChar + uid;
            }
            path = path + Path.DirectorySeparatorChar;
            return path;
        }
        /// <summary>
        /// Appends "temp" to home with no separator, so it needs a home string that already ends in
        /// one. It creates the folder if absent and returns the path without a trailing separator.
        /// </summary>
        public static string GetTempPath()     // 临时文件夹
        {
            var home = BRAVATIXApplication.GetInstance().GetHome();
            string path = home + "temp";
            if (!new DirectoryInfo(path).Exists)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        /// <summary>
        /// Returns the path with a trailing backslash but, unlike GetTempPath, never creates the
        /// folder.
        /// </summary>
        public static string GetCachePath()     // 缓存文件夹
        {
            var home = BRAVATIXApplication.GetInstance().GetHome();
            string path = home + "cache\\";

            return path;
        }

        /// <summary>
        /// A null categoryName gives the labelmodel root; otherwise it gives one subfolder per
        /// category. The folder is created on demand, so each call checks the disk.
        /// </summary>
        public static string GetLabelModelPath(string categoryName)    // 模板文件夹
        {
            var home = BRAVATIXApplication.GetInstance().GetHome();
            string path = home + "labelmodel";
            if (categoryName != null)
            {
                path += Path.DirectorySeparatorChar + categoryName;
            }
            if (!new DirectoryInfo(path).Exists)
            {
                Directory.CreateDirectory(path);
            }
            return path;


        }

        /// <summary>
        /// Follows the same pattern as GetLabelModelPath, under Asset\pkg with one subfolder per
        /// partner id.
        /// </summary>
        public static string GetProjectModelPath(string partner)    // 项目模板文件夹
        {
            var home = BRAVATIXApplication.GetInstance().GetHome();
            string path = home + "Asset\\pkg";
            if (partner != null)
            {
                path += Path.DirectorySeparatorChar + partner;
            }
            if (!new DirectoryInfo(path).Exists)
            {
                Directory.CreateDirectory(path);
            }
            return path;


        }
        /// <summary>
        /// Applies the HIGHVERSION flag first so it takes effect even without a skin. The early
        /// return on an empty CURRENT_SKIN then leaves every colour and RulerSize at its initial
        /// value.
        /// </summary>
        public static void LoadConfig()
        {
            var ini = IMJini.GetInstance();
            if (ini.GetBoolean("SYSTEM", "HIGHVERSION", false))
            {
                Global.gl_runHighVersion = true;
            }

            var skin = ini.GetString("SYSTEM", "CURRENT_SKIN", "");
            if (BRAVATIXString.IsNullOrEmpty(skin)) return;
            kmskin = skin;
            kmcolorTitle = ini.GetColor(skin, "TITLE", 0xFF3BA8E3);     // 蓝色
            kmcolorBkg = ini.GetColor(skin, "BKG", 0xfff3f3f3);   // 白色

            // These two fall back to 0xFFEAECEF, not to their initial values, so a skin section
            // without these keys still changes both colours.
            kmcolorEditBkg = ini.GetColor(skin, "LabelEditBkg", 0xffEAECEF);   
            kmcolorLabelBkg = ini.GetColor(skin, "LabelBkg", 0xffEAECEF);
            kmcolorComment = Brushes.Cyan;
            kmcolorPopWndBkg = ini.GetColor(skin, "POPWNDBKG", 0xffDD4444);

            kmcolorRulerBkg = ini.GetColor(skin, "RulerBkg", 0xffFFFBE6);
            kmcolorRuler = ini.GetColor(skin, "Ruler", 0xff333333);
            kmcolorRulerSelect = ini.GetColor(skin, "RulerSelect", 0xffC3e7FA);

            RulerSize = ini.GetInt(skin, "RulerSize", 24);


        }
        /// <summary>
        /// Copies the alpha, red, green and blue components from a GDI+ colour into a WPF colour;
        /// MediaColor below does the same.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        /// <summary>
        /// Each Url* helper reads HttpServerUrl at call time, so it follows the server chosen by
        /// the latest LoadNetConfig.
        /// </summary>
        public static string UrlfilelistNew()
        {
            return BRAVATIXConfig.HttpServerUrl + "/file/listnew";
        }

        public static string Urlfileup()
        {
            return BRAVATIXConfig.HttpServerUrl + "/file/up";
        }
        public static string Urlfiledown()
        {
            return BRAVATIXConfig.HttpServerUrl + "/file/down";
        }
        public static string Urllogup()
        {
            return BRAVATIXConfig.HttpServerUrl + "/log/up";
        }
        public static string Urlfavouritedown()
        {
            return BRAVATIXConfig.HttpServerUrl + "/favourite/dnld";
        }

        public static string UrlHelp()
        {
            return "https://www.help-site.example/html/web/fuwuyuzhichi/changjianwenti/WelviVia/1898990455004233730.html";
        }

        /// <summary>
        /// An empty server name selects entry 0. Any other name is matched exactly against
        /// HttpServers, and the last match wins if names repeat. An unknown name leaves
        /// HttpServerUrl as it was, and if that is still empty, entry 0's URL is used. For example,
        /// HTTPSERVER=T_TestServer selects the third entry, while HTTPSERVER=foo on first load
        /// gives entry 0's URL but keeps HttpServerName as "foo".
        /// </summary>
        public static void LoadNetConfig()
        {
            IMJini ini = IMJini.GetInstance();

            HttpServerName = ini.GetString("NET", "HTTPSERVER", HttpServers[ 0].name);

            NetAutoChk = ini.GetBoolean("NET", "AUTOCHECK", false);
            NetAutoSave = ini.GetBoolean("NET", "AUTOKEEP", false);
            NetTimeOut = ini.GetString("NET", "TIMEOUR", "100");

            if (BRAVATIXString.IsNullOrEmpty(HttpServerName))
            {
                HttpServerName = HttpServers[0].name;
                HttpServerUrl = HttpServers[0].url;
            }
            else
            {
                foreach (HttpServerCls m in HttpServers)
                {
                    if (m.name.Equals(HttpServerName))
                    {
                        HttpServerUrl = m.url;
                    }
                }
            }
            if (BRAVATIXString.IsNullOrEmpty(HttpServerUrl))
            {
                HttpServerUrl = HttpServers[0].url;
            }
        }

        internal static System.Windows.Media.Color MediaColor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        internal static string GetLabelPath(string uid)
        {
            return "";
        }
        /// <summary>
        /// Zone derived from the UI language; it is COMMON until SetLangZone runs.
        /// </summary>
        private static string MCurLangZone = COMMON;
        /// <summary>
        /// The two English cultures listed map to "internation". Every other value, including zh-CN
        /// and null, maps to COMMON.
        /// </summary>
        public static void SetLangZone(string culture)
        {
            string zone;
            switch (culture)
            {
                case "zh-CN":
                    zone = COMMON;
                    break;
                case "en-US":
                    zone = "internation";
                    break;
                case "en-ML":
                    zone = "internation";
                    break;
                default:
                    zone = COMMON;
                    break;
            }
            MCurLangZone = zone;
        }

        /// <summary>
        /// Commit persists the zone at once. GetCurZone reads it back only when the language zone
        /// is not "internation".
        /// </summary>
        public static void SetZone(string zone)
        {
            IMJini.GetInstance().PutString("SYSTEM", "CURZONE", zone).Commit();
        }

        /// <summary>
        /// Tries sources in priority order: first a logged-in user's non-empty zone, then the saved
        /// CURZONE setting unless the language zone is "internation", then the language zone
        /// itself. For example, a logged-out user with culture en-US always gets "internation",
        /// whatever CURZONE holds.
        /// </summary>
        public static string GetCurZone()
        {
            BeanUser user = BRAVATIXApplication.GetInstance().GetUserInfo();
            if (user.IsLogin())
            {
                var zone = user.GetZone();
                if (!BRAVATIXString.IsNullOrEmpty(zone))
                {
                    return zone;
                }
            }
            if (!"internation".Equals(MCurLangZone))
            {
                var zone = IMJini.GetInstance().GetString("SYSTEM", "CURZONE", "");
                if (!BRAVATIXString.IsNullOrEmpty(zone))
                {
                    return zone;
                }
            }
            return MCurLangZone;
        }

        /// <summary>
        /// One selectable server entry; its title starts as a copy of its name.
        /// </summary>
        public class HttpServerCls
        {
            public string name;
            public string title;
            public string url;
            public bool systemdef;

            public HttpServerCls(string n, string u, bool d = false)
            {
                name = n;
                title = n;
                url = u;
                systemdef = d;
            }
        }
    }
}
