/*
 * Lets the user pick a working folder, put a pkgdb.sql setup script into it (downloaded from the
 * cloud or copied from a local package), and build pkgdb.db and pkgdb.ini from that script. On
 * load the window builds a two-level cloud tree of partner groups with projects as children, lists
 * local .sql and .mdl packages, and reads the saved folder and its ini. Picking a cloud project
 * fetches its info and versions on a worker thread and sets the displayed values back on the UI
 * thread; downloading writes the script and then builds the database at once. Every file path
 * comes from CurPkgPath, and the folder is saved under PKG/PKGDIR only when OK is pressed.
 */
using PropertyChanged;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelviVia.cwidget;
using WelviVia.dialog;
using WelviVia.Page.P_HomeView;
using WelviVia.pkg;
using WelviVia.Page.P_PkgUse;
using PelriRio.Utils;
using PelriRio.dialog;
using PelriRio.net;
using PelriRio.json;
using WelviVia.db;
using System.IO;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using Window = System.Windows.Window;
using GroupBox = System.Windows.Controls.GroupBox;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using WelviVia.gl;
using WelviVia.cloud;
using WelviVia.pkg.bean;
using static WelviVia.cloud.BeanFile;

namespace WelviVia.Page.P_PkgUse
{
    [AddINotifyPropertyChangedInterface]
    public partial class PkgChangeAndSet : Window
    {

        #region 云端服务器API

   

        /// <summary>
        /// Each endpoint property joins the configured server base with a fixed path, reading the
        /// base on every access instead of caching it.
        /// </summary>
        private string UrlPkgUseListPkg
        {
            get { return BRAVATIXConfig.HttpServerUrl + "/pkguse/pkglist"; }
        }

        private string UrlPkgUseGetPkgInfo
        {
            get { return BRAVATIXConfig.HttpServerUrl + "/pkguse/pkginfo"; }
        }



        private string UrlPkgUseGetPkgVersions
        {
            get { return BRAVATIXConfig.HttpServerUrl + "/pkgversion/list"; }
        }

        private string UrlPkgUseGetPkgConfigSql
        {
            get { return BRAVATIXConfig.HttpServerUrl + "/pkguse/pkgconfigsql"; }
        }

        #endregion

        /// <summary>
        /// With the Fody weaving, setting any of these auto-properties raises change notification,
        /// so the bound text boxes in the top group refresh.
        /// </summary>
        public string CurPkgPath { get; set; }

        public string CurPkgID { get; set; }

        public string CurPkgName { get; set; }

        public string CurPkgSqlFile { get; set; }


        /// <summary>
        /// SelPkgID and SelPkgVersion are the two values sent with the script download request.
        /// </summary>
        public string SelPkgID { get; set; }

        public string SelPkgName { get; set; }

        public int SelPkgVersion { get; set; }

        public string SelPkgDescription { get; set; }

        public BitmapImage SelPkgImage { get; set; }

        /// <summary>
        /// Replaced with a new collection on every cloud selection; the version combo picks it up
        /// through change notification.
        /// </summary>
        public BindableCollection<BeanPkgVersion> MVersionList { get; set; }

        /// <summary>
        /// Created at construction so LoadLocalProjectList can clear it on the first call.
        /// </summary>
        public BindableCollection<BeanPkgSelInfo> PkgProjectList { get; set; } = new BindableCollection<BeanPkgSelInfo>();

        /// <summary>
        /// Reused across steps: filled from cloud JSON on tree selection, then overwritten from
        /// pkgdb.sql after a build and written out as pkgdb.ini.
        /// </summary>
        private BeanPkgProjectUse SelPkgInfo = new BeanPkgProjectUse();

        /// <summary>
        /// Roots are the common node first, then partner groups; it is a plain List, so the tree
        /// shows only what it held when ItemsSource was assigned.
        /// </summary>
        protected List<ModelCategory> m_Tree = new List<ModelCategory>();
        /// <summary>
        /// Once true, LoadCloudProjectTree returns at once unless asked to refresh.
        /// </summary>
        public bool m_Loaded = false;

