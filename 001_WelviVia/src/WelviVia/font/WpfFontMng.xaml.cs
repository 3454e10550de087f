/*
 * Fills four font lists for the window when it loads: installed system families, TTF resources
 * embedded in the executing assembly, TTF files in the Font folder beside the program, and fonts
 * listed by the server. The loaders run in that order, and the order matters, because the cloud
 * list skips any font whose name matches an entry already in the local list. An exception stops
 * the loaders that remain and is shown in a message box, while lists already filled keep their
 * entries.
 */
using Stylet;
using System;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.font {
    /// <summary>
    /// WpfFontMng.xaml 的交互逻辑
    /// </summary>
    public partial class WpfFontMng: Window {
        /// <summary>
        /// Each collection holds entries from one source and is only appended to by the loaders
        /// below.
        /// </summary>
        public BindableCollection<BRAVATIXFontInfo> MlistSystem = new BindableCollection<BRAVATIXFontInfo>();
        public BindableCollection<BRAVATIXFontInfo> MlistEmbed = new BindableCollection<BRAVATIXFontInfo>();
        public BindableCollection<BRAVATIXFontInfo> MlistLocal = new BindableCollection<BRAVATIXFontInfo>();
        public BindableCollection<BRAVATIXFontInfo> MlistCloud = new BindableCollection<BRAVATIXFontInfo>();
        public WpfFontMng() {
            InitializeComponent();
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            try {
                // Local fonts must be loaded before cloud fonts, because LoadCloudFonts filters
                // against MlistLocal.
                LoadSystemFonts();
                LoadEmbedFonts();
                LoadLocalFonts();
                LoadCloudFonts();
            } catch (Exception ex) {
                System.Windows.MessageBox.Show(this, ex.Message);
            }
        }
        private void LoadCloudFonts() {
            NetEffect effect;
            // A GET request with partnerId=common and the current user's id; a null result returns
            // with MlistCloud unchanged.
            JSONObject js = HttpSyncUtils.ChkJson(HttpSyncUtils.RequestByGet(BRAVATIXConfig.HttpServerUrl + "/fonts/list?partnerId=common&userId=" +
                    BRAVATIXApplication.GetInstance().GetUserID(), System.Text.Encoding.UTF8, out effect), effect);
            if (js == null) {
                return;
            }
            // The reply must hold a "content" array of objects with id, name and url; any other
            // shape makes a cast throw, which OnWindowLoaded reports.
            JSONArray arr = (JSONArray)js.Get("content");
            int idx = 0;
            for (int i = 0; i < arr.Length(); i++) {
                JSONObject js1 = (JSONObject)arr.Get(i);
                string id = js1.GetString("id");
                string name = js1.GetString("name");
                string url = js1.GetString("url");
                //检查已经存在的字体
                bool isExist = false;
                foreach (var item in MlistLocal) {
                    // The match ignores case against local names, which are file names without
                    // extension: a cloud font "Abc" is skipped when "abc.TTF" is in the Font
                    // folder.
                    if (item.Name?.Equals(name, StringComparison.OrdinalIgnoreCase) == true) {
                        isExist = true;
                        break;
                    }

                }
                if (!isExist) {
                    BRAVATIXFontInfo finfo = new BRAVATIXFontInfo() {
                        Name = name,
                        ID = id,
                        Path = url
                    };
                    MlistCloud.Add(finfo);

                    idx++;
                }
            }
        }
        private void LoadLocalFonts() {

            // The Font folder next to the program's startup folder; if it is missing, the local
            // list stays empty.
            string path = $"{System.Windows.Forms.Application.StartupPath}\\Font";
            DirectoryInfo folder = new DirectoryInfo(path);
            if (!folder.Exists) {
                return;
            }
            FileInfo[] folders = folder.GetFiles();
            foreach (var item in folders) {
                string fileName = item.FullName;
                // Only files whose names end in TTF in any case are taken; both ID and Path hold
                // the full file path.
                if (fileName.EndsWith("TTF", StringComparison.OrdinalIgnoreCase)) {
                    BRAVATIXFontInfo finfo = new BRAVATIXFontInfo() {
                        Name = System.IO.Path.GetFileNameWithoutExtension(fileName),
                        ID = fileName,
                        Path = fileName
                    };
                    MlistLocal.Add(finfo);
                }
            }
        }

        private void LoadEmbedFonts() {
            string[] fs = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (var item in fs) {
                if (item.EndsWith("TTF", StringComparison.OrdinalIgnoreCase)) {
                    // Resource names are dot-separated, and the next-to-last part is used as the
                    // name: "App.Fonts.MyFont.ttf" gives "MyFont". Names with fewer than three
                    // parts are skipped.
                    string[] uname = item.Split('.');
                    if (uname.Length > 2) {
                        string aname = uname[uname.Length - 2];
                        BRAVATIXFontInfo finfo = new BRAVATIXFontInfo() {
                            Name = aname,
                            ID = aname,
                            Path = aname
                        };
                        MlistEmbed.Add(finfo);
                    }
                }
            }

        }

        private void LoadSystemFonts() {
            // The using block disposes the font collection after the family names have been copied
            // into name, id and path.
            using (InstalledFontCollection ifc = new InstalledFontCollection()) {
                foreach (var item in ifc.Families) {
                    BRAVATIXFontInfo finfo = new BRAVATIXFontInfo() {
                        Name = item.Name,
                        ID = item.Name,
                        Path = item.Name
                    };
                    MlistSystem.Add(finfo);
                }
            }
        }


        private void OnRefresh(object sender, RoutedEventArgs e) {


        }


    }
    /// <summary>
    /// Meaning depends on the source list: Path is a URL for cloud fonts, a full file path for
    /// local ones, and just the name for system and embedded fonts.
    /// </summary>
    public class BRAVATIXFontInfo {
        public string Name {
            get;
            set;
        }
        public string ID {
            get;
            set;
        }
        public string Path {
            get;
            set;
        }
    }
}
