/*
 * Drives the print-project screen: on first view load it reads the signed-in user and the saved
 * current project, fills in defaults and pushes the project into the view's six detail panels. The
 * project is persisted as JSON under the PKG/SAVED_CURPKGINFO setting, and every reload re-reads
 * that setting into the same MCurPkgProject instance. Version changes write back to the setting
 * before redrawing, and a refresh callback on the project saves it and redraws. ShowPkgInfo is the
 * single redraw path and needs SView, which is set only in OnViewLoaded.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Stylet;
using WelviVia.Model;
using WelviVia.pkg;
using PelriRio.Bean;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgMng
{
    public class PkgMngViewModel : Screen
    {
        #region 1、绑定TabControl

        private TabItemModel _TabItemModel;
        /// <summary>
        /// Tab header model for this screen; Init must run before activation, because OnActivate
        /// and OnDeactivate dereference it without a null check.
        /// </summary>
        public TabItemModel TabItemModel
        {
            get => _TabItemModel;
            set
            {
                if (Equals(_TabItemModel, value))
                    return;
                _TabItemModel = value;
                OnPropertyChanged(nameof(TabItemModel));

            }
        }

        public void Init()
        {
            TabItemModel = new TabItemModel()
            {
                Text = "快捷管理"
            };
        }

        #endregion

        private PkgMngView SView;

        private BeanUser m_userInfo;



        /// <summary>
        /// 本控件加载完毕
        /// </summary>
        private bool Loaded = false;

        protected override void OnViewLoaded()
        {
            if (!Loaded) {
                SView = base.View as PkgMngView;
                
                m_userInfo = BRAVATIXApplication.GetInstance().GetUserInfo();
                m_userInfo.IsLogin();
                ShowUserInfo();


                LoadCurrPkgInfo();

                // A project loaded without a type gets "1"; a project with a positive CurVersion
                // keeps it, while zero or negative falls back to LastVersion.
                if (MCurPkgProject.PkgType == null)
                {
                    MCurPkgProject.PkgType = "1";
                }
        
                if (MCurPkgProject.CurVersion <= 0 )
                {
                    MCurPkgProject.CurVersion = MCurPkgProject.LastVersion;
                }

                ShowPkgInfo();
                
                Loaded = true;
            }
        }

        protected override void OnActivate()
        {
            TabItemModel.IsSelect = true;
        }

        protected override void OnDeactivate()
        {
            TabItemModel.IsSelect = false;
        }

        private string _MCurPartnerId;
        /// <summary>
        /// The string properties below compare ordinally and skip equal values, so bindings are
        /// notified only on a real change.
        /// </summary>
        public string MCurPartnerId
        {
            get => _MCurPartnerId;
            set
            {
                if (string.Equals(_MCurPartnerId, value, StringComparison.Ordinal))
                    return;
                _MCurPartnerId = value;
                OnPropertyChanged(nameof(MCurPartnerId));
            }
        }

        private string _MCurPartnerName;
        public string MCurPartnerName
        {
            get => _MCurPartnerName;
            set
            {
                if (string.Equals(_MCurPartnerName, value, StringComparison.Ordinal))
                    return;
                _MCurPartnerName = value;
                OnPropertyChanged(nameof(MCurPartnerName));
            }
        }

        private string _MCurPkgID;
        public string MCurPkgID
        {
            get => _MCurPkgID;
            set
            {
                if (string.Equals(_MCurPkgID, value, StringComparison.Ordinal))
                    return;
                _MCurPkgID = value;
                OnPropertyChanged(nameof(MCurPkgID));
            }
        }

        private BeanPkgProject _MCurPkgProject;
        public BeanPkgProject MCurPkgProject
        {
            get => _MCurPkgProject;
            set
            {
                if (Equals(_MCurPkgProject, value))
                    return;
                _MCurPkgProject = value;
                OnPropertyChanged(nameof(MCurPkgProject));
            }
        }

        private string _MCurUserId;
        public string MCurUserId
        {
            get => _MCurUserId;
            set
            {
                if (string.Equals(_MCurUserId, value, StringComparison.Ordinal))
                    return;
                _MCurUserId = value;
                OnPropertyChanged(nameof(MCurUserId));
            }
        }

        private string _MCurUserName;
        public string MCurUserName
        {
            get => _MCurUserName;
            set
            {
                if (string.Equals(_MCurUserName, value, StringComparison.Ordinal))
                    return;
                _MCurUserName = value;
                OnPropertyChanged(nameof(MCurUserName));
            }
        }

        /// <summary>
        /// 加载当前工作的打印包数据-主用于Json格式数据加载
        /// </summary>
        private void LoadCurrPkgInfo()
        {
            // The existing project object is reused, so FromJson overwrites it in place and the
            // view panels keep the same reference.
            if (MCurPkgProject == null)
            {
                MCurPkgProject = new BeanPkgProject();
            }


            // Assigned rather than added, so repeated reloads leave exactly one refresh handler on
            // the project.
            MCurPkgProject.MOnFreshStatus = new BeanPkgProject.OnRefreshStatus(MyRefreshStatus);

            string mCurPkgInfoJson = IMJini.GetInstance().GetString("PKG", "SAVED_CURPKGINFO", "");
            // With no saved JSON the project and the ID and partner properties keep whatever they
            // held before.
            if (!BRAVATIXString.IsNullOrEmpty(mCurPkgInfoJson))
            {
                MCurPkgProject.FromJson(mCurPkgInfoJson);
                MCurPkgID = MCurPkgProject.PkgID;
                MCurPartnerId = MCurPkgProject.PartnerID;
                MCurPartnerName = MCurPkgProject.PartnerName;

            }

        }



        private void ShowUserInfo()
        {
            MCurUserId = m_userInfo.GetUserID();
            MCurUserName = m_userInfo.GetUserName();



            // The text boxes are set directly, in addition to the bound properties above.
            SView.tb_userId.Text = m_userInfo.GetUserID();
            SView.tb_userName.Text = m_userInfo.GetUserName();
        }

        private void ShowPkgInfo()
        {
            // Without a project ID nothing is redrawn and a toast is shown instead.
            if (MCurPkgProject == null || BRAVATIXString.IsNullOrEmpty(MCurPkgProject.PkgID))
            {
                BRAVATIXToast.Show("未选择打印项目");
                return;
            }

            if (MCurPkgProject.CurVersion < 1)
            {
                MCurPkgProject.CurVersion = MCurPkgProject.LastVersion;
            }

            //基本信息
            SView.PkgProjectSimple.SetPkg(MCurPkgProject);

            // PkgProjectSimple has already received the project at this point; only the later
            // panels see the clamp. Example: LastVersion 0 leaves CurVersion 0 for the summary
            // panel, then 1 for version, template, schema, transfer and document panels.
            if (MCurPkgProject.CurVersion <= 0)
            {
                MCurPkgProject.CurVersion = 1;
            }

            //版本信息
            SView.PkgProjectDetail.SetPkg(MCurPkgProject);

            //模板信息
            SView.PkgProjectEntities.SetPkg(MCurPkgProject);

            //模式列表
            SView.PkgProjectSchemas.SetPkg(MCurPkgProject);

            //默认装载模式
            SView.PkgProjectTrans.SetPkg(MCurPkgProject);

            //数据包文档模式
            SView.PkgProjectDocuments.SetPkg(MCurPkgProject);
        }



        public void Close(object sender, MouseButtonEventArgs e)
        {
            RequestClose();
        }


        /// <summary>
        /// 选择打印项目，选择成功后重新加载并显示当前打印项目
        /// </summary>
        public void OnMngPkgSelect(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current ID; after OK the project is re-read from the saved
            // setting rather than from the dialog, and any other result leaves the screen
            // unchanged.
            var dialog = new WelviVia.Page.P_PkgMngView.PkgProjectSelect(MCurPkgID);
            if (dialog.ShowDialog() == true)
            {
                LoadCurrPkgInfo();

                ShowPkgInfo();

            }
        }

        public void OnMngVersionSelect(object sender, RoutedEventArgs e)
        {
            // The chosen version is persisted before the redraw, so a later refresh or restart
            // reloads it instead of the previous version.
            MCurPkgProject.CurVersion = SView.PkgProjectDetail.MPkgCurVersion.Version;
            string json = MCurPkgProject.ToJson();
            IMJini.GetInstance().PutString("PKG", "SAVED_CURPKGINFO", json).Commit();

            ShowPkgInfo();
        }

        public void OnMngPkgRefresh(object sender, RoutedEventArgs e)
        {
            LoadCurrPkgInfo();

            ShowPkgInfo();
        }

        /// <summary>
        /// 打印项目结构下载成功之后，刷新界面
        /// </summary>
        /// <param name="beanPkgProject"></param>
        void MyRefreshStatus(BeanPkgProject beanPkgProject)
        {
            BRAVATIXToast.Show("打印项目已刷新");
            MCurPkgProject.SaveAsDefault();



            ShowPkgInfo();
        }




    }
}