        public PkgChangeAndSet()
        {
            InitializeComponent();
            // The field initializer has already run, so the collection exists; it is a field,
            // which a binding cannot target, so it is assigned directly.
            ListProgress.ItemsSource = ListProgressMsg;
            // All bindings in the window resolve against this window's own properties.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree is filled before ItemsSource is assigned, because the List raises no change
            // events afterwards.
            LoadCloudProjectTree(false);
            this.TreeCategory.ItemsSource = m_Tree;
            LoadLocalProjectList();
            // Falls back to pkgdefault under the application home when nothing was saved;
            // BtnOK_Click writes the same key.
            CurPkgPath = PelriRio.Utils.IMJini.GetInstance().GetString("PKG", "PKGDIR", PelriRio.Utils.BRAVATIXApplication.GetInstance().GetHome() + "\\pkgdefault");
            BeanPkgProjectUse bean = new BeanPkgProjectUse();
            bean.ReadFromFile(CurPkgPath + "\\pkgdb.ini");
            CurPkgID = bean.PkgID;
            CurPkgName = bean.PkgName;
            string sqlFile = MkSqlFile();
            // Shows the script path only when the file already exists, otherwise an empty string.
            CurPkgSqlFile = File.Exists(sqlFile) ? sqlFile : "";
        }

        private void BtnSelPkgDir_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog browserDialog = new FolderBrowserDialog();
            browserDialog.SelectedPath = CurPkgPath;
            if (browserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { 
                return;
            }
            // Only the name is refreshed from the new folder's ini; CurPkgID and CurPkgSqlFile
            // keep their old values until a build or a cloud selection.
            CurPkgPath = browserDialog.SelectedPath;
            BeanPkgProjectUse bean = new BeanPkgProjectUse();
            bean.ReadFromFile(CurPkgPath + "\\pkgdb.ini");
            CurPkgName = bean.PkgName;
        }


        /// <summary>
        /// Guard flag so that a selection arriving while a cloud load is running returns without
        /// loading again.
        /// </summary>
        private bool inA = false;
        public async void TreeCategoryItem_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // Reads the tree's SelectedItem rather than the sender, so the value is the bound
            // ModelCategory data object.
            object b = this.TreeCategory.SelectedItem;
            ModelCategory item = b as ModelCategory;

