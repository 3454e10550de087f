/*
 * Lets the user pick a label template or label file from four tabs and returns the choice through
 * public fields, so the caller reads them after the form ends. The tabs cover template images from
 * local folders, template categories and lists fetched over HTTP, the user's labels from a local
 * database merged with a server file list, and a browsable folder of .xml and .xlsd files.
 * Switching tabs dispatches on the tab caption and loads each tab lazily, guarded by flags or by
 * an empty list. Cloud requests run on worker threads and reach the controls only through Invoke.
 * The last selected tab index is saved on close and restored on the next Load.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using WelviVia.cloud;
using WelviVia.db;
using WelviVia.gl;
using WelviVia.view;
using PelriRio.Utils;
using System.IO;
using System.Windows.Forms;
using PelriRio.core;
using PelriRio.json;
using PelriRio.net;

namespace WelviVia
{
    public class FrmManageTempletes : Form
    {
        /// <summary>
        /// The level-one URL returns the category names, and the level-two URL returns each
        /// category's subcategory names. cloudModelCategories_load appends "?zone=common" to both.
        /// </summary>
        private string urlCloudTempleLevelOne = BRAVATIXConfig.HttpServerUrl + "/templete/levelOne2";
        private string urlCloudTempleLevelTwo = BRAVATIXConfig.HttpServerUrl + "/templete/levelTwo2";

        /// <summary>
        /// The list, detail and user-file URLs are rebuilt in FrmTempletes_Load with the token
        /// appended, so these initial values apply only until Load runs.
        /// </summary>
        private string urlCloudTempleList = BRAVATIXConfig.HttpServerUrl + "/templete/listOnApp2?userId=";
        private string urlCloudTempleDetail = BRAVATIXConfig.HttpServerUrl + "/templete/listOnApp?userId=";
        private string urlCloudUserFile = BRAVATIXConfig.HttpServerUrl + "/file/listnew?userId=";

        /// <summary>
        /// m_localModelLoaded is set once the local tree is built, and it is reset after a cloud
        /// template download so the local tab rebuilds on its next visit. m_cloudModelLoaded is set
        /// on the worker thread once the cloud load attempt ends.
        /// </summary>
        private bool m_localModelLoaded;
        private bool m_cloudModelLoaded;

        /// <summary>
        /// These fields are filled in Load only when a user is logged in, and otherwise stay null.
        /// Concatenating a null token into the URLs adds nothing, so those URLs then end in
        /// "userId=".
        /// </summary>
        private string m_userid;
        private string m_username;
        private string m_token;

        /// <summary>
        /// Image_Click sets this before closing the form, so it carries the chosen local template
        /// image.
        /// </summary>
        public PelriRio.core.LabelModel selectLabel;

        /// <summary>
        /// This is set from the cloud template detail dialog when that dialog returns true.
        /// </summary>
        public BeanModel beanModel;
        /// <summary>
        /// Holds the last directory listed on the local file tab. listBoxLocalDirs_Click skips
        /// re-listing when the same path is chosen again.
        /// </summary>
        private string prevpath = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl topPages;
        private System.Windows.Forms.TabPage tabPageLocalTemplate;
        private System.Windows.Forms.Button btnDel;
        private System.Windows.Forms.Button btnShare;
        private System.Windows.Forms.TabPage tabPageCloudTemplate;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelLocal;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panelCloud;
        private System.Windows.Forms.TabPage tabPageLocalFile;
        private System.Windows.Forms.ListBox listBoxLocalDirs;
        private System.Windows.Forms.TabPage tabPagePrivate;
        private System.Windows.Forms.ListBox listBoxMyCategory;
        private System.Windows.Forms.Panel panelMyFiles;
        private System.Windows.Forms.Panel panelLocalFiles;
        private System.Windows.Forms.TreeView treeViewLocal;
        private System.Windows.Forms.TreeView treeViewCloud;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.TextBox textLocalPath;
        private System.Windows.Forms.Button btnSelLocalPath;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Button btnRebuild;
        private System.Windows.Forms.Button btnMySync;
        private System.Windows.Forms.Label labelMyNum;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Panel panel7;

        public FrmManageTempletes()
        {
            InitializeComponent();
            
        }

        private void FrmTempletes_Load(object sender, EventArgs e)
        {
            // Login decides whether the private tab exists. Removing the tab shifts the index of
            // the local file tab from 3 to 2, which matters for the saved index below.
            if (BRAVATIXApplication.GetInstance().IsLogin())
            {
                PelriRio.Bean.BeanUser user = BRAVATIXApplication.GetInstance().GetUserInfo();
                m_userid = user.GetUserID();
                m_username = user.GetUserName();
                m_token = user.GetToken();
                Text = "模板管理（" + m_username + ")";
                // InitializeComponent already adds this page at index 2, so the insert runs only
                // when the page was missing.
                if (!topPages.TabPages.Contains(tabPagePrivate))
                {
                    this.topPages.TabPages.Insert(3, tabPagePrivate);
                }
            }
            else
            {
                topPages.TabPages.Remove(tabPagePrivate);
            }
            // These URLs are built after the login branch so they pick up m_token.
            urlCloudTempleList = BRAVATIXConfig.HttpServerUrl + "/templete/listOnApp?userId=" + m_token;
            urlCloudTempleDetail = BRAVATIXConfig.HttpServerUrl + "/templete/listOnApp?userId=" + m_token;
            urlCloudUserFile = BRAVATIXConfig.HttpServerUrl + "/file/list?userId=" + m_token;
            // The saved index defaults to 2, and an index past the current tab count also falls
            // back to 2. For example, index 3 saved while logged in, then read while logged out
            // with 3 tabs, gives 3 >= 3 and so 2, which is then the local file tab.
            int cour = IMJini.GetInstance().GetInt("HISTORY", "LastModelMngPage", 2);
            if (cour >= topPages.TabPages.Count)
            {
                cour = 2;
            }
            // Setting SelectedTab to the tab that is already selected raises no
            // SelectedIndexChanged, so the handler is called directly to load that tab's content.
            if (topPages.SelectedIndex == cour)
            {
                tabTemplete_SelectedIndexChanged(topPages, EventArgs.Empty);
            }
            topPages.SelectedTab = topPages.TabPages[cour];
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void FrmManageTempletes_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The index saved here is the one Load reads back under HISTORY/LastModelMngPage.
            int cour = topPages.SelectedIndex;
            IMJini.GetInstance()
                    .PutInt("HISTORY", "LastModelMngPage", cour)
                    .Commit();
        }

        private void tabTemplete_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The switch compares tab captions, so the case strings must match the Text values set
            // in InitializeComponent.
            switch (topPages.SelectedTab.Text)
            {
                case "本机模板":
                    if (m_localModelLoaded)
                    {
                        break;
                    }
                    
                    localModelCategories_load();
                    m_localModelLoaded = true;
                    break;
                case "云端模板":
                    if (m_cloudModelLoaded)
                    {
                        break;
                    }

                    // The tree is cleared on the UI thread before the worker starts. This also
                    // removes the placeholder node added by the designer.
                    treeViewCloud.Nodes.Clear();
                    // HTTP requests run off the UI thread. cloudModelCategories_load catches its
                    // own exceptions and returns early on HTTP errors, so the flag is set whatever
                    // the outcome.
                    new System.Threading.Thread(() =>
                    {
                        cloudModelCategories_load();
                        m_cloudModelLoaded = true;
                    }).Start();
                    break;
                case "本机文件":
                    // An empty list triggers a reload. localDirs_load leaves the list empty when
                    // the directory is missing, so each visit retries.
                    if (0 == listBoxLocalDirs.Items.Count)
                    {
                        localDirs_load();
                    }
                    break;
                case "我的标签":
                    if (!m_myFileLoaded)
                    {
                        myFileCategories_load();
                    }
                    break;
                default:
                    break;
            }
        }


        //本地界面数据加载，只能顺序读取
        private void localModelCategories_load()
        {
            // Builds a "公共" root node from GetHome()+"templetes" and, when logged in, a "我的" root
            // node from private\<userid>. Each child node's Tag is a path relative to GetHome(),
            // and treeViewLocal_AfterSelect prefixes the home path to it.
            treeViewLocal.Nodes.Clear();
            panelLocal.Controls.Clear();

            string path = BRAVATIXApplication.GetInstance().GetHome() + "templetes";
            TreeNode parent = new TreeNode();//public templetes
            parent.Text = "公共";
            this.treeViewLocal.Nodes.Add(parent);
            // The folder is created first so that GetDirectories in getLocalCategoryFrom does not
            // fail on a fresh install.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            getLocalCategoryFrom(path, "templetes", parent.Nodes);

            if (BRAVATIXApplication.GetInstance().IsLogin())
            {
                string privateCategory = "private\\" + BRAVATIXApplication.GetInstance().GetUserID();
                path = BRAVATIXApplication.GetInstance().GetHome() + privateCategory;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                TreeNode parentMy = new TreeNode();//my templetes
                parentMy.Text = "我的";
                // The public root gets no Tag. Selecting it resolves to GetHome() plus an empty
                // string, which is the home folder itself.
                parentMy.Tag = privateCategory;
                this.treeViewLocal.Nodes.Add(parentMy);
                getLocalCategoryFrom(path, privateCategory, parentMy.Nodes);
            }

            // Refreshes the panel for the current selection. Right after Nodes.Clear there is
            // usually no selected node, so this returns early.
            treeViewLocal_AfterSelect(null, null);
        }

        private void getLocalCategoryFrom(string path, string parent, TreeNodeCollection Nodes)
        {
            // Walks folders depth first and gives each node a Tag equal to its parent tag plus a
            // backslash and the folder name. For example, folder A\B under "templetes" yields the
            // tags "templetes\A" and "templetes\A\B".
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            DirectoryInfo[] dirs = dirInfo.GetDirectories();//获取子文件夹目录；
            foreach (DirectoryInfo subdir in dirs)
            {
                TreeNode node = new TreeNode();
                string CategoryName = subdir.Name;
                node.Text = CategoryName;
                node.Tag = parent + "\\" + CategoryName;
                Nodes.Add(node);
                string privpath = path + "\\" + CategoryName;
                getLocalCategoryFrom(privpath, parent + "\\" + CategoryName, node.Nodes);
            }
        }

        //选择类型  展示模板
        private void treeViewLocal_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Lists only the files directly inside the selected node's folder, with no recursion.
            TreeNode selnode = this.treeViewLocal.SelectedNode;
            if (null == selnode)
            {
                return;
            }
            this.panelLocal.Controls.Clear();

            string privpath = selnode.Tag as string;
            string pathfrom = BRAVATIXApplication.GetInstance().GetHome() + privpath;
            if (!Directory.Exists(pathfrom))
            {
                return;
            }

            DirectoryInfo di = new DirectoryInfo(pathfrom);
            FileInfo[] fifs = di.GetFiles();
            // cols and rows are passed by ref so showModelForFile can place tiles in a two-column
            // grid. Each file's exception is swallowed, so an unreadable image skips only that
            // file.
            int rows = 0;
            int cols = 0;
            foreach (FileInfo fif in fifs)
            {
                try
                {
                    showModelForFile(fif, ref cols, ref rows);
                }
                catch (Exception)
                {
                }
            }
        }

        private void showModelForFile(FileInfo finfo, ref int cols, ref int rows)
        {
            string extension = finfo.Extension.ToLower();

            if (extension.Equals(".xlsd"))
            {

            }
            else if (extension.Equals(".jpg") || extension.Equals(".jpeg") || extension.Equals(".png") || extension.Equals(".gif"))
            {
                // Image.FromFile keeps the file open until it is disposed. Copying the image into
                // a new Bitmap lets the using block release the file while the tile keeps its
                // picture.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(finfo.FullName))
                {
                    string[] seg = finfo.Name.Split('@');
                    // Names without '@' are skipped, and no tile is added.
                    if (seg.Length < 2)
                    {
                        return;
                    }
                    string modelname = seg[0];
                    // Only the text before the first '.' is kept. For example, "40_30+5.png" gives
                    // "40_30+5".
                    string sizename = seg[1].Split('.')[0];

                    System.Drawing.Bitmap _map = new System.Drawing.Bitmap(img);

                    imageView iv = new imageView();
                    iv.Location = new System.Drawing.Point((iv.Width) * cols, iv.Height * rows);
                    iv.Title.Text = modelname;
                    iv.Image.Image = _map;
                    // Image_Click reads back this tag as {full path, model name, size text}.
                    iv.Image.Tag = new string[] { finfo.FullName, modelname, sizename };
                    // The tile's refresh callback rebuilds the panel for the currently selected
                    // category.
                    iv.refresh = () => {
                        this.treeViewLocal_AfterSelect(null, null);
                    };
                    iv.Image.Click += Image_Click;
                    this.panelLocal.Controls.Add(iv);
                    // After the second tile in a row, cols returns to 0 and rows advances, so
                    // every row holds two tiles.
                    if (++cols >= 2)
                    {
                        cols = 0;
                        ++rows;
                    }
                }
            }
        }

        /// <summary>
        /// Set by the label selection handlers together with typid. The caller reads the pair once
        /// the dialog ends.
        /// </summary>
        public string openpath
        {
            get; internal set;
        }
        public BeanFileType typid { get; internal set; }
        private void Image_Click(object sender, EventArgs e)
        {
            // Size text forms, traced: "40_30" gives width 40, height 30 and no tail. "40_30+5"
            // gives tail 5. "40_30_8" gives tail 8, and a third '_' part overrides a '+' value.
            string[] tag = (sender as PictureBox).Tag as string[];
            string modelname = tag[1];
            string sizename = tag[2];
            float tail_len = 0;
            if (sizename.Contains("+"))
            {
                string[] seg = sizename.Split('+');
                sizename = seg[0];
                tail_len = float.Parse(seg[1]);
            }
            string[] size = sizename.Split('_');
            if (size.Length < 2)
            {
                // With fewer than two size parts, a message is shown and the form stays open.
                System.Windows.Forms.MessageBox.Show("模板文件名格式错误！", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            float width = float.Parse(size[0]);
            float height = float.Parse(size[1]);
            this.selectLabel = new PelriRio.core.LabelModel(modelname, width, height);
            this.selectLabel.BkgPath = tag[0];
            if (size.Length >= 3)
            {
                tail_len = float.Parse(size[2]);
            }
            // A positive tail length switches the label to style 1 and sets IsOriginBMP.
            if (tail_len > 0)
            {
                this.selectLabel.TailLength = tail_len;
                this.selectLabel.Style = 1;
                this.selectLabel.IsOriginBMP = true;
            }

            // Close is called without changing DialogResult. The choice travels in selectLabel.
            this.Close();
        }


        //云端界面加载，只能顺序
        private void cloudModelCategories_load()
        {
            // Runs on a worker thread and makes two sequential GET requests. The first returns a
            // JSON array of root category names, and the second returns an object mapping each
            // root name to a JSON array of subcategory names. Each subcategory Tag is
            // "<root>_<sub>". For example, root "Food" and sub "Fruit" give "Food_Fruit", which
            // loadCloudTempletes sends as categoryName.
            try
            {
                NetEffect ef = new NetEffect();
                string urlModel = urlCloudTempleLevelOne + "?zone=common";
                string jsModel = HttpSyncUtils.RequestByGet(urlModel, System.Text.Encoding.UTF8, out ef);
                if (ef.Error)
                {
                    MessageBox.Show(ef.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Invoke runs on the UI thread and blocks this worker until it finishes, so the
                // root nodes exist before the second request's results are attached to them.
                this.Invoke(new MethodInvoker(() =>
                {                    
                    JSONArray categories = new JSONArray(jsModel);
                    for (int i = 0; i < categories.Length(); i++)
                    {
                        string category = (string)categories.Get(i);
                        TreeNode subnode = new TreeNode();
                        subnode.Text = category;
                        subnode.Name = category;
                        this.treeViewCloud.Nodes.Add(subnode);
                    }
                }));


                urlModel = urlCloudTempleLevelTwo + "?zone=common";
                jsModel = HttpSyncUtils.RequestByGet(urlModel, System.Text.Encoding.UTF8, out ef);
                if (ef.Error)
                {
                    MessageBox.Show(ef.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                JSONObject json = new JSONObject(jsModel);
                this.Invoke(new MethodInvoker(() =>
                {
                    int count = this.treeViewCloud.Nodes.Count;
                    for (int i = 0; i < count; i++)
                    {
                        System.Windows.Forms.TreeNode parent = this.treeViewCloud.Nodes[i];
                        string category = parent.Name;

                            // Subcategory lists are looked up by the root node's Name, which was
                            // set to the category text in the first pass.
                            JSONArray subcates = new JSONArray(json.GetString(category));
                            for (int j = 0; j < subcates.Length(); j++)
                            {
                                string subcate = (string)subcates.Get(j);
                                TreeNode subnode = new TreeNode();
                                subnode.Text = subcate;
                                subnode.Name = subcate;
                                subnode.Tag = parent.Text + "_" + subcate;
                                parent.Nodes.Add(subnode);
                            }
                    }
                    treeViewCloud.ExpandAll();

                    // Selecting the first subcategory raises AfterSelect, which starts loading
                    // that category's templates.
                    treeViewCloud.SelectedNode = treeViewCloud.Nodes[0].Nodes[0];
                }));
            }
            catch (Exception ex6)
            {
                // Any exception, including a JSON parse failure, ends the load at this point.
                Clog.V(ex6.Message);
            }
        }

        private void treeViewCloud_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Each selection starts its own thread. Root nodes carry no Tag, so loadCloudTempletes
            // returns for them without making a request.
            new System.Threading.Thread(() => {
                loadCloudTempletes();
            }).Start();
        }

        private void loadCloudTempletes()
        {
            // Reads the selection on the UI thread, with the captured locals carrying the values
            // out. The panel is cleared even when the result is an empty CategoryId and nothing is
            // loaded.
            string CategoryId = "";
            string CategoryName = "";
            this.Invoke(new MethodInvoker(() =>
            {
                this.panelCloud.Controls.Clear();
                TreeNode selnode = this.treeViewCloud.SelectedNode;
                if (null == selnode)
                {
                    return;
                }

                CategoryId = (string)selnode.Tag;
                CategoryName = selnode.Name;
            }));
            if (string.IsNullOrEmpty(CategoryId))
            {
                return;
            }
            
            string urlModel = BRAVATIXConfig.HttpServerUrl + "/model/listModel?categoryName=" + CategoryId + "&zone=common&userId=" + BRAVATIXApplication.GetInstance().GetUserID();
            NetEffect ef = new NetEffect();
            string jsModel = HttpSyncUtils.RequestByGet(urlModel, System.Text.Encoding.UTF8, out ef);
            if (ef.Error)
            {
                MessageBox.Show(ef.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            JSONObject json = new JSONObject(jsModel);
            // Only a response with code "OK" is used. Its data array holds objects with the fields
            // id, name, size, description, url and img.
            if (!json.GetString("code").Equals("OK"))
            {
                return;
            }
            JSONArray arr = (JSONArray)json.Get("data");
            int pos = 0;
            for (int i = 0; i < arr.Length(); i++)
            {
                JSONObject item = (JSONObject)arr.Get(i);

                BeanFile bean = new BeanFile();
                bean.TypId = BeanFileType.None;
                bean.Category = CategoryName;
                bean.FileId = (item.GetString("id"));
                bean.FilePath = (item.GetString("name"));
                bean.Spec = (item.GetString("size"));
                bean.Description = item.GetString("description");
                bean.url = item.GetString("url");
                bean.UrlPreview = item.GetString("img");

                ViewItemTemplete viewTempl = new ViewItemTemplete(this);
                viewTempl.picOpen.Visible = false;
                viewTempl.picUp.Visible = false;
                viewTempl.Title.Tag = bean;
                viewTempl.Title.Text = bean.FilePath;
                // Items stack vertically, with item i placed at i times the item height.
                viewTempl.Location = new System.Drawing.Point(0, viewTempl.Height* pos);
                // After a download, the list reloads on a new thread, and the local-tab flag is
                // cleared so downloaded templates appear there on its next visit.
                viewTempl.onItemDnlded = new ViewItemTemplete.OnTemplateCallback(() => {
                    new System.Threading.Thread(() =>
                    {
                        loadCloudTempletes();
                        m_localModelLoaded = false;
                    }).Start();
                });
                // The detail dialog must be created on the UI thread. When it returns true,
                // setting DialogResult ends this form if it is shown modally, and beanModel
                // carries the model.
                viewTempl.onItemClicked = new ViewItemTemplete.OnTemplateCallbackWithOneArg((string id)=> {
                    this.Invoke(new MethodInvoker(() => {
                        dialog.ModelMng.WpfShowModelDetail frm = new dialog.ModelMng.WpfShowModelDetail(id);
                        if (frm.ShowDialog() == true)
                        {
                            this.beanModel = frm.GetModel();
                            this.typid = BeanFileType.CLOUD_MODEL_XLSD;
                            this.DialogResult = DialogResult.OK;
                        }
                    }));
                });
                // The worker thread cannot add controls directly, so the add goes through the
                // panel's Invoke.
                this.panelCloud.Invoke(new MethodInvoker( ()=>{
                    this.panelCloud.Controls.Add(viewTempl);
                }));
                pos++;
            }
        }

        private void localDirs_load()
        {
            // The directory comes from the text box. When that is empty, it comes from the saved
            // LABELS/CURRENTDIR value, which defaults to home+"labels". The list always starts
            // with ".." and "." when the directory exists.
            listBoxLocalDirs.Items.Clear();
            panelLocalFiles.Controls.Clear();

            string localDir = textLocalPath.Text;
            if (BRAVATIXString.IsNullOrEmpty(localDir))
            {
                localDir = IMJini.GetInstance().GetString("LABELS", "CURRENTDIR", BRAVATIXApplication.GetInstance().GetHome() + "labels");
                textLocalPath.Text = localDir;
            }

            if (!Directory.Exists(localDir))
            {
                return;
            }
            DirectoryInfo dir = new DirectoryInfo(localDir);
            DirectoryInfo[] subdirs = dir.GetDirectories();

            listBoxLocalDirs.Items.Add("..");
            listBoxLocalDirs.Items.Add(".");
            foreach (DirectoryInfo subdir in subdirs)
            {
                listBoxLocalDirs.Items.Add(subdir.Name);
            }

            // After Items.Clear there is no selection, so this usually returns and the file panel
            // stays empty until the user clicks an entry.
            listBoxLocalDirs_Click(null, null);
        }

        private void listBoxLocalDirs_Click(object sender, EventArgs e)
        {
            if (null == listBoxLocalDirs.SelectedItem)
            {
                return;
            }
            // "." lists the current directory, ".." moves up one level and reloads, and any other
            // entry lists that subfolder.
            string curDir = textLocalPath.Text;
            string selDir = listBoxLocalDirs.SelectedItem.ToString();
            if ("..".Equals(selDir))
            {
                // ".." drops the last segment, so "D:\labels\a" becomes "D:\labels". A path with
                // no backslash, or with one only at position 0, stays unchanged.
                int pos = curDir.LastIndexOf("\\");
                if (pos <= 0)
                {
                    return;
                }
                curDir = curDir.Substring(0, pos);
                textLocalPath.Text = curDir;
                localDirs_load();
                return;
            }
            else if (".".Equals(selDir))
            {
            }
            else
            {
                curDir = textLocalPath.Text + @"\" + selDir;
            }
            if (!Directory.Exists(curDir))
            {
                return;
            }
            // Picking the directory that was listed last does nothing, so clicking "." twice does
            // not rescan.
            if (curDir.Equals(prevpath))
            {
                return;
            }
            prevpath = curDir;
            panelLocalFiles.Controls.Clear();
            DirectoryInfo dir = new DirectoryInfo(curDir);
            FileInfo[] fs = dir.GetFiles();
            foreach (FileInfo fileInfo in fs)
            {
                string extension = fileInfo.Extension.ToLower();
                // Only .xml and .xlsd files get an item. Each one is passed to LabelFile.CheckFile
                // with false before its bean is built.
                if (extension.EndsWith(".xml") || extension.EndsWith(".xlsd"))
                {
                    string path = fileInfo.Name;
                    string fullpath = curDir + @"\" + path;
                    LabelFile.CheckFile(fullpath, false);

                    BeanFile bean = new BeanFile();
                    bean.Category = selDir;
                    bean.FilePath = path;
                    bean.url = fullpath;
                    bean.Path = fullpath;
                    bean.TypId = BeanFileType.LOCAL_FILE;
                    addMyFileToPanel(bean);
                }
            }
        }

        private void addMyFileToPanel(BeanFile bean)
        {
            // The position comes from the current control count, so each call appends a row below
            // the existing ones.
            int pos = panelLocalFiles.Controls.Count;
            bean.shown = true;
            ViewItemLabel ctl = new ViewItemLabel(this, bean);            
            ctl.onOpenLabel = new ViewItemLabel.OnCallbackOpenLabel(onSelectLocalLabelFileToEdit);
            ctl.Location = new System.Drawing.Point(0, pos * ctl.Height);
            panelLocalFiles.Invoke(new MethodInvoker(() => { panelLocalFiles.Controls.Add(ctl); }));
        }

        private void onSelectLocalLabelFileToEdit(int type, string path)
        {
            // Opening a local file returns its full path with typid LOCAL_FILE.
            this.openpath = path;
            this.typid = BeanFileType.LOCAL_FILE;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// m_myFilecategory records the category last shown, which the sync button reuses.
        /// m_listmyFile starts as the database rows and grows with entries that exist only on the
        /// server.
        /// </summary>
        private bool m_myFileLoaded;
        private string m_myFilecategory;
        private List<BeanFile> m_listmyFile;

        private void myFileCategories_load()
        {
            // Lists "所有" first, then the database categories, with an empty category shown as
            // "ROOT". The ROOT category is displayed first.
            listBoxMyCategory.Items.Clear();
            listBoxMyCategory.Items.Add("所有");
            panelMyFiles.Controls.Clear();
            List<string> categories = KMDBMain_Model.GetLabelModelCategoryList(m_userid);
            foreach (string category in categories)
            {
                listBoxMyCategory.Items.Add(BRAVATIXString.IsNullOrEmpty(category)? "ROOT" : category);
            }

            myFiles_LoadandReshow("ROOT");
        }

        private void myFiles_LoadandReshow(string category)
        {
            // Order matters here. The cloud merge matches server entries against the list just
            // loaded from the database, so it must run after the query.
            m_myFilecategory = category;
            m_listmyFile = KMDBMain_Model.GetLabelModelByCategory(m_userid, category);
            myFileReshow(true);
            loadMyFileFromCloud(category);
        }

        private void listBoxMyCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (null == listBoxMyCategory.SelectedItem)
            {
                return;
            }
            myFiles_LoadandReshow(listBoxMyCategory.SelectedItem.ToString());
        }

        private void btnRebuild_Click(object sender, EventArgs e)
        {
            // Rebuilding clears the user's database rows, rescans the folder into the database,
            // and then reloads the category list.
            rebuildMyFiles();
            this.myFileCategories_load();
        }

        private void btnMySync_Click(object sender, EventArgs e)
        {
            try
            {
                loadMyFileFromCloud(m_myFilecategory);
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
            }
        }

        private void rebuildMyFiles()
        {
            KMDBMain_Model.ClearLabelModelsByUserId(m_userid);
            string home = BRAVATIXApplication.GetInstance().GetHome();
            // The folder scanned is home\labels\<userid>, and it is created if missing.
            string path = home + "labels" + @"\" + m_userid;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            doAddModelFile(path, "");
        }

        private void doAddModelFile(string path, string category)
        {
            // Files are added before subfolders are walked. The category grows by "." plus the
            // folder name, so with a root of "", folder A gives ".A" and A\B gives ".A.B".
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                LabelFile.AddFileToDB(m_userid, category, file.FullName, file.Name);
            }

            DirectoryInfo[] subdirs = dir.GetDirectories();
            foreach (DirectoryInfo subdir in subdirs)
            {
                string subdirpath = path + @"\" + subdir.Name;
                string subpath = category + "." + subdir.Name;
                doAddModelFile(subdirpath, subpath);
            }
        }

        private void myFileReshow(bool bRefresh = false)
        {
            if (bRefresh)
            {
                // With bRefresh true, the panel is rebuilt from the whole list. With false, only
                // beans not yet shown are added.
                panelMyFiles.Controls.Clear();
            }
            int pos = 0;
            foreach (BeanFile bean in m_listmyFile)
            {
                if (!bRefresh && bean.shown) continue;
                bean.TypId = BeanFileType.PRIVATE_LABEL;
                ViewItemLabel viewitem = new ViewItemLabel(this, bean);
                viewitem.onItemChanged = () => { };
                // A null path is ignored. Otherwise the path is returned with typid PRIVATE_LABEL.
                viewitem.onOpenLabel = new ViewItemLabel.OnCallbackOpenLabel((int typ, string p) => {
                    if (p == null)
                    {
                        return;
                    }

                        this.openpath = p;
                    this.typid = BeanFileType.PRIVATE_LABEL;
                    this.DialogResult = DialogResult.OK;
                });
                viewitem.Location = new System.Drawing.Point(0, pos * viewitem.Height);
                this.panelMyFiles.Controls.Add(viewitem);
                bean.shown = true;
                pos++;
            }
            // The count includes entries merged in from the server.
            labelMyNum.Text = "" + m_listmyFile.Count;
        }

        private void redrawMyFile(BeanFile bean)
        {
            if(bean == null) {
                return;
            }
            // A bean already on screen is found by reference among the panel items and redrawn in
            // place. An unshown bean forces a full rebuild so it gets its own row.
            if (bean.shown)
            {
                for(int i=0; i < panelMyFiles.Controls.Count; i++)
                {
                    ViewItemLabel vitem = (ViewItemLabel)panelMyFiles.Controls[i];
                    if(bean == vitem.m_bean)
                    {
                        vitem.redraw();
                        break;
                    }
                }
                return;
            }
            myFileReshow(true);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Redraws every item in the private-file panel, so the cast assumes that panel holds
            // only ViewItemLabel controls.
            for (int i = 0; i < panelMyFiles.Controls.Count; i++)
            {
                ViewItemLabel vitem = (ViewItemLabel)panelMyFiles.Controls[i];
                vitem.redraw();
            }
        }

        private void loadMyFileFromCloud(string category)
        {
            // Server entries are matched to m_listmyFile by FileId, and sync is set per case. An
            // unknown id with nonzero flag becomes a new bean with sync 32. A known id gets 68
            // when flag is 0, 17 when md5 equals locmd5, and otherwise 49 when the server time is
            // later than loctime or 19 when it is not. For example, loctime 1000 against a server
            // time of 2000 with differing md5 gives 49.
            string userid = BRAVATIXApplication.GetInstance().GetUserID();
            string token = BRAVATIXApplication.GetInstance().GetToken();
            NetEffect ef;

            // The date parameter is a constant, so every call sends the same query for the user. A
            // reply that is not valid JSON or whose status is not "1" ends the merge silently.
            string res = HttpSyncUtils.RequestByGet(urlCloudUserFile + "&date=2000-1-1 0:0:0", System.Text.Encoding.UTF8, out ef);
            JSONObject json;
            try
            {
                json = new JSONObject(res);
            }catch(Exception)
            {
                return;
            }
            if (!json.GetString("status").Equals("1"))
            {
                return;
            }
            // Paths for server-only entries are built under StartupPath\labels\<userid>, plus the
            // category unless it is empty or "ROOT", ending in <fileId>.xlsd.
            string privpath = Application.StartupPath + @"\labels" + @"\" + userid;
            if (!BRAVATIXString.IsNullOrEmpty(category) && !"ROOT".Equals(category))
            {
                privpath += @"\" + category;
            }
            JSONArray arr = json.GetJSONArray("content");
            for (int i = 0; i < arr.Length(); i++)
            {
                JSONObject item = (JSONObject)arr.Get(i);
                string fid = item.GetString("fileId");
                string fname = item.GetString("fileName");
                int flag = item.GetInt("flag");
                // updTime is converted to a millisecond timestamp string and parsed, so it can be
                // compared with loctime.
                long fupd = long.Parse(BRAVATIXTime.Timestr2TimestampMillion(item.GetString("updTime")));
                string md5 = item.GetString("md5");
                string fpath = privpath + @"\" + fid + ".xlsd";
                BeanFile fileExisted = null;
                for (int j = 0; j < m_listmyFile.Count; j++)
                {
                    if (m_listmyFile[j].FileId.Equals(fid))
                    {
                        fileExisted = m_listmyFile[j];
                        break;
                    }
                }
                if (fileExisted == null)
                {
                    if (flag != 0)
                    {
                        BeanFile newFile = new BeanFile();
                        newFile.FileId = fid;
                        newFile.FilePath = fname;
                        newFile.Path = fpath;
                        newFile.url = fpath;
                        newFile.cloudmd5 = md5;
                        newFile.cloudtime = fupd;
                        newFile.sync = 32;
                        m_listmyFile.Add(newFile);

                        redrawMyFile(newFile);
                    }
                }
                else
                {
                    if(flag == 0)
                    {
                        fileExisted.sync = 68;
                        redrawMyFile(fileExisted);
                        continue;
                    }
                    fileExisted.cloudmd5 = md5;
                    fileExisted.cloudtime = fupd;
                    if (md5.Equals(fileExisted.locmd5))
                    {
                        fileExisted.sync = 17;
                        redrawMyFile(fileExisted);
                        continue;
                    }
                    long lupd = fileExisted.loctime;
                    if (fupd > lupd)
                    {
                        fileExisted.sync = 49;
                    }
                    else
                    {
                        fileExisted.sync = 19;
                    }
                    redrawMyFile(fileExisted);
                    continue;
                }
            }
        }

        private void btnSelLocalPath_Click(object sender, EventArgs e)
        {
            this.folderBrowserDialog1.Description = "请选择保存htm文件的文件夹";
            if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // An empty selection is ignored. Otherwise the path is saved to LABELS/CURRENTDIR
                // so later loads start there.
                string str = this.folderBrowserDialog1.SelectedPath;
                if (str == "")
                {
                    return;
                }
                this.textLocalPath.Text = str;
                IMJini.GetInstance().PutString("LABELS", "CURRENTDIR", str);
                localDirs_load();
            }
        }

        private void onSelectLabel(int type, string path)
        {
            // Returns a path with typid CLOUD_MODEL_XLSD and ends the dialog by setting
            // DialogResult.
            this.openpath = path;
            this.typid = BeanFileType.CLOUD_MODEL_XLSD;
            this.DialogResult = DialogResult.OK;
        }

        private void SetTitleCenter()
        {
            // Pads the title with spaces until it is roughly centred. For example, a 400-pixel
            // form, a 100-pixel title and 5-pixel spaces give start 150, and the loop runs 29
            // times after the initial space, for 30 spaces in all.
            string title = "Winfrom Title";
            System.Drawing.Graphics g = CreateGraphics();
            //计算居中始坐标
            double start = Width / 2 - g.MeasureString(title, Font).Width / 2;
            //计算空格占用宽度
            double empWidth = g.MeasureString(" ", Font).Width;

            string temp = " ";
            for (double width = 0; width + empWidth < start; width += empWidth)
            {
                temp += " ";
            }
            this.Text = temp + title;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container along with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout adds the tabs in the order local templates, cloud templates, private
        /// labels and local files. Load and the saved tab index depend on that order, and the tab
        /// captions must match the switch in tabTemplete_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("节点0");
            this.topPages = new System.Windows.Forms.TabControl();
            this.tabPageLocalTemplate = new System.Windows.Forms.TabPage();
            this.panelLocal = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.treeViewLocal = new System.Windows.Forms.TreeView();
            this.tabPageCloudTemplate = new System.Windows.Forms.TabPage();
            this.panelCloud = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.treeViewCloud = new System.Windows.Forms.TreeView();
            this.tabPagePrivate = new System.Windows.Forms.TabPage();
            this.listBoxMyCategory = new System.Windows.Forms.ListBox();
            this.panel6 = new System.Windows.Forms.Panel();
            this.labelMyNum = new System.Windows.Forms.Label();
            this.btnMySync = new System.Windows.Forms.Button();
            this.btnRebuild = new System.Windows.Forms.Button();
            this.panelMyFiles = new System.Windows.Forms.Panel();
            this.tabPageLocalFile = new System.Windows.Forms.TabPage();
            this.panelLocalFiles = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.listBoxLocalDirs = new System.Windows.Forms.ListBox();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.panel5 = new System.Windows.Forms.Panel();
            this.textLocalPath = new System.Windows.Forms.TextBox();
            this.btnSelLocalPath = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnShare = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.topPages.SuspendLayout();
            this.tabPageLocalTemplate.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPageCloudTemplate.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabPagePrivate.SuspendLayout();
            this.panel6.SuspendLayout();
            this.tabPageLocalFile.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPages
            // 
            this.topPages.Controls.Add(this.tabPageLocalTemplate);
            this.topPages.Controls.Add(this.tabPageCloudTemplate);
            this.topPages.Controls.Add(this.tabPagePrivate);
            this.topPages.Controls.Add(this.tabPageLocalFile);
            this.topPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topPages.ItemSize = new System.Drawing.Size(120, 30);
            this.topPages.Location = new System.Drawing.Point(10, 5);
            this.topPages.Name = "topPages";
            this.topPages.SelectedIndex = 0;
            this.topPages.Size = new System.Drawing.Size(1199, 812);
            this.topPages.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.topPages.TabIndex = 2;
            this.topPages.SelectedIndexChanged += new System.EventHandler(this.tabTemplete_SelectedIndexChanged);
            // 
            // tabPageLocalTemplate
            // 
            this.tabPageLocalTemplate.AutoScroll = true;
            this.tabPageLocalTemplate.Controls.Add(this.panelLocal);
            this.tabPageLocalTemplate.Controls.Add(this.panel1);
            this.tabPageLocalTemplate.Location = new System.Drawing.Point(4, 34);
            this.tabPageLocalTemplate.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageLocalTemplate.Name = "tabPageLocalTemplate";
            this.tabPageLocalTemplate.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageLocalTemplate.Size = new System.Drawing.Size(1191, 774);
            this.tabPageLocalTemplate.TabIndex = 1;
            this.tabPageLocalTemplate.Text = "本机模板";
            this.tabPageLocalTemplate.UseVisualStyleBackColor = true;
            // 
            // panelLocal
            // 
            this.panelLocal.AutoScroll = true;
            this.panelLocal.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelLocal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelLocal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLocal.Location = new System.Drawing.Point(202, 4);
            this.panelLocal.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelLocal.Name = "panelLocal";
            this.panelLocal.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.panelLocal.Size = new System.Drawing.Size(985, 766);
            this.panelLocal.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.treeViewLocal);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(4, 4);
            this.panel1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panel1.Size = new System.Drawing.Size(198, 766);
            this.panel1.TabIndex = 0;
            // 
            // treeViewLocal
            // 
            this.treeViewLocal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewLocal.Location = new System.Drawing.Point(0, 0);
            this.treeViewLocal.Margin = new System.Windows.Forms.Padding(20);
            this.treeViewLocal.Name = "treeViewLocal";
            this.treeViewLocal.Size = new System.Drawing.Size(194, 766);
            this.treeViewLocal.TabIndex = 0;
            this.treeViewLocal.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewLocal_AfterSelect);
            // 
            // tabPageCloudTemplate
            // 
            this.tabPageCloudTemplate.Controls.Add(this.panelCloud);
            this.tabPageCloudTemplate.Controls.Add(this.panel3);
            this.tabPageCloudTemplate.Location = new System.Drawing.Point(4, 34);
            this.tabPageCloudTemplate.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageCloudTemplate.Name = "tabPageCloudTemplate";
            this.tabPageCloudTemplate.Size = new System.Drawing.Size(1191, 774);
            this.tabPageCloudTemplate.TabIndex = 2;
            this.tabPageCloudTemplate.Text = "云端模板";
            this.tabPageCloudTemplate.UseVisualStyleBackColor = true;
            // 
            // panelCloud
            // 
            this.panelCloud.AutoScroll = true;
            this.panelCloud.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelCloud.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelCloud.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCloud.Location = new System.Drawing.Point(200, 0);
            this.panelCloud.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelCloud.Name = "panelCloud";
            this.panelCloud.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.panelCloud.Size = new System.Drawing.Size(991, 774);
            this.panelCloud.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.treeViewCloud);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panel3.Size = new System.Drawing.Size(200, 774);
            this.panel3.TabIndex = 0;
            // 
            // treeViewCloud
            // 
            this.treeViewCloud.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewCloud.Location = new System.Drawing.Point(0, 0);
            this.treeViewCloud.Name = "treeViewCloud";
            treeNode1.Name = "节点0";
            treeNode1.Text = "节点0";
            this.treeViewCloud.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.treeViewCloud.Size = new System.Drawing.Size(196, 774);
            this.treeViewCloud.TabIndex = 1;
            this.treeViewCloud.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewCloud_AfterSelect);
            // 
            // tabPagePrivate
            // 
            this.tabPagePrivate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tabPagePrivate.Controls.Add(this.listBoxMyCategory);
            this.tabPagePrivate.Controls.Add(this.panel6);
            this.tabPagePrivate.Controls.Add(this.panelMyFiles);
            this.tabPagePrivate.Location = new System.Drawing.Point(4, 34);
            this.tabPagePrivate.Name = "tabPagePrivate";
            this.tabPagePrivate.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePrivate.Size = new System.Drawing.Size(1191, 774);
            this.tabPagePrivate.TabIndex = 5;
            this.tabPagePrivate.Text = "我的标签";
            this.tabPagePrivate.UseVisualStyleBackColor = true;
            // 
            // listBoxMyCategory
            // 
            this.listBoxMyCategory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxMyCategory.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.listBoxMyCategory.FormattingEnabled = true;
            this.listBoxMyCategory.ItemHeight = 21;
            this.listBoxMyCategory.Location = new System.Drawing.Point(3, 3);
            this.listBoxMyCategory.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listBoxMyCategory.Name = "listBoxMyCategory";
            this.listBoxMyCategory.Size = new System.Drawing.Size(276, 700);
            this.listBoxMyCategory.TabIndex = 2;
            this.listBoxMyCategory.Click += new System.EventHandler(this.listBoxMyCategory_SelectedIndexChanged);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.labelMyNum);
            this.panel6.Controls.Add(this.btnMySync);
            this.panel6.Controls.Add(this.btnRebuild);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel6.Location = new System.Drawing.Point(3, 703);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(276, 64);
            this.panel6.TabIndex = 0;
            // 
            // labelMyNum
            // 
            this.labelMyNum.Location = new System.Drawing.Point(104, 17);
            this.labelMyNum.Name = "labelMyNum";
            this.labelMyNum.Size = new System.Drawing.Size(75, 26);
            this.labelMyNum.TabIndex = 0;
            this.labelMyNum.Text = "label1";
            // 
            // btnMySync
            // 
            this.btnMySync.Location = new System.Drawing.Point(185, 7);
            this.btnMySync.Name = "btnMySync";
            this.btnMySync.Size = new System.Drawing.Size(85, 46);
            this.btnMySync.TabIndex = 1;
            this.btnMySync.Text = "同步";
            this.btnMySync.UseVisualStyleBackColor = true;
            this.btnMySync.Click += new System.EventHandler(this.btnMySync_Click);
            // 
            // btnRebuild
            // 
            this.btnRebuild.Location = new System.Drawing.Point(3, 7);
            this.btnRebuild.Name = "btnRebuild";
            this.btnRebuild.Size = new System.Drawing.Size(85, 46);
            this.btnRebuild.TabIndex = 0;
            this.btnRebuild.Text = "刷新";
            this.btnRebuild.UseVisualStyleBackColor = true;
            this.btnRebuild.Click += new System.EventHandler(this.btnRebuild_Click);
            // 
            // panelMyFiles
            // 
            this.panelMyFiles.AutoScroll = true;
            this.panelMyFiles.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelMyFiles.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelMyFiles.Location = new System.Drawing.Point(279, 3);
            this.panelMyFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelMyFiles.Name = "panelMyFiles";
            this.panelMyFiles.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.panelMyFiles.Size = new System.Drawing.Size(905, 764);
            this.panelMyFiles.TabIndex = 3;
            // 
            // tabPageLocalFile
            // 
            this.tabPageLocalFile.Controls.Add(this.panelLocalFiles);
            this.tabPageLocalFile.Controls.Add(this.panel4);
            this.tabPageLocalFile.Location = new System.Drawing.Point(4, 34);
            this.tabPageLocalFile.Name = "tabPageLocalFile";
            this.tabPageLocalFile.Size = new System.Drawing.Size(1191, 774);
            this.tabPageLocalFile.TabIndex = 4;
            this.tabPageLocalFile.Text = "本机文件";
            this.tabPageLocalFile.UseVisualStyleBackColor = true;
            // 
            // panelLocalFiles
            // 
            this.panelLocalFiles.AutoScroll = true;
            this.panelLocalFiles.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelLocalFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLocalFiles.Location = new System.Drawing.Point(295, 0);
            this.panelLocalFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelLocalFiles.Name = "panelLocalFiles";
            this.panelLocalFiles.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.panelLocalFiles.Size = new System.Drawing.Size(896, 774);
            this.panelLocalFiles.TabIndex = 2;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.listBoxLocalDirs);
            this.panel4.Controls.Add(this.panel7);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panel4.Size = new System.Drawing.Size(295, 774);
            this.panel4.TabIndex = 0;
            // 
            // listBoxLocalDirs
            // 
            this.listBoxLocalDirs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxLocalDirs.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.listBoxLocalDirs.FormattingEnabled = true;
            this.listBoxLocalDirs.ItemHeight = 21;
            this.listBoxLocalDirs.Location = new System.Drawing.Point(0, 30);
            this.listBoxLocalDirs.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listBoxLocalDirs.Name = "listBoxLocalDirs";
            this.listBoxLocalDirs.Size = new System.Drawing.Size(291, 685);
            this.listBoxLocalDirs.TabIndex = 1;
            this.listBoxLocalDirs.Click += new System.EventHandler(this.listBoxLocalDirs_Click);
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.btnRefresh);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel7.Location = new System.Drawing.Point(0, 715);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(291, 59);
            this.panel7.TabIndex = 4;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(187, 5);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(100, 39);
            this.btnRefresh.TabIndex = 3;
            this.btnRefresh.Text = "刷新";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.textLocalPath);
            this.panel5.Controls.Add(this.btnSelLocalPath);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panel5.Size = new System.Drawing.Size(291, 30);
            this.panel5.TabIndex = 0;
            // 
            // textLocalPath
            // 
            this.textLocalPath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textLocalPath.Location = new System.Drawing.Point(0, 0);
            this.textLocalPath.Name = "textLocalPath";
            this.textLocalPath.Size = new System.Drawing.Size(230, 28);
            this.textLocalPath.TabIndex = 0;
            // 
            // btnSelLocalPath
            // 
            this.btnSelLocalPath.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelLocalPath.Location = new System.Drawing.Point(230, 0);
            this.btnSelLocalPath.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.btnSelLocalPath.Name = "btnSelLocalPath";
            this.btnSelLocalPath.Size = new System.Drawing.Size(57, 30);
            this.btnSelLocalPath.TabIndex = 0;
            this.btnSelLocalPath.Text = "浏览";
            this.btnSelLocalPath.UseVisualStyleBackColor = true;
            this.btnSelLocalPath.Click += new System.EventHandler(this.btnSelLocalPath_Click);
            // 
            // btnDel
            // 
            this.btnDel.Location = new System.Drawing.Point(66, 868);
            this.btnDel.Margin = new System.Windows.Forms.Padding(4);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(112, 34);
            this.btnDel.TabIndex = 3;
            this.btnDel.Text = "删除";
            this.btnDel.UseVisualStyleBackColor = true;
            // 
            // btnShare
            // 
            this.btnShare.Location = new System.Drawing.Point(292, 868);
            this.btnShare.Margin = new System.Windows.Forms.Padding(4);
            this.btnShare.Name = "btnShare";
            this.btnShare.Size = new System.Drawing.Size(112, 34);
            this.btnShare.TabIndex = 4;
            this.btnShare.Text = "分享";
            this.btnShare.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnClose);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(1209, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(116, 812);
            this.panel2.TabIndex = 5;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(6, 739);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 53);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "关闭";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FrmManageTempletes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(1335, 822);
            this.Controls.Add(this.topPages);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.btnShare);
            this.Controls.Add(this.btnDel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmManageTempletes";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "模板管理";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmManageTempletes_FormClosed);
            this.Load += new System.EventHandler(this.FrmTempletes_Load);
            this.topPages.ResumeLayout(false);
            this.tabPageLocalTemplate.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabPageCloudTemplate.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.tabPagePrivate.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.tabPageLocalFile.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
