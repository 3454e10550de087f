/*
 * A WPF dialog for managing cloud-stored icons. It loads a list of partner groups, a category tree
 * and the icons of the selected category from the HTTP server, and lets the user edit, upload and
 * score those icons. The window is its own DataContext, so the XAML binds to the M* properties,
 * which raise PropertyChanged only when their value actually changes. Loading starts from
 * OnWindowLoaded and runs LoadPartnerListFromCloud, then ShowPartnerList, then LoadCategoryTree,
 * which expands the first top node with LoadSubTree. Selecting a tree node fills m_Icons through
 * LoadIcons on a worker thread, then publishes it as MListIcon on the UI thread.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
namespace WelviVia.dialog.MngIcons {
    /// <summary>
    /// WpfMngIcons.xaml 的交互逻辑
    /// </summary>
    public partial class WpfMngIcons : Window, INotifyPropertyChanged {
        /// <summary>
        /// Backing list for the partner selector. LoadPartnerListFromCloud clears and refills the
        /// same instance rather than replacing it.
        /// </summary>
        private BindableCollection<BeanUserGroup> _listPartner = new BindableCollection<BeanUserGroup>();
        private string _curUserId;
        private string _curUserName;
        private string _curPartnerId;
        private string _curPartnerName;
        private Visibility _partnerVisibility = Visibility.Collapsed;
        private BindableCollection<BeanIconCategoryNode> _treeCategory = new BindableCollection<BeanIconCategoryNode>();
        private string _curCategoryId;
        private BeanIconCategoryNode _curCategory;
        private Visibility _nodeVisibility = Visibility.Collapsed;
        /// <summary>
        /// Stays null until the first tree selection assigns m_Icons to it through MListIcon.
        /// </summary>
        private BindableCollection<BeanIcon> _listIcon;
        private BeanIcon _curIcon;
        /// <summary>
        /// Every LoadIcons call creates a new instance of this collection. The caller reads the
        /// field afterwards, so it always holds the result of the most recent call.
        /// </summary>
        private BindableCollection<BeanIcon> m_Icons;
        /// <summary>
        /// Top-level nodes from the last LoadCategoryTree. LoadSubTree republishes this same set
        /// into MTreeCategory after attaching children, so expanded children appear under their
        /// existing root objects.
        /// </summary>
        private ObservableCollection<BeanIconCategoryNode> m_Tree;
        /// <summary>
        /// Bitmap downloaded from the icon's OssUrl in OnItemClick. It is converted into MCurImage
        /// for display.
        /// </summary>
        public System.Drawing.Bitmap MSelBmp;
        private BitmapImage _curImage;
        private bool m_Loaded = true;

        /// <summary>
        /// Setting DataContext to the window itself makes the XAML bindings resolve against the M*
        /// properties declared below. The main window becomes the owner.
        /// </summary>
        public WpfMngIcons() {
            InitializeComponent();
            DataContext = this;
            Owner = Application.Current.MainWindow;
        }
        /// <summary>
        /// Loading waits for the Loaded event so that named controls such as VListPartner already
        /// exist when ShowPartnerList selects an item.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            LoadPartnerListFromCloud();
        }

        #region [====用户频道====]
        /// <summary>
        /// Equals compares collection references here, so only assigning a different instance
        /// raises the change. Clear and Add on the existing instance rely on the
        /// BindableCollection's own notifications.
        /// </summary>
        public BindableCollection<BeanUserGroup> MListPartner {
            get { return _listPartner; }
            set {
                if (Equals(_listPartner, value)) {
                    return;
                }
                _listPartner = value;
                OnPropertyChanged(nameof(MListPartner));
            }
        }
        /// <summary>
        /// The ordinal comparison means assigning an identical string raises no PropertyChanged,
        /// and null equals null.
        /// </summary>
        public string MCurUserId {
            get { return _curUserId; }
            set {
                if (string.Equals(_curUserId, value, StringComparison.Ordinal)) {
                    return;
                }
                _curUserId = value;
                OnPropertyChanged(nameof(MCurUserId));
            }
        }
        public string MCurUserName {
            get { return _curUserName; }
            set {
                if (string.Equals(_curUserName, value, StringComparison.Ordinal)) {
                    return;
                }
                _curUserName = value;
                OnPropertyChanged(nameof(MCurUserName));
            }
        }
        public string MCurPartnerId {
            get { return _curPartnerId; }
            set {
                if (string.Equals(_curPartnerId, value, StringComparison.Ordinal)) {
                    return;
                }
                _curPartnerId = value;
                OnPropertyChanged(nameof(MCurPartnerId));
            }
        }
        public string MCurPartnerName {
            get { return _curPartnerName; }
            set {
                if (string.Equals(_curPartnerName, value, StringComparison.Ordinal)) {
                    return;
                }
                _curPartnerName = value;
                OnPropertyChanged(nameof(MCurPartnerName));
            }
        }
        public Visibility MPartnerVisibility {
            get { return _partnerVisibility; }
            set {
                if (_partnerVisibility == value) {
                    return;
                }
                _partnerVisibility = value;
                OnPropertyChanged(nameof(MPartnerVisibility));
            }
        }
        /// <summary>
        /// Rebuilds the partner list in place. A fixed first entry is always added, plus a second
        /// fixed entry when no user is logged in. Otherwise one entry is added per element of the
        /// server's "data" array. If the network is down, or the response or its array is null, the
        /// method returns early and skips selection and the tree reload. Any other exception while
        /// parsing is swallowed, and selection plus tree loading still follow.
        /// </summary>
        private void LoadPartnerListFromCloud() {
            MListPartner.Clear();
            // Added before any network check, so the list never ends up empty after this call,
            // even when offline.
            MListPartner.Add(new BeanUserGroup { gid = "全局", gname = "所有友商" });
            if (!BRAVATIXNetUtils.IsNetConnected(out var _)) {
                return;
            }
            if (!BRAVATIXApplication.GetInstance().IsLogin()) {
                MListPartner.Add(new BeanUserGroup { gid = "默认", gname = "默认友商" });
            }
            else {
                // Authenticated GET, because this branch only runs for a logged-in user.
                var url = BRAVATIXConfig.HttpServerUrl + "/user/grouplistbyuser";
                var args = new BRAVATIXHttpArgs();
                var json = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                if (json == null) {
                    return;
                }
                try {
                    var array = json.GetArray("data");
                    if (array == null) {
                        return;
                    }
                    for (var i = 0; i < array.Length(); i++) {
                        // Each element has its own try, so a JSONException in one record is logged
                        // and skipped while the remaining records are still added.
                        try {
                            var _Jo = new Cjson(array.GetJSONObject(i));
                            var userPartner = new BeanUserGroup {
                                gid = _Jo.GetStr("groupid"),
                                gname = _Jo.GetStr("groupname"),
                                gowner = _Jo.GetStr("groupowner"),
                                Status = _Jo.GetInt("status"),
                            };
                            MListPartner.Add(userPartner);
                        }
                        catch (JSONException e) {
                            Clog.E(e, "获取用户群组");
                        }
                    }
                }
                catch (Exception) { }
            }
            // Reached after a successful load, after the not-logged-in branch, and after a
            // swallowed parse exception, but not after the early returns above.
            ShowPartnerList();
            LoadCategoryTree(refresh: false);
        }
        /// <summary>
        /// Keeps the previously chosen partner when its gid is still in the list, otherwise falls
        /// back to the first entry. On the first call MCurPartnerId is null, no gid matches, and
        /// the first entry is selected.
        /// </summary>
        void ShowPartnerList() {
            BeanUserGroup firstItem = null;
            foreach (var item in MListPartner) {
                if (firstItem == null) {
                    firstItem = item;
                }
                if (item.gid.Equals(MCurPartnerId)) {
                    VListPartner.SelectedItem = item;
                    MCurPartnerId = item.gid;
                    MCurPartnerName = item.gname;
                    return;
                }
            }
            if (firstItem != null) {
                VListPartner.SelectedItem = firstItem;
                MCurPartnerId = firstItem.gid;
                MCurPartnerName = firstItem.gname;
            }
        }
        /// <summary>
        /// Handles a user change of the partner selection. The new gid is written to the IMJini
        /// store only when it differs from the current one, and the category tree is reloaded every
        /// time.
        /// </summary>
        public void OnChangePartner(object sender, RoutedEventArgs e) {
            if (VListPartner.SelectedItem == null) {
                return;
            }
            var ug = (BeanUserGroup)VListPartner.SelectedItem;
            if (!ug.gid.Equals(MCurPartnerId)) {
                // Commit persists the value, so the choice is kept under the LOGOMNG/PARTERID key.
                IMJini.GetInstance().PutString("LOGOMNG", "PARTERID", ug.gid).Commit();
            }
            MCurPartnerId = ug.gid;
            MCurPartnerName = ug.gname;
            LoadCategoryTree(refresh: false);
        }
        private void OnPartnerAdd(object sender, RoutedEventArgs e) {


        }
        private void OnPartnerSave(object sender, RoutedEventArgs e) {


        }
        private void OnPartnerRemove(object sender, RoutedEventArgs e) {


        }
        private void OnPartnerOnOff(object sender, RoutedEventArgs e) {


        }
        private void OnPartnerRefresh(object sender, RoutedEventArgs e) {


        }
        /// <summary>
        /// Repeats the full startup sequence: partner list, selection and category tree.
        /// </summary>
        private void OnPartnerList(object sender, RoutedEventArgs e) {
            LoadPartnerListFromCloud();
        }
        private void OnHidePartner(object sender, RoutedEventArgs e) {
            MPartnerVisibility = Visibility.Collapsed;
        }
        #endregion

        #region [====树处理====]
        public BindableCollection<BeanIconCategoryNode> MTreeCategory {
            get { return _treeCategory; }
            set {
                if (Equals(_treeCategory, value)) {
                    return;
                }
                _treeCategory = value;
                OnPropertyChanged(nameof(MTreeCategory));
            }
        }
        //正在操作的对应的数据库ID值
        public string MCurCategoryID {
            get { return _curCategoryId; }
            set {
                if (string.Equals(_curCategoryId, value, StringComparison.Ordinal)) {
                    return;
                }
                _curCategoryId = value;
                OnPropertyChanged(nameof(MCurCategoryID));
            }
        }
        //当前结点
        public BeanIconCategoryNode MCurCategory {
            get { return _curCategory; }
            set {
                if (Equals(_curCategory, value)) {
                    return;
                }
                _curCategory = value;
                OnPropertyChanged(nameof(MCurCategory));
            }
        }
        public Visibility MNodeVisibility {
            get { return _nodeVisibility; }
            set {
                if (_nodeVisibility == value) {
                    return;
                }
                _nodeVisibility = value;
                OnPropertyChanged(nameof(MNodeVisibility));
            }
        }
        /// <summary>
        /// Reloads the roots, then points the tree's ItemsSource directly at MTreeCategory again.
        /// </summary>
        private void OnTreeRefresh(object sender, RoutedEventArgs e) {
            LoadCategoryTree(refresh: false);
            VTreeCategory.ItemsSource = MTreeCategory;
        }
        /// <summary>
        /// Asks the server to rebuild its icon data and only checks the response with ChkJson. The
        /// local tree is not reloaded here.
        /// </summary>
        private void OnCloudRefresh(object sender, RoutedEventArgs e) {
            var url = BRAVATIXConfig.HttpServerUrl + "/iconmng/refresh";
            var args = new BRAVATIXHttpArgs();
            var rsp = HttpSyncUtils.RequestByGet(url, args, out var eff);
            HttpSyncUtils.ChkJson(rsp, eff);
        }
        /// <summary>
        /// Reloads only the selected node's own data, through the node's LoadFromCloud.
        /// </summary>
        private void OnNodeRefresh(object sender, RoutedEventArgs e) {
            if (MCurCategory == null) {
                BRAVATIXToast.Show("未选择当前结点");
                return;
            }
            MCurCategory.LoadFromCloud();
        }
        private void OnNodeSave(object sender, RoutedEventArgs e) {
            if (MCurCategory == null) {
                BRAVATIXToast.Show("未选择当前结点");
                return;
            }
            MCurCategory.SaveUpdate();
        }
        /// <summary>
        /// Creates a child of the selected node with a freshly generated digit ID. It is added to
        /// Children only when SaveNew reports success, so the tree shows only nodes the server
        /// accepted.
        /// </summary>
        private void OnNodeAddSon(object sender, RoutedEventArgs e) {
            if (MCurCategory == null) {
                BRAVATIXToast.Show("未选择当前结点");
                return;
            }
            var nv = new BeanIconCategoryNode {
                ParentID = MCurCategory.CategoryID,
                ParentNode = MCurCategory,
                CategoryID = BRAVATIXString.GenDigitID(),
                Name = "新增结点",
                Description = "Desp",
            };
            if (nv.SaveNew()) {
                MCurCategory.Children.Add(nv);
            }
        }
        /// <summary>
        /// The sibling copies the selected node's ParentID and ParentNode. Top-level nodes have no
        /// ParentNode, so their siblings go into the root collection instead.
        /// </summary>
        private void OnNodeAddBrother(object sender, RoutedEventArgs e) {
            if (MCurCategory == null) {
                BRAVATIXToast.Show("未选择当前结点");
                return;
            }
            var nv = new BeanIconCategoryNode {
                ParentID = MCurCategory.ParentID,
                ParentNode = MCurCategory.ParentNode,
                CategoryID = BRAVATIXString.GenDigitID(),
                Name = "新增兄弟结点",
                Description = "Desp",
            };
            if (nv.SaveNew()) {
                if (nv.ParentNode != null) nv.ParentNode.Children.Add(nv);
                else MTreeCategory.Add(nv);
            }
        }
        private void OnHideCategory(object sender, RoutedEventArgs e) {
            MNodeVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Creates a root-level node with an empty ParentID. It is added to the tree only when no
        /// category is selected, whatever SaveNew returns.
        /// </summary>
        private void AddNode() {
            var btc = new BeanIconCategoryNode {
                ParentID = "",
                CategoryID = BRAVATIXString.GenDigitID(),
                Name = "AAAA",
                Description = "Desp",
            };
            btc.SaveNew();
            if (MCurCategory == null) {
                MTreeCategory.Add(btc);
            }
        }
        private void OnNodeRemove(object sender, RoutedEventArgs e) {

        }
        private void OnNodeMovePrevious(object sender, RoutedEventArgs e) {

        }
        private void OnNodeUpgrade(object sender, RoutedEventArgs e) {

        }
        private void OnNodeDownload(object sender, RoutedEventArgs e) {

        }
        private void OnNodeMoveTo(object sender, RoutedEventArgs e) {

        }
        #endregion
        #region [====编辑===]
        /// <summary>
        /// Both editor actions delegate to the selected category node itself.
        /// </summary>
        public void OnEditorSave(object sender, RoutedEventArgs e) {
            MCurCategory.SaveUpdate();
        }
        public void OnEditorRemove(object sender, RoutedEventArgs e) {
            MCurCategory.Remove();
        }
        public void OnEditorImport(object sender, RoutedEventArgs e) {

        }
        public void OnEditorExport(object sender, RoutedEventArgs e) {

        }
        public void OnEditorRefresh(object sender, RoutedEventArgs e) {

        }
        #endregion
        #region [====列表====]
        public BindableCollection<BeanIcon> MListIcon {
            get { return _listIcon; }
            set {
                if (Equals(_listIcon, value)) {
                    return;
                }
                _listIcon = value;
                OnPropertyChanged(nameof(MListIcon));
            }
        }
        /// <summary>
        /// Setting an equal reference raises nothing; RefreshVIconInfo works around this by going
        /// through null.
        /// </summary>
        public BeanIcon MCurIcon {
            get { return _curIcon; }
            set {
                if (Equals(_curIcon, value)) {
                    return;
                }
                _curIcon = value;
                OnPropertyChanged(nameof(MCurIcon));
            }
        }
        /// <summary>
        /// Stores the chosen local file path on the current icon, then redraws the icon details and
        /// the local preview. Cancelling the picker returns null and changes nothing.
        /// </summary>
        private void OnIconSelFile(object sender, RoutedEventArgs e) {
            var srcpath = BRAVATIXBitmap.SelectBitmapFile();
            if (srcpath == null) {
                return;
            }
            MCurIcon.SrcPath = srcpath;
            RefreshVIconInfo();
        }
        /// <summary>
        /// Assigning null and then the same icon back raises PropertyChanged twice, which makes the
        /// bindings re-read every field. A direct reassignment would be ignored by the setter's
        /// Equals check. Afterwards the preview is reloaded from SrcPath and cleared when the file
        /// gives no bitmap.
        /// </summary>
        void RefreshVIconInfo() {
            var tmp = MCurIcon;
            MCurIcon = null;
            MCurIcon = tmp;
            if (MCurIcon != null) {
                BRAVATIXBitmap.LoadBitmapContentFromFile(MCurIcon.SrcPath, out var bmp);
                if (bmp != null) {
                    VImageLocal.Source = bmp.BitmapToBitmapImage();
                }
                else {
                    VImageLocal.Source = null;
                }
            }
        }
        /// <summary>
        /// Uploads the icon's local file after checking that it exists and asking for confirmation.
        /// The form carries the local path, category, icon UUID and token. A non-null result from
        /// ChkNetRespond counts as success, and the icon is then reloaded and its preview redrawn.
        /// </summary>
        private void OnIconUpldImage(object sender, RoutedEventArgs e) {
            if (!System.IO.File.Exists(MCurIcon.SrcPath)) {
                BRAVATIXToast.Show("待传Icon文件不存在");
                return;
            }
            if (!DialogAsk.Yes("你真的要上传图片吗？")) {
                return;
            }
            var bname = BRAVATIXFile.GetBaseName(MCurIcon.SrcPath);
            var args = new BRAVATIXHttpArgs();
            args.Put("srcpath", MCurIcon.SrcPath);
            args.Put("category", MCurIcon.CategoryId);
            args.Put("id", MCurIcon.UUID);
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            var url = BRAVATIXConfig.HttpServerUrl + "/iconmng/iconUpld";
            if (Cjson.ChkNetRespond(HttpSyncUtils.HttpUploadOneFile(url, MCurIcon.SrcPath, bname, args)) != null) {
                MCurIcon.Reload();
                BRAVATIXToast.Show("上传成功");
                RefreshVIconInfo();
                return;
            }
            BRAVATIXToast.Show("上传失败");
        }
        /// <summary>
        /// Reloads the icon, then clears and resets VIconInfo's DataContext so that its bindings
        /// re-evaluate against the updated object.
        /// </summary>
        private void OnIconRefresh(object sender, RoutedEventArgs e) {
            MCurIcon.Reload();
            VIconInfo.DataContext = null;
            VIconInfo.DataContext = MCurIcon;
        }
        /// <summary>
        /// OnIconOn and OnIconOff pass 1 and 0 to the icon's SetOnOff.
        /// </summary>
        private void OnIconOn(object sender, RoutedEventArgs e) {
            MCurIcon.SetOnOff(1);
        }
        private void OnIconOff(object sender, RoutedEventArgs e) {
            MCurIcon.SetOnOff(0);
        }
        private void OnIconSave(object sender, RoutedEventArgs e) {
            MCurIcon.SaveToCloud();
        }
        private void OnIconClrScore(object sender, RoutedEventArgs e) {
            MCurIcon.ClearScore();
        }
        private void OnIconAddScore(object sender, RoutedEventArgs e) {
            MCurIcon.AddScore();
        }
        /// <summary>
        /// Creates an icon in the selected category and selects it. With 3 icons already listed,
        /// the new one is added at index 3, which equals Count - 1 after the Add.
        /// </summary>
        private void OnIconAdd(object sender, RoutedEventArgs e) {
            if (MCurCategory == null) {
                BRAVATIXToast.Show("未选择当前结点");
                return;
            }
            var ic = BeanIcon.NewIcon(MCurCategory.CategoryID);
            if (ic != null) {
                MListIcon.Add(ic);
                VListIcon.SelectedIndex = MListIcon.Count - 1;
            }
        }
        private void OnIconRemove(object sender, RoutedEventArgs e) {

        }
        /// <summary>
        /// Toggles the partner panel between Visible and Collapsed. OnHidePartner only collapses
        /// it.
        /// </summary>
        private void OnZoneVisible(object sender, RoutedEventArgs e) {
            MPartnerVisibility = MPartnerVisibility == Visibility.Visible
                ? Visibility.Collapsed : Visibility.Visible;
        }
        private void OnCategoryVisible(object sender, RoutedEventArgs e) {
            MNodeVisibility = MNodeVisibility == Visibility.Visible
                ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Publishes the selected node at once, then loads its children and icons on the thread
        /// pool because the HTTP calls are synchronous. The new icon collection is assigned back on
        /// the UI thread through Dispatcher.Invoke, and the first icon is selected when the list is
        /// not empty. Selections that are not BeanIconCategoryNode are ignored.
        /// </summary>
        private async void TreeCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            var newValue = VTreeCategory.SelectedItem;
            if (!(newValue is BeanIconCategoryNode btc)) {
                return;
            }
            MCurCategory = btc;
            MCurCategoryID = btc.CategoryID;
            VGridNode.DataContext = MCurCategory;
            await Task.Run(() => {
                if (newValue != null) {
                    PrepareIconList(newValue);
                    Dispatcher.Invoke(() => {
                        // Reads the field that the last LoadIcons call filled. LoadIcons creates
                        // it before sending its request, so a null response still leaves an empty
                        // collection here rather than the previous category's icons.
                        MListIcon = m_Icons;
                        if (m_Icons.Count > 0) {
                            VListIcon.SelectedIndex = 0;
                        }
                    });
                }
            });
            e.Handled = true;
        }

        /// <summary>
        /// Fetches a node's children only on its first visit, which IsLoaded tracks, then loads its
        /// icons. LoadSubTree also calls LoadIcons, so on a first visit m_Icons ends up holding the
        /// result of the call on the last line here.
        /// </summary>
        public void PrepareIconList(object newValue) {
            var btc = newValue as BeanIconCategoryNode;
            if (btc == null) {
                return;
            }
            if (!btc.IsLoaded) {
                LoadSubTree(btc);
            }
            LoadIcons(btc.CategoryID, "");
        }

        private void OnRefreshTree(object sender, RoutedEventArgs e) {
            LoadCategoryTree(refresh: true);
        }

        /// <summary>
        /// Fetches the top-level categories for the current zone into a new m_Tree, copies them
        /// into MTreeCategory, and expands the first one with LoadSubTree. When offline or when the
        /// request reports an error, a toast is shown and the existing tree is left as it was.
        /// Parse exceptions are swallowed.
        /// </summary>
        public void LoadCategoryTree(bool refresh = false) {
            if (!BRAVATIXNetUtils.IsNetConnected(out _)) {
                BRAVATIXToast.Show(LangUse.Get("T_UNABLETOACCESSCLOUD"));
                return;
            }
            // Replaced before the request, so after a failed request m_Tree is empty while
            // MTreeCategory still shows the older nodes.
            m_Tree = new ObservableCollection<BeanIconCategoryNode>();
            try {
                var url = UrlCloudIconListFirst;
                var args = new BRAVATIXHttpArgs();
                args.Put("zone", BRAVATIXConfig.GetCurZone());
                var netstr = HttpSyncUtils.RequestByGet(url, args, out var eff);
                if (eff.Error) {
                    BRAVATIXToast.Show(LangUse.Get("T_UNABLETOACCESSCLOUD"));
                    return;
                }
                var root = new JSONObject(netstr);

                var data = root.GetJSONArray("data");
                BeanIconCategoryNode initialBtc = null;
                for (int i = 0; i < data.Length(); i++) {
                    var _Jo = new Cjson(data.GetJSONObject(i));
                    var btc = new BeanIconCategoryNode {
                        CategoryID = _Jo.GetStr("id"),
                        Name = _Jo.GetStr("name"),
                        PrefixType = _Jo.GetStr("prefixType"),
                        SuffixType = _Jo.GetStr("suffixType"),
                        ParentID = _Jo.GetStr("parentId"),
                        IsLoaded = false,
                    };
                    // Only the first node in server order is expanded eagerly; the others wait for
                    // IsLoaded checks on selection.
                    if (initialBtc == null)
                        initialBtc = btc;
                    m_Tree.Add(btc);
                }
                // Clear followed by AddRange reuses the bound collection instead of replacing it,
                // so the tree's binding keeps working.
                MTreeCategory.Clear();
                MTreeCategory.AddRange(m_Tree);
                if (initialBtc != null) {
                    LoadSubTree(initialBtc);
                }
            }
            catch (Exception) { }
            m_Loaded = true;
        }

        /// <summary>
        /// Requests the children of one node and attaches them with ParentNode set, then loads that
        /// node's icons. On a request error the toast shows the error message and IsLoaded stays
        /// false, so a later selection tries again.
        /// </summary>
        private void LoadSubTree(BeanIconCategoryNode tnd) {
            var url = UrlCloudIconListSecond;
            var args = new BRAVATIXHttpArgs();
            args.Put("zone", BRAVATIXConfig.GetCurZone());
            args.Put("category", tnd.CategoryID);
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());

            var netstr = HttpSyncUtils.RequestByGet(url, args, out var eff);
            if (eff.Error) {
                BRAVATIXToast.Show(eff.Message);
                return;
            }
            var root = new JSONObject(netstr);

            var data = root.GetJSONArray("data");

            tnd.IsLoaded = true;
            // A fresh list replaces any earlier children, so reloading a node never duplicates
            // them.
            tnd.Children = new List<BeanIconCategoryNode>();
            for (int i = 0; i < data.Length(); i++) {

                var _Jo = new Cjson(data.GetJSONObject(i));
                var m_GrandSon = new BeanIconCategoryNode {
                    CategoryID = _Jo.GetStr("id"),
                    Name = _Jo.GetStr("name"),
                    PrefixType = _Jo.GetStr("prefixType"),
                    SuffixType = _Jo.GetStr("suffixType"),
                    ParentID = _Jo.GetStr("parentId"),
                    ParentNode = tnd,
                    IsLoaded = false,
                };
                tnd.Children.Add(m_GrandSon);
            }
            // The new List raises no change notifications. Clearing and re-adding the same roots
            // makes the tree view rebuild its items and show the new children. A node without
            // children skips this step.
            if (tnd.Children.Count > 0) {
                MTreeCategory.Clear();
                MTreeCategory.AddRange(m_Tree);
            }
            LoadIcons(tnd.CategoryID, "");
        }
        public BitmapImage MCurImage {
            get { return _curImage; }
            set {
                if (Equals(_curImage, value)) {
                    return;
                }
                _curImage = value;
                OnPropertyChanged(nameof(MCurImage));
            }
        }
        /// <summary>
        /// Makes the clicked icon current, downloads its image from OssUrl synchronously, and
        /// converts it into MCurImage. RefreshVIconInfo then redraws the details and the local-file
        /// preview.
        /// </summary>
        private void OnItemClick(object sender, RoutedEventArgs e) {
            var seleIndex = VListIcon.SelectedIndex;
            if (seleIndex < 0) {
                return;
            }
            MCurIcon = MListIcon[seleIndex];
            MSelBmp = BRAVATIXBitmap.LoadBmpFromUrl(MCurIcon.OssUrl);
            MCurImage = MSelBmp.BitmapToBitmapImage();
            RefreshVIconInfo();
            e.Handled = true;
        }
        /// <summary>
        /// Builds a new m_Icons and fills it from a POST to listIcon with zone, category and token,
        /// one BeanIcon per element of "data". A null response or a missing array leaves the
        /// collection empty. The result is read through m_Icons, not returned.
        /// </summary>
        public void LoadIcons(string CategoryId, string CategoryName) {
            m_Icons = new BindableCollection<BeanIcon>();

           
            var url = BRAVATIXConfig.HttpServerUrl + "/iconmng/listIcon";
            var args = new BRAVATIXHttpArgs();
            args.Put("zone", BRAVATIXConfig.GetCurZone());
            args.Put("category", CategoryId);
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());

            var rsp = HttpSyncUtils.RequestJsonByPost(url,args,false);
            if (rsp == null) {
                return;
            }
            var nary = rsp.GetArray("data");
            if (nary != null) {
                for (int i = 0; i < nary.Length(); i++) {
                    var ic = BeanIcon.FromJson((JSONObject)nary.Get(i));
                    m_Icons.Add(ic);
                }
            }
        }

        /// <summary>
        /// Endpoint for the top-level categories; the one below returns the children of a single
        /// category.
        /// </summary>
        private string UrlCloudIconListFirst {
            get { return BRAVATIXConfig.HttpServerUrl + "/icon/getCategoryTreeTop"; }
        }
        private string UrlCloudIconListSecond {
            get { return BRAVATIXConfig.HttpServerUrl + "/icon/getSonCategory"; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a call without an argument uses the calling member's name. The
        /// setters here pass nameof explicitly, which gives the same result.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The null-conditional invoke makes raising the event a no-op when nothing has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs);
        }

    }
}