            if (item == null)
            {
                return;
            }
            // The HTTP calls are synchronous, so they run on the thread pool to keep the window
            // responsive.
            await System.Threading.Tasks.Task.Run(() =>
            {
                if (inA) return;
                // The finally block clears the flag even if the load throws, so later selections
                // still work.
                inA = true;
                try
                {
                    // Group nodes (T_SUBTREE) fetch nothing; only project leaves load details.
                    if (item == null || item.Type != ModelCategoryType.T_CLOUDPROJECT)
                    {
                        return;
                    }
                    LoadPkgInfoFromCloud(item);
                    // Bound properties are set through Dispatcher.Invoke so the changes happen on
                    // the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        SelPkgName = item.Name;
                        // The cloud's current version is the default; choosing another entry in
                        // the combo replaces it.
                        SelPkgVersion = BRAVATIXString.Str2Int(SelPkgInfo.PkgVersion);
                        SelPkgDescription = SelPkgInfo.PkgDescription;
                        SelPkgImage = BRAVATIXBitmapImage.BitmapToBitmapImage(SelPkgInfo.PkgImage);
                        SelPkgID = item.Cid;
                        string sqlFile = MkSqlFile();
                        // Re-checks the working folder so the script label matches what is on
                        // disk.
                        CurPkgSqlFile = File.Exists(sqlFile) ? sqlFile : "";
                    });
                }
                finally
                {
                    inA = false;
                }
            });
            e.Handled = true;
        }

        private string MkSqlFile()
        {
            // Both path helpers read CurPkgPath at call time, so picking another folder redirects
            // every later read and write.
            return CurPkgPath + Path.DirectorySeparatorChar + "pkgdb.sql";
        }

        private string MkIniFile()
        {
            return CurPkgPath + Path.DirectorySeparatorChar + "pkgdb.ini";
        }

        /// <summary>
        /// 选择另外一个版序号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeVersionSelection(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when the combo is cleared, for example after MVersionList is
            // replaced.
            if (VComboBoxVersion.SelectedValue == null)
            {
                return;
            }
            // With no SelectedValuePath, SelectedValue is the BeanPkgVersion item itself, so the
            // number is parsed from its ToString text.
            SelPkgVersion = BRAVATIXString.ParseStringToInt(VComboBoxVersion.SelectedValue.ToString());
        }

        /// <summary>
        /// 从服务器下载模板信息
        /// </summary>
        /// <param name="t"></param>
        private void LoadPkgInfoFromCloud(Object t)
        {
            // The argument must be a ModelCategory or the cast throws.
            ModelCategory mp = (ModelCategory)t;
            string url = UrlPkgUseGetPkgInfo;
            BRAVATIXHttpArgs arg = new BRAVATIXHttpArgs();
            arg.Put("userId", BRAVATIXApplication.GetInstance().GetUserInfo().GetToken());
            arg.Put("pkgId", mp.Cid);
            NetEffect neted;
            string strJson = HttpSyncUtils.RequestByGet(url, arg, out neted);
            // On a network error it shows a message and returns before loading versions, so
            // MVersionList keeps the previous project's list. It runs on a worker thread, so the box
            // is shown through the window's dispatcher.
            if (neted.Error)
            {
                Dispatcher.Invoke(() => WpfMsgBox.Show(this, neted.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None));
                return;
            }
            JSONObject jsonObject = new JSONObject(strJson);
            try
            {
                JSONObject data = jsonObject.GetJSONObject("data");
                mp.Name = data.GetString("projectName");
                SelPkgInfo.FromJson(data);
            }
            catch (JSONException) { }
            BeanPkgProject pkgProject = new BeanPkgProject() { PkgID = mp.Cid };
            // Versions are looked up by package ID alone.
            MVersionList = pkgProject.LoadListVersion();
        }

        /// <summary>
        /// Null until a local entry is clicked; OnUseLocalProject checks this before copying.
        /// </summary>
        public BeanPkgSelInfo MCurPkgLocal
        {
            get; set;
        }

        public string MLocalPkgID { get; set; }
        public string MLocalPkgName { get; set; }
        public string MLocalPkgDesp { get; set; }
        public string MLocalPkgPath { get; set; }
        public BitmapImage MLocalPkgImg { get; set; }

        private void OnLocalPkgClick(object sender, RoutedEventArgs e)
        {
            // The sender must be a KMItemLabel whose DataContext is a BeanPkgSelInfo from
            // PkgProjectList.
            KMItemLabel kilb = sender as KMItemLabel;
            if (kilb == null)
            {
                return;
            }
            MCurPkgLocal = (BeanPkgSelInfo)kilb.DataContext;
            MLocalPkgID = MCurPkgLocal.PkgID;
            MLocalPkgName = MCurPkgLocal.PkgName;
            MLocalPkgPath = MCurPkgLocal.Path;
            MLocalPkgDesp = MCurPkgLocal.Description;
            MLocalPkgImg = MCurPkgLocal.PicImg;
        }



        private void OnUseLocalProject(object sender, RoutedEventArgs e)
        {
            if (MCurPkgLocal == null) 
            {
                BRAVATIXToast.Show("请先选择项目", 2);
                return;
            }

            if (BRAVATIXString.IsNullOrEmpty(CurPkgPath))
            {
                BRAVATIXToast.Show("未选定项目目录", 2);
                return;
            }

            // The old script is deleted after confirmation because File.Copy without an overwrite
            // flag throws when the target exists.
            string sqlFile = MkSqlFile();
            if (File.Exists(sqlFile))
            {
                bool bOk = DialogAsk.Yes("目录下已有项目配置包，是否覆盖");
                if (!bOk)
                {
                    return;
                }
                File.Delete(sqlFile);
            }
            // Only the script is copied; the database is built separately with the rebuild button,
            // as the toast tells the user.
            File.Copy(MLocalPkgPath, sqlFile);
            CurPkgSqlFile = sqlFile;
            BRAVATIXToast.Show("配置包已复制, 请实例化", 2);
           
        }

        /// <summary>
        /// 载入本地列表
        /// </summary>
        public void LoadLocalProjectList()
        {
            // The package folder depends on the registered partner ID.
            string PtnID = BRAVATIXApplication.GetInstance().GetRegPartnerID();
            PkgProjectList.Clear();
            DirectoryInfo root = new DirectoryInfo(BRAVATIXConfig.GetProjectModelPath(PtnID));
            foreach (FileInfo fitem in root.GetFiles())
            {
                // EndsWith is case-sensitive, so a file ending in .SQL matches neither branch and
                // is skipped.
                if (fitem.Name.EndsWith(".sql")) {
                    BeanPkgProjectUse projectUse = new BeanPkgProjectUse();
                    // Name, description and image come from inside the script file itself.
                    projectUse.ReadFromSqlFile(fitem.FullName);
                    BeanPkgSelInfo file = new BeanPkgSelInfo()
                    {
                        TypId = BeanFileType.LOCAL_PROJECT,
                        Name = projectUse.PkgName,
                        PkgID = fitem.Name,
                        PkgName = projectUse.PkgName,
                        Path = fitem.FullName,
                        Description = projectUse.PkgDescription,
                        PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(projectUse.PkgImage),
                    };
                    PkgProjectList.Add(file);
                }
                else if (fitem.Name.EndsWith(".mdl"))
                {
                    // .mdl entries carry only the file name and Path, with no description or image.
                    BeanPkgSelInfo file = new BeanPkgSelInfo()
                    {
                        TypId = BeanFileType.LOCAL_PROJECT,
                        Name = fitem.Name,
                        PkgID = fitem.Name,
                        PkgName = fitem.Name,
                        Path = fitem.FullName
                    };
                    PkgProjectList.Add(file);
                }

            }
            VListLocal.ItemsSource = PkgProjectList;
        }

        private void BtnRebuildDB_Click(object sender, RoutedEventArgs e)
        {
            DoBuildDB(true);
        }

        /// <summary>
        /// Order: close the open database, confirm and delete the old file, rebuild from the
        /// script, then read the script's metadata and write the ini.
        /// </summary>
        private void DoBuildDB(bool bRebuild = false)
        {
            AddMsg("构造数据库");
            if (!Directory.Exists(CurPkgPath))
            {
                BRAVATIXToast.Show("请选择设置数据库路径", 2);
                return;
            }
            // Closed first so the database file is not held open when it is deleted.
            YinIDDBPkg.CloseDB(CurPkgPath);
            string dbPath = CurPkgPath + "\\pkgdb.db";
            if (System.IO.File.Exists(dbPath))
            {
                // Declining keeps the existing database and stops without rebuilding.
                bool bOk = DialogAsk.Yes("快捷打印数据库已存在，是否覆盖");
                if (!bOk) { 
                    return;
                }
                try
                {
                    // Any exception while deleting aborts the build with a toast asking the user
                    // to restart.
                    AddMsg("清除本地目录");
                    System.IO.File.Delete(dbPath);
                }
                catch (Exception)
                {
                    BRAVATIXToast.Show("数据库无法更新，请退出系统再进", 2);
                    return;
                }
            }
            AddMsg("开始生成");
            YinIDDBPkg.RebuildDB(CurPkgPath);
            //数据库生成完毕，可以读取 
            SelPkgInfo.ReadFromSqlFile(MkSqlFile());
            //重新进行数据加载
            string iniFile = MkIniFile();
            // The ini is written after the build so it describes the package actually built;
            // Window_Loaded and BtnSelPkgDir_Click read it back.
            if (!SelPkgInfo.WriteToFile(iniFile))
            {
                BRAVATIXToast.Show("项目信息无法保存", 2);
                return;
            }
            SelPkgID = SelPkgInfo.PkgID;
            SelPkgName = SelPkgInfo.PkgName;
            AddMsg("生成完毕" );
            // The current-project fields now show the package just built.
            CurPkgID = SelPkgID;
            CurPkgName =SelPkgName;

        }

        private void BtnDnldAndInit_Click(object sender, RoutedEventArgs e)
        {

            // Needs both a working folder and a selected cloud project ID.
            if (BRAVATIXString.IsNullOrEmpty(CurPkgPath) || BRAVATIXString.IsNullOrEmpty(SelPkgID))
            {
                BRAVATIXToast.Show("未选定项目目录或选择项目", 2);
                return;
            }

            string sqlFile = MkSqlFile();
            if (File.Exists(sqlFile)) 
            {
                bool bOk = DialogAsk.Yes("目录下已有项目配置包，是否覆盖");
                if (!bOk) {
                    return;
                }
                File.Delete(sqlFile);
                // Cleared right after deletion so the label does not point to a missing file if
                // the download fails.
                CurPkgSqlFile = "";
            }
            this.ListProgressMsg.Clear();
            AddMsg("下载项目信息");
            string url = UrlPkgUseGetPkgConfigSql;
            BRAVATIXHttpArgs arg = new BRAVATIXHttpArgs();
            arg.Put("userId", BRAVATIXApplication.GetInstance().GetUserInfo().GetToken());
            arg.Put("pkgId", SelPkgID);
            // The version is the cloud default or whatever was last picked in the combo.
            arg.Put("version", SelPkgVersion);
            NetEffect neted;
            string strJson = HttpSyncUtils.RequestByGet(url, arg, out neted);
            if (neted.Error)
            {
                WpfMsgBox.Show(this, neted.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
                return;
            }
            JSONObject jsonObject = new JSONObject(strJson);
            JSONArray jsonArray = jsonObject.GetJSONArray("data");
            string sql = "";
            // Each array element becomes one line ending in CRLF, e.g. ["A","B"] gives
            // "A\r\nB\r\n"; an empty array writes an empty script.
            for (int i = 0; i < jsonArray.Length(); i++)
            {
                sql = sql + jsonArray.GetString(i) + "\r\n";
            }
            //保存配置文件
            BRAVATIXFile.SaveStringToFile(sqlFile, sql);
            //文件已经下载
            CurPkgSqlFile = sqlFile;

            AddMsg("脚本已下载");


            //开始构造数据库
            DoBuildDB();
        }

        private void AddMsg(string v)
        {
            // Appends to the collection shown in the progress list; it is cleared only when a
            // download starts.
            ListProgressMsg.Add(v);
        }

        #region 项目树的组织

        public ObservableCollection<String> ListProgressMsg = new ObservableCollection<string>();

        /// <summary>
        /// 载入云端项目树
        /// </summary>
        public void LoadCloudProjectTree(bool refresh = false)
        {
            // Returns early after a completed load unless refresh is true.
            if (m_Loaded && !refresh) { 
                return;
            }
            // The common node is added first and stays even when offline.
            m_Tree.Clear();
            ModelCategory common = new ModelCategory()
            {
                Cid = "common",
                Name = "公共",
                Type = ModelCategoryType.T_SUBTREE,
            };
            m_Tree.Add(common);
            // When offline only the common node is shown, and m_Loaded stays false so a later call
            // tries again.
            if (!BRAVATIXNetUtils.IsNetConnected(out string body)) {
                return;
            }
            try
            {
                string UrlPartnerList = BRAVATIXConfig.HttpServerUrl + "/user/grouplistbyuser";
                BRAVATIXHttpArgs arg = new BRAVATIXHttpArgs();
                arg.Put("userId", BRAVATIXApplication.GetInstance().GetUserInfo().GetToken());
                NetEffect neted = new NetEffect();
                string strJson = HttpSyncUtils.RequestByGet(UrlPartnerList, arg, out neted);
                if (neted.Error)
                {
                    WpfMsgBox.Show(this, neted.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
                    return;
                }
                JSONObject jsonObject = new JSONObject(strJson);
                JSONArray jsonArray = jsonObject.GetJSONArray("data");
                for (int i = 0; i < jsonArray.Length(); i++)
                {
                    try
                    {
                        // A malformed group entry is logged and skipped; the remaining groups
                        // still load.
                        Cjson cj = new Cjson(jsonArray.GetJSONObject(i));
                        ModelCategory bean1 = new ModelCategory()
                        {
                            Cid = cj.GetStr("groupid"),
                            Name = cj.GetStr("groupname"),
                            Type = ModelCategoryType.T_SUBTREE,
                            IsExpand = false

                        };

                        m_Tree.Add(bean1);
                    }
                    catch (JSONException je)
                    {
                        Clog.E(je, "下载友商列表");
                    }
                }

                //访问
                strJson = HttpSyncUtils.RequestByGet(UrlPkgUseListPkg + "?zone=common", Encoding.UTF8, out neted);
                // A failed project-list request returns before m_Loaded is set.
                if (neted.Error)
                {
                    WpfMsgBox.Show(this, neted.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
                    return;
                }
                jsonObject = new JSONObject(strJson);
                jsonArray = jsonObject.GetJSONArray("data");
                 // Captured before any projects are added, so parents are searched only among
                 // top-level nodes; a project whose partner matches no node is not shown, and
                 // partner "common" goes under the common node.
                 int endDx = m_Tree.Count;
                for (int i=0;i < jsonArray.Length(); i++)
                {
                    JSONObject jo1 = jsonArray.GetJSONObject(i);
                    ModelCategory proj = new ModelCategory()
                    {
                        Cid = jo1.GetString("pkgid"),
                        Name = jo1.GetString("pkgname"),
                        Type = ModelCategoryType.T_CLOUDPROJECT,
                    };
                    string PID = jo1.GetString("partner");
                    for (int m = 0; m < endDx; m++)
                    {
                        ModelCategory mc = m_Tree[m];
                        if (mc.Cid.Equals(PID))
                        {
                            // Children are created on first use; project leaves keep a null list.
                            if (mc.Children == null)
                            {
                                mc.Children = new List<ModelCategory>();
                            }
                            mc.Children.Add(proj);
                            break;
                        }
                    }
                }



            }
            catch (Exception ee)
            {
            }
            // Reached after success or after an exception was caught; the early returns above
            // leave it false.
            m_Loaded = true;
        }

        #endregion


        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The only place the folder is saved, under the key Window_Loaded reads.
            PelriRio.Utils.IMJini.GetInstance().PutString("PKG", "PKGDIR", CurPkgPath).Commit();
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            this.DialogResult = true;
        }
    }

    /// <summary>
    /// Local list entry: BeanFile plus the package ID and name; PkgName is what the local list
    /// template shows.
    /// </summary>
    public class BeanPkgSelInfo : BeanFile {
        public string PkgID { get; set; }

        public string PkgName { get; set; }
    }

}
