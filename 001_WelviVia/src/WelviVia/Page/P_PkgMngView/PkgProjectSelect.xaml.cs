/*
 * Runs a dialog where the user picks a partner group, browses that group's package projects
 * fetched from the HTTP server, and picks one as the saved current project. On the first Loaded
 * event it reads the user and the last saved project JSON from IMJini, restores the partner from
 * that project, then builds the partner list, which picks a partner and then loads that partner's
 * projects. Changing the partner reloads the projects, and selecting a project pushes it into the
 * PkgProjectSimple detail view. Setting a project as default loads its details and, through a
 * callback, stores its JSON and closes the dialog with DialogResult true. The partner and project
 * list requests are synchronous; only the new-project save is asynchronous.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WelviVia.db;
using WelviVia.dialog;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.Bean;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using PelriRio.Utils;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    /// Interaction logic for PkgProjectSelect.xaml
    /// </summary>
    public partial class PkgProjectSelect : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Partner groups bound to ComboPartner. LoadPartnerListFromCloud always puts the "全局"
        /// entry first. The setter compares with Equals, so assigning the same collection instance
        /// raises no notification.
        /// </summary>
        private BindableCollection<BeanUserGroup> m_listPartner = new BindableCollection<BeanUserGroup>();
        public BindableCollection<BeanUserGroup> MListPartner
        {
            get
            {
                return m_listPartner;
            }

            set
            {
                if (Equals(m_listPartner, value))
                {
                    return;
                }

                m_listPartner = value;
                OnPropertyChanged();
            }
        }
        private string m_curUserId;
        public string MCurUserId
        {
            get { return m_curUserId; }
            set
            {
                if (string.Equals(m_curUserId, value, StringComparison.Ordinal)) { return; }
                m_curUserId = value;
                OnPropertyChanged();
            }
        }
        private string m_curUserName;
        public string MCurUserName
        {
            get { return m_curUserName; }
            set
            {
                if (string.Equals(m_curUserName, value, StringComparison.Ordinal)) { return; }
                m_curUserName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as the partner of the saved project and is then overwritten by ShowPartnerList or
        /// OnChangePartner. When it holds "全局", LoadPkgPrjListFromCloud sends an empty userId.
        /// </summary>
        private string m_curPartnerID;
        public string MCurPartnerId
        {
            get { return m_curPartnerID; }
            set
            {
                if (string.Equals(m_curPartnerID, value, StringComparison.Ordinal)) { return; }
                m_curPartnerID = value;
                OnPropertyChanged();
            }
        }
        private string m_curPartnerName;

        public string MCurPartnerName
        {
            get { return m_curPartnerName; }
            set
            {
                if (string.Equals(m_curPartnerName, value, StringComparison.Ordinal)) { return; }
                m_curPartnerName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The project id passed to the constructor. It is used only to preselect the matching
        /// project after the list loads.
        /// </summary>
        private string m_curPkgId;

        public string MCurPkgID
        {
            get { return m_curPkgId; }
            set
            {
                if (string.Equals(m_curPkgId, value, StringComparison.Ordinal)) { return; }
                m_curPkgId = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set in Window_Loaded. LoadPkgPrjListFromCloud dereferences it, so no project load may
        /// run before Window_Loaded.
        /// </summary>
        private BeanUser m_userInfo;

        private BindableCollection<BeanPkgProject> m_listPkgProject = new BindableCollection<BeanPkgProject>();
        public BindableCollection<BeanPkgProject> MListPkgProject
        {
            get
            {
                return m_listPkgProject;
            }

            set
            {
                if (Equals(m_listPkgProject, value))
                {
                    return;
                }

                m_listPkgProject = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The project restored from PKG/SAVED_CURPKGINFO, or an empty bean when nothing is stored.
        /// </summary>
        BeanPkgProject m_curpkg;

        /// <summary>
        /// Keeps a repeated Loaded event from refetching the lists and resetting the user's
        /// selections.
        /// </summary>
        bool DlgLoaded = false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PkgProjectSelect(string PkgID)
        {
            InitializeComponent();
            DataContext = this;
            // Application.Current.MainWindow must already exist when this dialog is constructed.
            Owner = Application.Current.MainWindow;

            MCurPkgID = PkgID;
        }

        /// <summary>
        /// The user info is read first because the project load needs m_userInfo. The partner id is
        /// restored before the partner list is built so that ShowPartnerList can reselect that
        /// partner.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DlgLoaded)
            {
                m_userInfo = BRAVATIXApplication.GetInstance().GetUserInfo();
                MCurUserId = m_userInfo.GetUserID();
                MCurUserName =  m_userInfo.GetUserName();

                string str_curpkg = IMJini.GetInstance().GetString("PKG", "SAVED_CURPKGINFO", "");
                m_curpkg = new BeanPkgProject();
                if (!BRAVATIXString.IsNullOrEmpty(str_curpkg))
                {   
                    m_curpkg.FromJson(str_curpkg);

                    MCurPartnerId = m_curpkg.PartnerID;
                    MCurPartnerName = m_curpkg.PartnerName;
                }

                LoadPartnerListFromCloud();
                DlgLoaded = true;
            }
        }

        /// <summary>
        /// Clears the partner list and adds the "全局" entry. With no network it stops there,
        /// selecting nothing and loading no projects. When not logged in, it adds "默认" and loads
        /// projects without asking for groups. Otherwise it GETs grouplistbyuser and appends each
        /// group in "data". A null response or a missing "data" array leaves only "全局", with
        /// nothing selected.
        /// </summary>
        void LoadPartnerListFromCloud()
        {
            MListPartner.Clear();
            // 默认就是全局
            MListPartner.Add(new BeanUserGroup() { gid = "全局", gname = "所有友商" });

            string status;
            if (!BRAVATIXNetUtils.IsNetConnected(out status))
            {
                return;
            }
            if (!BRAVATIXApplication.GetInstance().IsLogin())
            {
                MListPartner.Add(new BeanUserGroup() { gid = "默认", gname = "默认友商" });
                ShowPartnerList();
                LoadPkgPrjListFromCloud();
                return;
            }
            string url = BRAVATIXConfig.HttpServerUrl + "/user/grouplistbyuser";
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            Cjson respond = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
            if (respond == null)
            {
                return;
            }

            try
            {
                JSONArray jsonData = respond.GetArray("data");
                if (jsonData == null)
                {
                    return;
                }
                // A JSONException skips only that entry. For example, three entries whose second
                // one fails give "全局" plus two groups.
                for (int i = 0; i < jsonData.Length(); i++)
                {
                    try
                    {
                        Cjson obj = new Cjson(jsonData.GetJSONObject(i));
                        BeanUserGroup group = new BeanUserGroup();
                        group.gid = obj.GetStr("groupid");
                        group.gname = obj.GetStr("groupname");
                        group.gowner = obj.GetStr("groupowner");
                        group.Status = obj.GetInt("status");
                        MListPartner.Add(group);
                    }
                    catch (JSONException e)
                    {
                        Clog.E(e, "获取用户群组", new object[0]);
                    }
                }

                ShowPartnerList();
                LoadPkgPrjListFromCloud();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the group whose gid matches MCurPartnerId, or else the first entry. For example,
        /// a saved partner "g7" missing from the list falls back to "全局". Either way, the partner
        /// id and name are updated to match the selected group.
        /// </summary>
        private void ShowPartnerList()
        {
            BeanUserGroup default_partner = null;

            foreach (var p in MListPartner)
            {
                if (default_partner == null)
                    default_partner = p;

                if (p.gid.Equals(MCurPartnerId))
                {
                    ComboPartner.SelectedItem = p;
                    MCurPartnerId = p.gid;
                    MCurPartnerName = p.gname;
                    return;
                }
            }

            if (default_partner != null)
            {
                ComboPartner.SelectedItem = default_partner;
                MCurPartnerId = default_partner.gid;
                MCurPartnerName = default_partner.gname;
            }
        }

        /// <summary>
        /// Persists the new gid under PKGMNG/PARTERID only when it differs from the current
        /// partner. It then updates the partner fields and reloads the projects for that partner.
        /// </summary>
        public void OnChangePartner(object sender, RoutedEventArgs e)
        {
            if (this.ComboPartner.SelectedItem == null)
                return;

            BeanUserGroup g = (BeanUserGroup)this.ComboPartner.SelectedItem;

            if (!g.gid.Equals(MCurPartnerId))
            {
                IMJini.GetInstance().PutString("PKGMNG", "PARTERID", g.gid).Commit();
            }

            MCurPartnerId = g.gid;
            MCurPartnerName = g.gname;

            LoadPkgPrjListFromCloud();
        }

        /// <summary>
        /// Clears the list and GETs /pkgproject/list, sending the user token as userId (blank for
        /// "全局") and the partner id. It then selects the project matching MCurPkgID, or else the
        /// first one; an empty result selects null. Only JSONException is caught, so a failure
        /// partway through leaves the list partly filled.
        /// </summary>
        void LoadPkgPrjListFromCloud()
        {
            MListPkgProject.Clear();

            string user_id = m_userInfo.GetToken();
            if ("全局".Equals(MCurPartnerId))
                user_id = "";

            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", user_id);
            args.Put("partner", MCurPartnerId);
            Cjson respond = HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgproject/list", args);
            if (respond == null)
            {
                return;
            }

            BeanPkgProject first_pkg = null;
            try
            {
                JSONArray jsonData = respond.GetArray("data");
                if (jsonData == null)
                    return;
                for (int i = 0; i < jsonData.Length(); i++)
                {
                    Cjson obj = new Cjson(jsonData.GetJSONObject(i));
                    BeanPkgProject bean = new BeanPkgProject();
                    bean.PkgID = obj.GetStr("pkgid");
                    bean.PkgName = obj.GetStr("pkgname");
                    bean.PkgType = obj.GetStr("pkgtype");
                    bean.PkgImage = obj.GetStr("pkgimg");
                    bean.PartnerID = obj.GetStr("partnerid");
                    // PartnerName comes from the currently selected partner, not from the
                    // response.
                    bean.PartnerName = MCurPartnerName;
                    bean.Mark = obj.GetStr("mark");
                    bean.CurVersion = obj.GetInt("version");
                    bean.LastVersion = obj.GetInt("lastversion");
                    MListPkgProject.Add(bean);
                    if (first_pkg == null)
                        first_pkg = bean;
                }

                Clog.V("共" + MListPkgProject.Count.ToString(), new object[0]);

                foreach (var p in MListPkgProject)
                {
                    if (p.PkgID.Equals(MCurPkgID))
                    {
                        ListPkg.SelectedItem = p;
                        return;
                    }
                }

                // For example, MCurPkgID "P2" with the loaded list [P5, P9] selects P5.
                ListPkg.SelectedItem = first_pkg;
                
            }
            catch (JSONException e)
            {
                Clog.V(e.Message, new object[0]);
            }
        }

        /// <summary>
        /// Shows the selected project in the PkgProjectSimple detail view, with bNew false.
        /// </summary>
        public void OnChangePkgSelection(object sender, RoutedEventArgs e)
        {
            if (this.ListPkg.SelectedItem == null)
                return;

            BeanPkgProject p = (BeanPkgProject)this.ListPkg.SelectedItem;
            PkgProjectSimple.SetPkg(p, false);
        }

        public void OnSetPkgAsDefault(object sender, RoutedEventArgs e)
        {
            BeanPkgProject p = (BeanPkgProject)this.ListPkg.SelectedItem;
            if (p == null)
                return;

            // The callback is set before the load starts, so it is already in place when the bean
            // invokes it. Nothing is saved until that happens.
            p.MOnFreshStatus = DoSavePkg;
            p.LoadDetailFromCloud();
        }


        /// <summary>
        /// Writes the bean's JSON to PKG/SAVED_CURPKGINFO, the key Window_Loaded reads when the
        /// dialog next opens. Setting DialogResult closes the dialog.
        /// </summary>
        void DoSavePkg(BeanPkgProject bean)
        {
            string curpkg_str = bean.ToJson();
            IMJini.GetInstance().PutString("PKG", "SAVED_CURPKGINFO", curpkg_str).Commit();

            // 当前打印项目被改变了
            DialogResult = true;
        }
        

        /// <summary>
        /// The bean, with a generated digit id and the current partner, is built before the
        /// confirmation and dropped if the user declines. It is then appended, selected by its last
        /// index, and posted to the server.
        /// </summary>
        public void OnNewPkg(object sender, RoutedEventArgs e)
        {
            BeanPkgProject p = new BeanPkgProject();
            p.PkgID = BRAVATIXString.GenDigitID("");
            p.PkgName = "新建打印项目";
            p.PartnerID = MCurPartnerId;
            p.PartnerName = MCurPartnerName;

            if (!DialogAsk.Yes("确认要新建打印项目吗?"))
                return;

            MListPkgProject.Add(p);
            this.ListPkg.SelectedIndex = MListPkgProject.Count - 1;

            SaveCurPkgInfoNew(p);
        }

        /// <summary>
        /// Posts with mode 0, sending CurVersion as lastVersion. The reply arrives in
        /// OnRespondReceivePkgNew, but the project is already in the list whatever the server
        /// answers.
        /// </summary>
        void SaveCurPkgInfoNew(BeanPkgProject pkg)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("mode", 0);
            args.Put("pid", pkg.PkgID);
            args.Put("projectName", pkg.PkgName);
            args.Put("partnerId", pkg.PartnerID);
            args.Put("lastVersion", pkg.CurVersion);
            args.Put("printers", pkg.Printers);
            args.Put("mark", pkg.Mark);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgproject/save", args, new HttpAsyncUtils.OnHighResonse(OnRespondReceivePkgNew));
        }

        /// <summary>
        /// A code of "OK" shows a toast with the returned data; any other code shows a failure
        /// toast. A JSONException shows nothing.
        /// </summary>
        private void OnRespondReceivePkgNew(Cjson json)
        {
            try
            {
                string status = json.GetStr("code");
                string data = json.GetStr("data");

                if ("OK".Equals(status))
                {
                    BRAVATIXToast.Show("新建" + data + "成功！！", 2);
                }
                else
                {
                    BRAVATIXToast.Show("保存失败 请重试！！", 2);
                }

            }
            catch (JSONException)
            {

            }
        }

        /// <summary>
        /// Asks for confirmation first, then removes the selected project from the list before
        /// calling DeletePkg. If nothing is selected, confirming does nothing.
        /// </summary>
        public void OnRemovePkg(object sender, RoutedEventArgs e)
        {
            if (!DialogAsk.Yes("确认要删除打印项目吗?"))
                return;

            BeanPkgProject pkg = this.ListPkg.SelectedItem as BeanPkgProject;
            if (pkg != null)
            {
                MListPkgProject.Remove(pkg);
                pkg.DeletePkg();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the dialog.
            DialogResult = false;
        }
    }
}
