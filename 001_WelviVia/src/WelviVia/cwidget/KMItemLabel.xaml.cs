/*
 * A template tile whose TypId chooses both a background tint and a context menu of actions, both
 * built in the TypId change callback. Each menu action reads the BeanFile from the clicked menu
 * item's DataContext and asks for confirmation before it acts. These actions delete a template,
 * make a local one private, download a cloud one in the background, or fetch one to a temp file
 * and open it for editing. ImagePath is resolved into ImageSrc from a pack URI, a local path or an
 * http URL. The http case uses a disk cache keyed by the URL's MD5 and fills a miss on a worker
 * thread. ImageBmp, when set, overrides ImageSrc directly.
 */
namespace WelviVia.cwidget {
    using HandyControl.Controls;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using WelviVia.cloud;
    using WelviVia.dialog;
    using WelviVia.gl;
    using PelriRio.core;
    using PelriRio.net;
    using PelriRio.Utils;
    using static System.Net.Mime.MediaTypeNames;
    using Application = System.Windows.Application;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using DataObject = System.Windows.DataObject;
    using ListViewItem = System.Windows.Controls.ListViewItem;
    using Menu = System.Windows.Controls.Menu;
    using MenuItem = System.Windows.Controls.MenuItem;
    using Window = System.Windows.Window;

    /// <summary>
    /// KMItemLabel.xaml 的交互逻辑
    /// </summary>
    public partial class KMItemLabel : UserControl {

        /// <summary>
        /// The callback rebuilds the context menu, so the menu reflects the login and role state at
        /// the moment TypId changes, not at the moment the menu opens.
        /// </summary>
        public static readonly DependencyProperty TypIdProperty =
            DependencyProperty.Register("TypId", typeof(BeanFileType), typeof(KMItemLabel), new PropertyMetadata(BeanFileType.None, new PropertyChangedCallback(OnChangedTypId)));

        public static readonly DependencyProperty ImageSrcProperty =
            DependencyProperty.Register("ImageSrc", typeof(ImageSource), typeof(KMItemLabel), new PropertyMetadata());

        /// <summary>
        /// The placeholder default does not run the callback, so ImageSrc stays empty until
        /// ImagePath is actually set.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(KMItemLabel), new PropertyMetadata("图像路径", new PropertyChangedCallback(OnImagePathChanged)));

        public static readonly DependencyProperty ImageBmpProperty =
            DependencyProperty.Register("ImageBmp", typeof(BitmapImage), typeof(KMItemLabel), new PropertyMetadata(null, new PropertyChangedCallback(OnChangedImageBmp)));

