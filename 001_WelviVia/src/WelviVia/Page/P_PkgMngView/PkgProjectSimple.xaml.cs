/*
 * Shows one package project in a UserControl that is its own DataContext, so its XAML binds to the
 * string properties below. SetPkg copies the bean's values into those properties, turning the
 * version numbers into text. Edits change the properties, not the bean. The save button asks for
 * confirmation, then posts the property values asynchronously to /pkgproject/save and shows a
 * toast with the result.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WelviVia.dialog;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.json;
using PelriRio.Utils;
using static System.Net.Mime.MediaTypeNames;
using PelriRio.net;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    /// Interaction logic for PkgProjectSimple.xaml
    /// </summary>
    public partial class PkgProjectSimple : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The bean most recently passed to SetPkg. Edits in the view do not write back into it.
        /// </summary>
        public BeanPkgProject m_CurPkg;

        /// <summary>
        /// Sent as isNew when saving.
        /// </summary>
        bool m_bNew;

        private string m_parnterId;
        public string PartnerID
        {
            get { return m_parnterId; }
            set
            {
                if (string.Equals(m_parnterId, value, StringComparison.Ordinal)) { return; }
                m_parnterId = value;
                OnPropertyChanged();
            }
        }
        private string m_parnterName;
        public string PartnerName
        {
            get { return m_parnterName; }
            set
            {
                if (string.Equals(m_parnterName, value, StringComparison.Ordinal)) { return; }
                m_parnterName = value;
                OnPropertyChanged();
            }
        }

        private string m_pkgId;
        public string PkgID
        {
            get { return m_pkgId; }
            set
            {
                if (string.Equals(m_pkgId, value, StringComparison.Ordinal)) { return; }
                m_pkgId = value;
                OnPropertyChanged();
            }
        }
        private string m_pkgName;
        public string PkgName
        {
            get { return m_pkgName; }
            set
            {
                if (string.Equals(m_pkgName, value, StringComparison.Ordinal)) { return; }
                m_pkgName = value;
                OnPropertyChanged();
            }
        }
        private string m_pkgType;
        public string PkgType
        {
            get { return m_pkgType; }
            set
            {
                if (string.Equals(m_pkgType, value, StringComparison.Ordinal)) { return; }
                m_pkgType = value;
                OnPropertyChanged();
            }
        }
        private string m_createTime;
        public string CreateTime
        {
            get { return m_createTime; }
            set
            {
                if (string.Equals(m_createTime, value, StringComparison.Ordinal)) { return; }
                m_createTime = value;
                OnPropertyChanged();
            }
        }
        private string m_UpdateTime;
        public string UpdateTime
        {
            get { return m_UpdateTime; }
            set
            {
                if (string.Equals(m_UpdateTime, value, StringComparison.Ordinal)) { return; }
                m_UpdateTime = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Holds the version as text and is sent in that form as "version".
        /// </summary>
        private string m_CurVersion;
        public string CurVersion
        {
            get { return m_CurVersion; }
            set
            {
                if (string.Equals(m_CurVersion, value, StringComparison.Ordinal)) { return; }
                m_CurVersion = value;
                OnPropertyChanged();
            }
        }
        private string m_LastVersion;
        public string LastVersion
        {
            get { return m_LastVersion; }
            set
            {
                if (string.Equals(m_LastVersion, value, StringComparison.Ordinal)) { return; }
                m_LastVersion = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Filled from the bean's numentities.
        /// </summary>
        private string m_Summary;
        public string Summary
        {
            get { return m_Summary; }
            set
            {
                if (string.Equals(m_Summary, value, StringComparison.Ordinal)) { return; }
                m_Summary = value;
                OnPropertyChanged();
            }
        }
        private string m_Printers;
        public string Printers
        {
            get { return m_Printers; }
            set
            {
                if (string.Equals(m_Printers, value, StringComparison.Ordinal)) { return; }
                m_Printers = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Mirrors the bean's Mark and is sent as "mark".
        /// </summary>
        private string m_Description;
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (string.Equals(m_Description, value, StringComparison.Ordinal)) { return; }
                m_Description = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PkgProjectSimple()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Must run before a save, because SaveCurPkgInfo reads these properties and they stay null
        /// until then. A null pkg throws NullReferenceException. Each setter raises PropertyChanged
        /// only when its value actually changes.
        /// </summary>
        public void SetPkg(BeanPkgProject pkg, bool bNew = false)
        {
            m_bNew = bNew;
            m_CurPkg = pkg;

            PartnerID = m_CurPkg.PartnerID;
            PartnerName = m_CurPkg.PartnerName;
            PkgID = m_CurPkg.PkgID;
            PkgName = m_CurPkg.PkgName;
            PkgType = m_CurPkg.PkgType;
            CreateTime = m_CurPkg.CreateTime;
            UpdateTime = m_CurPkg.UpdateTime;
            CurVersion = m_CurPkg.CurVersion.ToString();
            LastVersion = m_CurPkg.LastVersion.ToString();
            Printers = m_CurPkg.Printers;
            Description = m_CurPkg.Mark;
            Summary = m_CurPkg.numentities;
        }

        #region 底部按钮栏目

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!DialogAsk.Yes("真的要保存打印项目信息吗"))
                return;

            SaveCurPkgInfo();
        }

        /// <summary>
        /// Sends the application token as userId, along with the isNew flag. Unlike
        /// SaveCurPkgInfoNew in PkgProjectSelect, it sends no partnerId and no mode. The result is
        /// handled later in OnRespondReceivePkgSave.
        /// </summary>
        void SaveCurPkgInfo()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pid", PkgID);
            args.Put("version", CurVersion);
            args.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            args.Put("isNew", m_bNew);
            args.Put("projectName", PkgName);
            args.Put("printers", Printers);
            args.Put("mark", Description);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgproject/save", args, new HttpAsyncUtils.OnHighResonse(OnRespondReceivePkgSave));
        }

        /// <summary>
        /// A code of "OK" shows the success toast. Any other code, or a JSONException while reading
        /// the reply, shows the failure toast.
        /// </summary>
        private void OnRespondReceivePkgSave(Cjson json)
        {
            try
            {
                string status = json.GetStr("code");

                if ("OK".Equals(status))
                {
                    BRAVATIXToast.Show("保存成功！！", 2);
                }
                else
                {
                    BRAVATIXToast.Show("保存失败 请重试！！", 2);
                }

            }
            catch (JSONException)
            {
                BRAVATIXToast.Show("保存失败 请重试！！", 2);
            }
        }

        

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
