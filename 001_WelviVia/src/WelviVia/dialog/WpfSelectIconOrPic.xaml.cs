/*
 * A WPF picker dialog that lets the user choose an image from cloud icons, a folder browser or a
 * file-open button, and returns it as string content in MSelBmpContent while closing with
 * DialogResult true. Cloud icons come from a server category tree: top-level categories load
 * first, and the child categories and icon list of a category load when it is selected, all
 * through a request cache named "icon". The folder browser lists up to 20 jpg, png, svg or base64
 * text images from the selected folder. Trees and the current icon list live in static collections
 * shared by every instance, so a reopened dialog copies them instead of reloading; the local and
 * folder tabs are hidden unless Global.gl_runAsDebug is set.
 */
using Microsoft.Win32;
using Stylet;
using System;
using System.Windows;
using System.ComponentModel;
using WelviVia.Page;
using WelviVia.Page.P_HomeView;
using System.Windows.Controls;
using PelriRio.Utils;
using PelriRio.net;
using WelviVia.gl;
using WelviVia.cloud;
using PelriRio.json;
using WelviVia.cwidget;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfSelectIconOrPic.xaml 的交互逻辑
    /// </summary>
    public partial class WpfSelectIconOrPic : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so it is shared by all dialog instances: it becomes true at the end of the first
        /// Window_Loaded, and after that LoadCloudTree and LoadFolderTree return early unless they
        /// are called with refresh set.
        /// </summary>
        private static Boolean m_Loaded = false;
        private Boolean MIsColorBitmap = false;
        /// <summary>
        /// Set while a cloud category load runs on a worker thread; selection changes that arrive
        /// in that time are dropped, then rechecked once the load ends.
        /// </summary>
        private Boolean bInProcess;

        /// <summary>
        /// Static cache of the top-level cloud categories; Window_Loaded copies it into
        /// MCloudIconTree and fetches it again only when it is empty.
        /// </summary>
        private static BindableCollection<ModelCategory> gCloudIconTree = new BindableCollection<ModelCategory>();

        public BindableCollection<ModelCategory> MCloudIconTree
        {
            get => mCloudIconTree;
            set
            {
                if (Equals(mCloudIconTree, value))
                {
                    return;
                }

                mCloudIconTree = value;
                OnPropertyChanged(nameof(MCloudIconTree));
            }
        }

        private BindableCollection<ModelCategory> mCloudIconTree = new BindableCollection<ModelCategory>();

        public BindableCollection<BeanFile> MCloudIconItems
        {
            get => mCloudIconItems;
            set
            {
                if (Equals(mCloudIconItems, value))
                {
                    return;
                }

                mCloudIconItems = value;
                OnPropertyChanged(nameof(MCloudIconItems));
            }
        }

        public static ModelCategory gCurCloudNode;

        private BindableCollection<BeanFile> mCloudIconItems = new BindableCollection<BeanFile>();

        /// <summary>
        /// Filled by LoadCloudItems with the icons of the last category requested; the selection
        /// handler copies it into MCloudIconItems.
        /// </summary>
        private static BindableCollection<BeanFile> gCloudIcons = new BindableCollection<BeanFile>();
        /// <summary>
        /// Id of the last selected cloud category, kept so the preference is written only when the
        /// selection really changes.
        /// </summary>
        private static String curCategory;

        public ModelCategory MCurCloudNode;

        private static BindableCollection<ModelCategory> gLocalIconTree = new BindableCollection<ModelCategory>();

        public BindableCollection<ModelCategory> MLocalIconTree
        {
            get => mLocalIconTree;
            set
            {
                if (Equals(mLocalIconTree, value))
                {
                    return;
                }

                mLocalIconTree = value;
                OnPropertyChanged(nameof(MLocalIconTree));
            }
        }

        private BindableCollection<ModelCategory> mLocalIconTree = new BindableCollection<ModelCategory>();

        public BindableCollection<BeanFile> MLocalIconItems
        {
            get => mLocalIconItems;
            set
            {
                if (Equals(mLocalIconItems, value))
                {
                    return;
                }

                mLocalIconItems = value;
                OnPropertyChanged(nameof(MLocalIconItems));
            }
        }

        private BindableCollection<BeanFile> mLocalIconItems = new BindableCollection<BeanFile>();

        public ModelCategory MCurLocalNode;
        public static ModelCategory gCurLocalNode;

        public BindableCollection<FolderRecord> MFolderTree
        {
            get => mFolderTree;
            set
            {
                if (Equals(mFolderTree, value))
                {
                    return;
                }

                mFolderTree = value;
                OnPropertyChanged(nameof(MFolderTree));
            }
        }

        private BindableCollection<FolderRecord> mFolderTree = new BindableCollection<FolderRecord>();

        public BindableCollection<BeanFile> MPicItems
        {
            get => mPicItems;
            set
            {
                if (Equals(mPicItems, value))
                {
                    return;
                }

                mPicItems = value;
                OnPropertyChanged(nameof(MPicItems));
            }
        }

        private BindableCollection<BeanFile> mPicItems = new BindableCollection<BeanFile>();

        //当前文件树当的值
        private static BindableCollection<FolderRecord> gFolderTree = new BindableCollection<FolderRecord>();

        //当前分类的所有的值
        public static ModelCategory gCurFold;
        public ModelCategory MCurFold;

        //当前选择文件的属性
        public String MSelBmpContent;
        public WpfSelectIconOrPic()
        {
            InitializeComponent();
            // Making the main window the owner keeps this dialog above it.
            Owner = Application.Current.MainWindow;
            DataContext = this;
        }

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each tree is loaded only when its static cache is empty, and is otherwise copied into a
        /// fresh instance collection so this dialog's bindings get a new PropertyChanged. Without a
        /// network connection the cloud tab is hidden and no cloud request is made.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String netType;
            if (!BRAVATIXNetUtils.IsNetConnected(out netType))
            {
                VTabCloud.Visibility = Visibility.Hidden;
            }
            else
            {
                if (gCloudIconTree.Count == 0)
                {
                    LoadCloudTree(true);
                }
                MCloudIconTree = new BindableCollection<ModelCategory>();
                MCloudIconTree.AddRange(gCloudIconTree);
            }
            MLocalIconTree = new BindableCollection<ModelCategory>();
            if (gLocalIconTree.Count == 0)
            {
                LoadLocalTree(true);
            }
            else
            {
                MLocalIconTree.AddRange(gLocalIconTree);
            }
            if (!Global.gl_runAsDebug)
            {
                VTabLocal.Visibility = Visibility.Hidden;
            } 
            // LoadFolderTree replaces this empty collection with the shared static one when it
            // runs, so the copy in the else branch only happens on later openings.
            MFolderTree = new BindableCollection<FolderRecord>();
            if (gFolderTree.Count == 0)
            {
                LoadFolderTree(true);
            }
            else
            {
                MFolderTree.AddRange(gFolderTree);
            }
            if (!Global.gl_runAsDebug)
            {
                VTabFolder.Visibility = Visibility.Hidden;
            }
            // Set last, so the loads above still run on the first opening.
            m_Loaded = true;
        }

        private void OnRefreshTree(object sender, RoutedEventArgs e)
        {
            // Every request in this class uses "icon" as its cache name; clearing it first makes
            // the reload below go back to the server.
            HttpCache.ClearCache("icon");
            LoadCloudTree(true);
            MCloudIconTree = new BindableCollection<ModelCategory>();
            MCloudIconTree.AddRange(gCloudIconTree);
        }
      
       
        /// <summary>
        /// async void event handler: the network and JSON work runs in Task.Run so the UI thread
        /// stays free. Once the task finishes, the handler checks whether the tree selection moved
        /// during the load. If it did, it runs again, so the last selected category is the one
        /// whose icons are shown.
        /// </summary>
        private async  void TreeCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (bInProcess)
            {
                return;
            }
            var sel =TreeCategory.SelectedItem;
            if (sel != null) { 
                bInProcess = true;
               await Task.Run(() =>
                {
                    try
                    {
                        Clog.D("PI-1");
                        PrepareCloudItemList(sel);
                        Clog.D("PI-2");
                        MCloudIconItems = new BindableCollection<BeanFile>();
                        MCloudIconItems.AddRange(gCloudIcons);
                    }
                    finally
                    {
                        // Reset inside the task, so a failed load does not leave selection
                        // handling blocked.
                        bInProcess = false;
                    }
                });
                if (!Equals(TreeCategory.SelectedItem, sel))
                {
                    TreeCategory_SelectedItemChanged(sender, e);
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// For a category opened for the first time, its children are fetched first; LoadSubTree
        /// already requests the item list, so that list is requested twice, and the second request
        /// goes through the same "icon" cache.
        /// </summary>
        public void PrepareCloudItemList(object t)
        {
            if (t is ModelCategory mc)
            {
                if (!mc.IsLoaded)
                {
                    LoadSubTree(mc);
                }
                LoadCloudItems(mc.Cid, "");
                // Persisting the category only when it differs avoids a preference write on every
                // click of the same node.
                if (!String.Equals(curCategory, mc.Cid))
                {
                    curCategory = mc.Cid;
                    IMJini.GetInstance().PutString("HOME", "COMMONCATEGORYID", curCategory).Commit();
                }
            }
        }
        public void LoadCloudTree(Boolean refresh = false)
        {
            if (m_Loaded && !refresh)
            {
                return;
            }
           
            String netType;
            if (!BRAVATIXNetUtils.IsNetConnected(out netType))
            {
                BRAVATIXToast.Show(LangUse.Get("T_UNABLETOACCESSCLOUD"));
                return;
            }
            // The static cache is replaced before the request, so on a network or parse failure it
            // stays empty, and the next Window_Loaded tries again because its Count is 0.
            gCloudIconTree = new BindableCollection<ModelCategory>();
            try
            {
                var url = UrlCloudLogoListFirst;
                var parma = new BRAVATIXHttpArgs();
                parma.Put("zone", BRAVATIXConfig.GetCurZone());
                NetEffect ne;
                var rslt = HttpSyncCacheUtils.RequestByGetCache("icon",url, parma, out ne);
                if (ne.Error)
                {
                    BRAVATIXToast.Show(LangUse.Get("T_UNABLETOACCESSCLOUD"));
                    return;
                }
                JSONObject jso = new JSONObject(rslt);
                JSONArray arr = jso.GetJSONArray("data");
                ModelCategory firstNode = null;
                // Each entry of "data" becomes an unloaded top-level node holding its id and name.
                for (int i = 0; i < arr.Length(); i++)
                {
                    JSONObject item = arr.GetJSONObject(i);
                    ModelCategory tnd = new ModelCategory
                    {
                        Type = ModelCategoryType.T_CLOUDMODEL,
                        Cid = item.GetString("id"),
                        Name = item.GetString("name"),
                        IsLoaded = false
                    };
                    if (firstNode is null)
                    {
                        firstNode = tnd;
                    }
                    gCloudIconTree.Add(tnd);
                }
                // Only the first category's children are fetched up front, and that call also
                // fills gCloudIcons with the first category's icons.
                if (!(firstNode is null))
                {
                    LoadSubTree(firstNode);
                }


            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(LangUse.Get("T_UNABLETOACCESSCLOUD"));
            }
        }

        /// <summary>
        /// Fetches the child categories of one node by its id and then its icon list. Parse
        /// exceptions are not caught here, so they reach the caller. On a request error a toast
        /// shows the server message and IsLoaded stays false, so selecting the node again retries
        /// the fetch.
        /// </summary>
        private void LoadSubTree(ModelCategory tnd)
        {
            
            var url = UrlCloudLogoListSecond;
            var parma = new BRAVATIXHttpArgs();
            parma.Put("zone", BRAVATIXConfig.GetCurZone());
            parma.Put("category", tnd.Cid);
            parma.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            NetEffect netEffect;
            var rslt = HttpSyncCacheUtils.RequestByGetCache("icon",url, parma, out netEffect);
            if (netEffect.Error)
            {
                BRAVATIXToast.Show(netEffect.Message);
                return;
            }
            JSONObject jso = new JSONObject(rslt);
            JSONArray arr = jso.GetJSONArray("data");

            // Children are replaced, not appended, so a repeated load does not duplicate child
            // nodes.
            tnd.IsLoaded = true;
            tnd.Children = new System.Collections.Generic.List<ModelCategory>();
            for (int i = 0; i < arr.Length(); i++)
            {
                JSONObject item = arr.GetJSONObject(i);
                ModelCategory sub_tnd = new ModelCategory
                {
                    Type = ModelCategoryType.T_CLOUDMODEL,
                    Cid = item.GetString("id"),
                    Name = item.GetString("name"),
                    IsLoaded = false
                };
                tnd.Children.Add(sub_tnd);
            }
            LoadCloudItems(tnd.Cid, "");
        }
        /// <summary>
        /// CategoryName is used only for each BeanFile.Category, and both callers pass an empty
        /// string. gCloudIcons is reset first, so a null response or an empty "data" leaves an
        /// empty list instead of the previous category's icons.
        /// </summary>
        public void LoadCloudItems(String CategoryId, String CategoryName)
        {
            Clog.D("LoadLogos:"+bInProcess);
            gCloudIcons = new BindableCollection<BeanFile>();
            var url = BRAVATIXConfig.HttpServerUrl+"/icon/listIcon";
            var parma = new BRAVATIXHttpArgs();
            parma.Put("zone", BRAVATIXConfig.GetCurZone());
            parma.Put("category", CategoryId);
            parma.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            var res = HttpSyncCacheUtils.RequestJsonByPostCache("icon",url, parma);
            if (res is null)
            {
                return;
            } 
            var datastr= res.GetStr("data");
            // A "data" whose string form is "null" means the category has no icons.
            if ("null".Equals(datastr))
            {
                return;
            }
            JSONArray arr = res.GetArray("data");
            if (!(arr is null))
            {
                for (int i = 0; i < arr.Length(); i++)
                {
                    JSONObject item = (JSONObject)arr.Get(i);
                    var picname = item.GetString("name");
                    // A name whose string form is "null" becomes an empty string. The display name
                    // is shortened to 25 characters by GetShortStr, while FilePath keeps the full
                    // name.
                    if ("null".Equals(picname))
                    {
                        picname = "";
                    }
                    BeanFile bf = new BeanFile
                    {
                        Category = CategoryName,
                        FileId = item.GetString("id"),
                        Name = BRAVATIXString.GetShortStr(picname, 25),
                        FilePath = picname,
                        UrlBkg = item.GetString("url"),
                        UrlPreview = item.GetString("url"),
                        HasPic = false
                    };
                    // Both URLs start from the same "url" field. If the preview is empty it is
                    // derived where possible; otherwise a background that is empty or starts with
                    // "null" is taken from the preview.
                    if (BRAVATIXString.IsNullOrEmpty(bf.UrlPreview))
                    {
                        var idx = bf.url.IndexOf("?");
                        if (idx >= 0)
                        {
                            bf.UrlPreview = BRAVATIXConfig.HttpServerUrl + "/img?url=" + bf.url.Substring(0, idx);
                        }
                        else if (!BRAVATIXString.IsNullOrEmpty(bf.UrlBkg))
                        {
                            bf.UrlPreview = bf.UrlBkg;
                        }
                    }
                    else
                    {
                        if (BRAVATIXString.IsNullOrEmpty(bf.UrlBkg) || bf.UrlBkg.StartsWith("null"))
                        {
                            bf.UrlBkg = bf.UrlPreview;
                        }
                    }
                    bf.TypId = BeanFileType.CLOUD_MODEL_PNG;
                    gCloudIcons.Add(bf);
                }
            }
        }
        /// <summary>
        /// Loads the bitmap content from the clicked icon's preview URL, hands it to the caller
        /// through MSelBmpContent, and closes the dialog by setting DialogResult. MIsColorBitmap is
        /// not touched here, so IsColorBitmap keeps its earlier value.
        /// </summary>
        private void OnCloudItemClick(object sender, RoutedEventArgs e)
        {
            if (sender is KMItemLabel itemLabel)
            {
                var row =(BeanFile) itemLabel.DataContext;
                var mbi = BRAVATIXBitmap.LoadBitmapContentFromUrl(row.UrlPreview,out var BmpColor);
                MSelBmpContent = mbi;
                DialogResult = true;
            }
            e.Handled = true;
        }

        public void LoadLocalTree(Boolean refresh = false)
        {
            if (m_Loaded)
            {
                return;
            }
        }

        private void OnRefreshFolderTree(object sender, RoutedEventArgs e)
        {
            LoadFolderTree(true);
            MFolderTree = new BindableCollection<FolderRecord>();
            MFolderTree.AddRange(gFolderTree);
        }


        /// <summary>
        /// 载入文件树,刷新也在这里
        /// </summary>
        /// <param name="refresh"></param>
        public void LoadFolderTree(Boolean refresh = false)
        {
            if (m_Loaded && !refresh)
            {
                return;
            }
            gFolderTree.Clear();
            gFolderTree = new BindableCollection<FolderRecord>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                gFolderTree.Add(new FolderRecord { Info = new DirectoryInfo(drive.RootDirectory.FullName) });
            }
            MFolderTree = gFolderTree;
        }

        /// <summary>
        /// Shows the images in one folder's top level, sorted by name. jpg, jpeg and png files load
        /// directly, svg files are rendered to 200 by 200 bitmaps, and txt files are decoded as
        /// base64 image text. The counter grows only for those extensions, so in a folder with 30
        /// png files and 5 other files the 21st png ends the loop, and 20 images are shown.
        /// </summary>
        public void PrepareFolderItemList(object t)
        {
            var node = t as FolderRecord;
            if (node is null)
            {
                return;
            }
            // Cleared before listing, so an inaccessible folder leaves the view empty rather than
            // showing the previous folder.
            MPicItems.Clear();
            try
            {
                DirectoryInfo dir = node.Info;
                var dirs = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly).OrderBy(f => f.Name).ToList();
                Clog.D("EnterList");
                int tfc = 0;
                foreach (var file in dirs)
                {
                    var ext = file.Extension.ToLowerInvariant();
                    if (new[] { ".jpg", ".jpeg", ".png" }.Contains(ext))
                    {
                        if (++tfc > 20)
                        {
                            break;
                        }

                        var picimg = BRAVATIXBitmapImage.LoadBitmapImageByPath(file.FullName);
                        var bf = new BeanFile
                        {
                            Category = dir.FullName,
                            FileId = file.FullName,
                            Name = file.Name,
                            FilePath = file.FullName,
                            PicImg = picimg,
                            HasPic = true
                        };

                        MPicItems.Add(bf);
                    }
                    else if (".svg".Equals(ext))
                    {
                        if (++tfc > 20)
                        {
                            break;
                        }

                        var bf = new BeanFile
                        {
                            Category = dir.FullName,
                            FileId = file.FullName,
                            Name = file.Name,
                            FilePath = file.FullName,
                            HasPic = true
                        };
                        var rslt = BRAVATIXBitmap.GetImageFromContent(BRAVATIXFile.LoadStringFromFile(file.FullName), 200f, 200f);
                        bf.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(rslt);
                        bf.ImgBkg = rslt;
                        MPicItems.Add(bf);
                    }
                    else if (".txt".Equals(ext))
                    {
                        if (++tfc > 20)
                        {
                            break;
                        }

                        var pic_str = BRAVATIXFile.LoadStringFromFile(file.FullName);
                        // A txt file that does not decode as a base64 image is skipped without a
                        // message, but it still counts toward the 20-image limit.
                        try
                        {
                            Bitmap picimg = BRAVATIXBitmap.Base64ToBitmap(pic_str);

                            var bf = new BeanFile
                            {
                                Category = dir.FullName,
                                FileId = file.FullName,
                                Name = file.Name,
                                FilePath = file.FullName,
                                HasPic = true
                            };
                            bf.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(picimg);
                            bf.ImgBkg = picimg;
                            MPicItems.Add(bf);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }

                Clog.D("LeaveList");
                // Assigning ItemsSource here as well binds the picture view directly to this
                // collection.
                VPicsControl.ItemsSource = MPicItems;
            }
            catch (UnauthorizedAccessException uae)
            {
                Clog.V(uae.Message);
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
            }

        }

        /// <summary>
        /// Runs on the UI thread with no busy flag, so a folder with large images blocks the window
        /// until listing ends.
        /// </summary>
        private void TreeFolderCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            {
                var sel = TreeFolderCategory.SelectedItem;
                if (sel != null)
                {
                    PrepareFolderItemList(sel);
                }
            }
        }

        /// <summary>
        /// Reads the clicked file's bitmap content into MSelBmpContent and closes the dialog.
        /// MIsColorBitmap is set from a fixed substring test on that content.
        /// </summary>
        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if (sender is KMItemLabel itemLabel)
            {
                var row =(BeanFile) itemLabel.DataContext;
                var mbi = BRAVATIXBitmap.LoadBitmapContentFromFile(row.FilePath, out var BmpColor);
                MSelBmpContent = mbi;
                MIsColorBitmap = MSelBmpContent.Contains("iV");
                DialogResult = true;
            }
            e.Handled = true;
        }
        /// <summary>
        /// If no file is selected, mbi is null and the dialog stays open. The bitmap out value is
        /// disposed because only the content string is used.
        /// </summary>
        private void OnOpenFile(object sender, RoutedEventArgs e)
        {
            var mbi = BRAVATIXBitmap.SelectBitmapFile(out var BmpColor);
            if (BmpColor != null) BmpColor.Dispose();
            if (mbi != null)
            {
                MSelBmpContent = mbi;
                MIsColorBitmap = MSelBmpContent.Contains("iV");
                DialogResult = true;
            }
        }

        internal Boolean IsColorBitmap()
        {
            return this.MIsColorBitmap;
        }
        /// <summary>
        /// Both URLs are built from HttpServerUrl each time they are read, so they follow the
        /// server setting in effect at request time.
        /// </summary>
        private String UrlCloudLogoListFirst
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/icon/getCategoryTreeTop";
            }
        }
        private String UrlCloudLogoListSecond
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/icon/getSonCategory";
            }
        }
    }
    /// <summary>
    /// A lazily expanded node of the folder tree: each read of SubFolders or Files queries the file
    /// system again.
    /// </summary>
    public class FolderRecord
    {
        public DirectoryInfo Info { get; set; }

        /// <summary>
        /// Directory names starting with "$" or "System Vo", and "Config.Msi", are left out.
        /// GetDirectories runs inside the try, so an access error yields an empty list. The Where
        /// and Select steps are deferred until the caller enumerates the result.
        /// </summary>
        public IEnumerable<FolderRecord> SubFolders
        {
            get
            {
                try
                {
                    return Info
                        .GetDirectories("*", SearchOption.TopDirectoryOnly)
                        .Where(di => !di.Name.StartsWith("$") && !di.Name.Equals("Config.Msi") && !di.Name.StartsWith("System Vo"))
                        .Select(di => new FolderRecord { Info = di });
                }
                catch (Exception e)
                {
                    return Array.Empty<FolderRecord>();
                }
            }
        }
 
        /// <summary>
        /// Only UnauthorizedAccessException is caught here, so other I/O errors from GetFiles reach
        /// the caller.
        /// </summary>
        public IEnumerable<FileInfo> Files
        {
            get
            {
                try
                {
                    return Info.GetFiles();
                }
                catch (UnauthorizedAccessException e)
                {
                    return Array.Empty<FileInfo>();
                }
            }
        }
    }
}