        /// <summary>
        /// Bindings and styles call SetValue directly and only run the callback. Assigning in code
        /// also runs this switch after SetValue, which has already run the callback, so this switch
        /// sets the final background.
        /// </summary>
        public BeanFileType TypId {
            get => (BeanFileType)GetValue(TypIdProperty);
            set {
                SetValue(TypIdProperty, value);
                switch (TypId) {
                    case BeanFileType.PRIVATE_LABEL:
                        KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0xd2, 0xe6));
                        break;
                    case BeanFileType.LOCAL_FILE:
                        KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0xd2, 0xe6));
                        break;
                    case BeanFileType.MEMORY_XML:
                        KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0x00, 0x00));
                        break;
                    default:
                        KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xE6, 0xe6, 0xe6));
                        break;
                }
            }
        }

        /// <summary>
        /// Every tint uses alpha 0x50 (80 of 255), so the tile background is only partly opaque.
        /// PRIVATE_LABEL and LOCAL_FILE share one tint, MEMORY_XML gets its own, and every other
        /// type gets the default.
        /// </summary>
        protected void OnTypIdChanged(DependencyPropertyChangedEventArgs e) {
            switch (TypId) {
                case BeanFileType.PRIVATE_LABEL:
                    KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0xd2, 0xe6));
                    break;
                case BeanFileType.LOCAL_FILE:
                    KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0xd2, 0xe6));
                    break;
                case BeanFileType.MEMORY_XML:
                    KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xFA, 0x00, 0x00));
                    break;
                default:
                    KMLabelAttr.Background = new SolidColorBrush(Color.FromArgb(0x50, 0xE6, 0xe6, 0xe6));
                    break;
            }


            // Menus are built only when Global.gl_runHighVersion is set. Otherwise the tile keeps
            // whatever ContextMenu it already had.
            if (Global.gl_runHighVersion) {
                ContextMenu contextMenu = new ContextMenu();
                // The menu takes the shared "DefaultContextMenu" style from the application
                // resources so it matches other menus.
                contextMenu.SetValue(StyleProperty, Application.Current.Resources["DefaultContextMenu"]);
                switch (TypId) {
                    case BeanFileType.LOCAL_MODEL_PNG:
                    case BeanFileType.LOCAL_MODEL_XLSD: {
                        MenuItem menuItem2 = new MenuItem {
                            Icon = null,
                            Header = LangUse.Get("T_Delete")
                        };
                        menuItem2.Click += this.Remove_Click;
                        contextMenu.Items.Add(menuItem2);
                    }
                    break;
                    case BeanFileType.PRIVATE_LABEL: {
                        MenuItem menuItem1 = new MenuItem {
                            Icon = null,
                            Header = "转公共"
                        };
                        menuItem1.Click += this.Private2Common_Click;
                        contextMenu.Items.Add(menuItem1);
                        MenuItem menuItem2 = new MenuItem {
                            Icon = null,
                            Header = "删除"
                        };
                        menuItem2.Click += this.Remove_Click;
                        contextMenu.Items.Add(menuItem2);
                    }
                    break;
                    case BeanFileType.LOCAL_FILE: {
                        // The make-private entry is offered only to a logged-in user. For a local
                        // file with no login, the menu is left empty.
                        if (BRAVATIXApplication.GetInstance().IsLogin()) {
                            MenuItem menuItem1 = new MenuItem {
                                Icon = null,
                                Header = "转私有"
                            };
                            menuItem1.Click += this.Common2Private_Click;
                            contextMenu.Items.Add(menuItem1);
                        }
                    }
                    break;
                    case BeanFileType.CLOUD_MODEL_PNG: {
                        MenuItem menuItem1 = new MenuItem {
                            Icon = null,
                            Header = "下载"
                        };
                        menuItem1.Click += this.CloudDnld_Click;
                        contextMenu.Items.Add(menuItem1);
                    }
                    break;
                    case BeanFileType.CLOUD_MODEL_XLSD: {
                        MenuItem menuItem1 = new MenuItem {
                            Icon = null,
                            Header = "下载"
                        };
                        menuItem1.Click += this.CloudDnld_Click;
                        contextMenu.Items.Add(menuItem1);

                        // Edit is added only for a logged-in user whose role value is above 90.
                        // Download is always offered for this type.
                        if (BRAVATIXApplication.GetInstance().IsLogin() &&
                            BRAVATIXApplication.GetInstance().GetUserInfo().GetRole() > 90) {
                            MenuItem item2 = new MenuItem {
                                Icon = null,
                                Header = "编辑"
                            };
                            item2.Click += this.CloudEdit_Click;
                            contextMenu.Items.Add(item2);
                        }
                    }
                    break;
                }
                // A menu is assigned only if it has entries, so types such as None get no empty
                // popup. A menu assigned under an earlier TypId is cleared if the new type adds
                // nothing.
                if (contextMenu.Items.Count > 0) {
                    this.ContextMenu = contextMenu;
                } else {
                    this.ContextMenu = null;
                }
            }
        }

        private static void OnChangedTypId(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as KMItemLabel).OnTypIdChanged(e);
        }


        public event RoutedEventHandler OnClick;
        public KMItemLabel() {
            InitializeComponent();
        }


        /// <summary>
        /// Only a left press raises OnClick, so a right press is left to open the context menu.
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                OnClick?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Context menu items pick up the DataContext of the element the menu is opened on, so this
        /// is the tile's BeanFile. A DataContext of any other type makes the cast throw.
        /// </summary>
        private void Common2Private_Click(object sender, System.Windows.RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null) {
                BeanFile bean = (BeanFile)menuItem.DataContext;
                if (bean == null) {
                    return;
                }

                if (DialogAsk.Yes("是否确认转私有:" + bean.Name)) {
                    string sCategory = "未分类";
                    // The file at bean.Path is loaded, then saved again under a freshly generated
                    // ModelId and a fixed category through SaveLabelToFileAndDB. The by-ref name
                    // starts out empty.
                    LabelModel labelModel = LabelFile.LoadFromFile(bean.Path, false);
                    labelModel.ModelId = BRAVATIXString.GenUID();
                    labelModel.Category = sCategory;
                    string sLabelName="";
                    LabelFile.SaveLabelToFileAndDB(labelModel, ref sLabelName,true);
                }
            } else {
                // Reached only when the sender is not a MenuItem, and then only a toast is shown.
                BRAVATIXToast.Show("转私有", 2);
            }

            e.Handled = true;
        }

        private void Private2Common_Click(object sender, System.Windows.RoutedEventArgs e) {
            BRAVATIXToast.Show("移出，暂未实现", 2);
            e.Handled = true;
        }

        /// <summary>
        /// The FileId is shown in the confirmation prompt. After the removal, the home tree is
        /// reloaded so the tile's entry is refreshed.
        /// </summary>
        private void Remove_Click(object sender, System.Windows.RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null) {
                BeanFile bean = (BeanFile)menuItem.DataContext;
                if (bean != null) {
                    if (!DialogAsk.Yes("要删除私有标签模板" + bean.FileId + "吗")) {
                        return;
                    }

                    LabelFile.RemoveLabel(bean.FileId, bean.Path);
                    Global.g_HomeView.RefreshTree();
                }
            }

            e.Handled = true;
        }

        private void CloudDnld_Click(object sender, System.Windows.RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null) {
                BeanFile bean = (BeanFile)menuItem.DataContext;
                if (bean != null) {
                    if (!DialogAsk.Yes("要下载模板" + bean.FileId + "为本地模板吗吗")) {
                        return;
                    }

                    // The download runs on its own thread, so this call returns at once and
                    // RefreshTree runs without waiting for the file.
                    AsyncDnldModel(bean);


                    Global.g_HomeView.RefreshTree();
                }
            }
        }

        private void AsyncDnldModel(BeanFile bean) {
            new Thread(() => {
                string category = ReplacePathChars(bean.Category);
                string szUrl = bean.url;
                string labelName = bean.Name;

                string sPath = BRAVATIXConfig.GetLabelModelPath(category);
                if (!string.IsNullOrEmpty(labelName)) {
                    labelName = labelName.Replace('+', '_');
                    labelName = labelName.Replace('/', '_');
                    labelName = labelName.Replace('\\', '_');

                } else {
                    labelName = "";
                }
                string sModelName;
                if (bean.TypId == BeanFileType.CLOUD_MODEL_PNG) {
                    szUrl = bean.UrlBkg;
                    string sSpec = bean.Spec;
                    // Spec must be non-null for PNG models, because Replace is called on it
                    // directly.
                    sSpec = sSpec.Replace('*', '_');
                    sSpec = sSpec.Replace("mm", "");
                    sSpec = ReplacePathChars(sSpec);
                    sModelName = sPath + @"\" + labelName + "@" + sSpec + ".png";
                } else {
                    szUrl = bean.url;
                    sModelName = sPath + @"\" + labelName + ".xlsd";
                }
                // The full target path must still fall under the category folder. If not, nothing
                // is downloaded and a failure message is shown. The folder is created only after
                // this check passes.
                if (!IsInsideFolder(sPath, sModelName)) {
                    System.Windows.MessageBox.Show("模板文件下载失败...");
                    return;
                }
                if (!System.IO.Directory.Exists(sPath)) {
                    System.IO.Directory.CreateDirectory(sPath);
                }

                if (HttpSyncUtils.DnldFileFromUrl(sModelName, szUrl)) {
                    System.Windows.MessageBox.Show("模板文件下载成功...");
                } else {
                    System.Windows.MessageBox.Show("模板文件下载失败...");
                }

            }).Start();
        }

        /// <summary>
        /// Slashes become underscores. A string made only of dots and whitespace also has its dots
        /// replaced, so ".." becomes "__" and cannot climb to a parent folder. A name such as "a.b"
        /// is left unchanged, and null or empty input is returned as it is.
        /// </summary>
        private static string ReplacePathChars(string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }
            s = s.Replace('/', '_').Replace('\\', '_');
            if (s.Trim().Trim('.').Length == 0) {
                s = s.Replace('.', '_');
            }
            return s;
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and exactly one trailing backslash is added
        /// to the folder. For example, "C:\lab" becomes "C:\lab\", so "C:\lab2\x.png" does not
        /// match it but "C:\lab\x.png" does. The comparison ignores case. Any exception, such as
        /// from invalid path characters, yields false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string file) {
            try {
                string dir = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + @"\";
                return System.IO.Path.GetFullPath(file).StartsWith(dir, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// A temp file is created and renamed to the model's extension, and bean.Path is pointed at
        /// it before the download. The download runs on the UI thread. On success the bean is
        /// opened in the main view. On failure a toast is shown and the event is left unhandled.
        /// </summary>
        private void CloudEdit_Click(object sender, System.Windows.RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null) {
                BeanFile bean = (BeanFile)menuItem.DataContext;
                if (bean != null) {
                    if (!DialogAsk.Yes("要编辑模板" + bean.FileId + "吗")) {
                        return;
                    }

                    string name = System.IO.Path.GetTempFileName();
                    // An ".xml" found after the start of the URL picks .xml, as in "…/a.xml".
                    // Otherwise the extension is .xlsd, including when the URL itself begins with
                    // ".xml".
                    string sFile = System.IO.Path.ChangeExtension(name, bean.url.IndexOf(".xml") > 0 ? ".xml" : ".xlsd");
                    // File.Move throws if a file with the new name already exists.
                    System.IO.File.Move(name, sFile);
                    bean.Path = sFile;
                    if (HttpSyncUtils.DnldFileFromUrl(sFile, bean.url)) {
                        BRAVATIXToast.Show("模板文件下载成功...", 2);
                        Global.G_mainView.DoOpenLabelModelWithBean(bean);
                    } else {
                        BRAVATIXToast.Show("模板文件下载失败...\"", 2);
                        return;
                    }
                }
            }

            e.Handled = true;
        }

        private void Share_Click(object sender, System.Windows.RoutedEventArgs e) {
            BRAVATIXToast.Show("分享，暂未实现", 2);
            e.Handled = true;
        }



        public System.Windows.Media.ImageSource ImageSrc {
            get { return (ImageSource)GetValue(ImageSrcProperty); }
            set { SetValue(ImageSrcProperty, value); }
        }

        public string ImagePath {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        private static void OnImagePathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as KMItemLabel).OnImgPathChanged(e);
        }

        /// <summary>
        /// Three sources are handled. A value with a "pack" or "asset." prefix is an absolute URI.
        /// A value without "http" is a relative or absolute URI. An http URL goes through the cache.
        /// In the first two, any path containing ".svg" is read as text and turned into an image
        /// from its content.
        /// </summary>
        protected void OnImgPathChanged(DependencyPropertyChangedEventArgs e) {
            if (ImagePath == null) {
                ImageSrc = null;
                return;
            }
            bool IsSvg = ImagePath.Contains(".svg");
            if (ImagePath.StartsWith("pack") || ImagePath.StartsWith("asset.")) {
                if (IsSvg) {
                    string content = BRAVATIXFile.LoadStringFromFile(ImagePath);
                    this.ImageSrc = BRAVATIXBitmapImage.GetImageSouceFromContent(content);
                } else {
                    ImageSrc = new BitmapImage(new Uri(ImagePath, UriKind.Absolute));
                }
            } else if (!ImagePath.StartsWith("http")) {
                if (IsSvg) {
                    string content = BRAVATIXFile.LoadStringFromFile(ImagePath);
                    this.ImageSrc = BRAVATIXBitmapImage.GetImageSouceFromContent(content);
                } else {
                    ImageSrc = new BitmapImage(new Uri(ImagePath, UriKind.RelativeOrAbsolute));
                }
            } else {
                // The cache key is the cache path plus the MD5 of the URL. A downloaded SVG is
                // stored as ".prg" and every bitmap as ".prv". An SVG is rendered and saved as
                // ".prv" on first download, so later loads of either kind hit the ".prv" file and
                // skip the download.
                string szUUID = BRAVATIXConfig.GetCachePath() + BRAVATIXString.GetMD5(ImagePath);
                string cachesvg = szUUID + ".prg";
                string cachebmp = szUUID + ".prv";
                if (System.IO.File.Exists(cachebmp)) {
                    var bt = BRAVATIXBitmap.LoadBmpFromFile(cachebmp);
                    this.ImageSrc = BRAVATIXBitmapImage.BitmapToBitmapImage(bt);
                } else {
                    string url = ImagePath;
                    // A cache miss is downloaded on a worker thread. ImageSrc belongs to the UI
                    // thread, so the decode and assignment are marshalled back through
                    // Dispatcher.Invoke. On a failed download ImageSrc stays unchanged, and
                    // nothing retries until ImagePath changes again.
                    new Thread(() => {
                        Clog.V("缓存图标=" + url);
                        string cacheDir = BRAVATIXConfig.GetCachePath();
                        if (!System.IO.Directory.Exists(cacheDir)) {
                            System.IO.Directory.CreateDirectory(cacheDir);
                        }
                        bool b = HttpSyncUtils.DnldFileFromUrl(IsSvg ? cachesvg : cachebmp,
                            url);
                        if (b) {
                            this.Dispatcher.Invoke(() => {
                                if (IsSvg) {
                                    string content = BRAVATIXFile.LoadStringFromFile(cachesvg);
                                    var bt = BRAVATIXBitmap.Svg2Bitmap(content);
                                    bt.Save(cachebmp);
                                    if (ImagePath == url) {
                                        this.ImageSrc = BRAVATIXBitmapImage.BitmapToBitmapImage(bt);
                                    }
                                } else if (ImagePath == url) {
                                    var bt = BRAVATIXBitmap.LoadBmpFromFile(cachebmp);
                                    this.ImageSrc = BRAVATIXBitmapImage.BitmapToBitmapImage(bt);
                                }
                            });
                        }
                    }).Start();
                }

            }
        }

        public BitmapImage ImageBmp {
            get { return (BitmapImage)GetValue(ImageBmpProperty); }
            set { SetValue(ImageBmpProperty, value); }
        }
        private static void OnChangedImageBmp(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as KMItemLabel).OnImageBmpChanged(e);
        }

        /// <summary>
        /// A null ImageBmp is ignored, so clearing it keeps the last image. Whichever of ImagePath
        /// or ImageBmp sets ImageSrc last wins, and an http download that finishes later can still
        /// replace it.
        /// </summary>
        protected void OnImageBmpChanged(DependencyPropertyChangedEventArgs e) {

            if (this.ImageBmp != null) {
                this.ImageSrc = ImageBmp;
            }
        }
    }
}
