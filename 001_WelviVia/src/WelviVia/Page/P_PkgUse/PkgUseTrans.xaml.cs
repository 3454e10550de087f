/*
 * A WPF user control for editing a data transform. It lists the transform's destination fields
 * and, for the field the user picks, shows the matching transform method or creates a new one.
 * ChangeDataTrans fills the control from a local package database, or posts HTTP requests to the
 * server when no database is given. The save and refresh buttons post the stored package id and
 * version together with the current transform or method, so SetPkg should run before them. The
 * control is its own DataContext, and every property setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WelviVia.db;
using WelviVia.dialog.PkgMng;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public partial class PkgUseTrans : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Package database for local loads. When it is null, ChangeDataTrans loads the transform
        /// and its methods from the server instead.
        /// </summary>
        private YinIDDBPkg m_pkgdb;
        public bool  DataHasUpdated = false;
        private string CurPkgID;
        private int CurVersion;
        private string MtransId;

        /// <summary>
        /// 当前数据转换
        /// </summary>
        public BeanPkgDataTran MCurTrans
        {
            get => _MCurTrans;
            set
            {
                // The equality guard skips PropertyChanged when the same value is assigned again,
                // so bindings are not refreshed for no reason.
                if (Equals(_MCurTrans, value)) return;
                _MCurTrans = value;
                OnPropertyChanged();
            }
        }
        private BeanPkgDataTran _MCurTrans;
        public string MCurTransId
        {
            get => _MCurTransId;
            set
            {
                // Holds the id whose methods are currently in MListMethod. ChangeDataTrans
                // compares against it to decide whether to reload.
                if (String.Equals(_MCurTransId, value, StringComparison.Ordinal)) return;
                _MCurTransId = value;
                OnPropertyChanged();
            }
        }
        private string _MCurTransId;

        public Stylet.BindableCollection<BeanPkgTransMethod> MListMethod
        {
            get => _MListMethod;
            set
            {
                if (Equals(_MListMethod, value)) return;
                _MListMethod = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// ChangeDataTrans and the response handlers clear and refill this instance rather than
        /// assigning a new collection.
        /// </summary>
        private Stylet.BindableCollection<BeanPkgTransMethod> _MListMethod = new Stylet.BindableCollection<BeanPkgTransMethod>();
        public Stylet.BindableCollection<string> MListField
        {
            get => _MListField;
            set
            {
                if (Equals(_MListField, value)) return;
                _MListField = value;
                OnPropertyChanged();
            }
        }
        private Stylet.BindableCollection<string> _MListField = new Stylet.BindableCollection<string>();
        public string MCurField
        {
            get => _MCurField;
            set
            {
                if (String.Equals(_MCurField, value, StringComparison.Ordinal)) return;
                _MCurField = value;
                OnPropertyChanged();
            }
        }
        private string _MCurField;
        public BeanPkgTransMethod MCurMethod
        {
            get => _MCurMethod;
            set
            {
                if (Equals(_MCurMethod, value)) return;
                _MCurMethod = value;
                OnPropertyChanged();
            }
        }
        private BeanPkgTransMethod _MCurMethod;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PkgUseTrans()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Stores the package id and version that the save and refresh requests send with each
        /// post.
        /// </summary>
        public void SetPkg(YinIDDBPkg pkgdb, string pkgId, int version, string transId, string mtransId)
        {
            m_pkgdb = pkgdb;
            CurPkgID = pkgId;
            CurVersion = version;
            MtransId = transId;
        }

        /// <summary>
        /// Clears the database reference, so a later ChangeDataTrans takes the server branch.
        /// </summary>
        public void SetPkg(pkg.BeanPkgProject pkg, bool v)
        {
            m_pkgdb = null;
            CurPkgID = pkg.PkgID;
            CurVersion = pkg.CurVersion;
            MtransId = "";
        }

        //刷新转换器
        private void OnRefreshTrans(object sender, RoutedEventArgs e)
        {
            // Nothing to refresh until a transform has been loaded through ChangeDataTrans.
            if (MCurTrans == null) return;
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", MCurTrans.TransID);
            // The reply goes to OnRespondCommon.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondCommon);
        }
        //保存转换器
        private void OnSaveTrans(object sender, RoutedEventArgs e)
        {
            if (MCurTrans == null) return;
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", MCurTrans.TransID);
            args.Put("transName", MCurTrans.TransName);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/save", args, OnRespondCommon);
        }
        private void OnRespondCommon(Cjson json)
        {

        }

        /// <summary>
        /// 加载转换器信息
        /// </summary>
        /// <param name="pkgtrans"></param>
        public void ChangeDataTrans(YinIDDBPkg pkgdb, BeanPkgDataTran pkgtrans)
        {
            m_pkgdb = pkgdb;
            MCurTrans = pkgtrans;
            // Methods reload only when a different transform id arrives. Calling twice with
            // TransID "A" loads on the first call only, because MCurTransId starts as null and
            // then becomes "A". Methods added by field selection survive reselecting the same
            // transform.
            if (!MCurTrans.TransID.Equals(MCurTransId))
            {
                MCurTransId = MCurTrans.TransID;
                if (m_pkgdb != null)
                {
                    // Keeps the passed-in object when the database lookup returns null.
                    MCurTrans = BeanPkgDataTran.LoadDataTran(m_pkgdb, MCurTrans.TransID) ?? MCurTrans;
                    MListMethod.Clear();
                    MListMethod.AddRange(BeanPkgDataTran.LoadDataTranMethods(m_pkgdb, MCurTrans.TransID));
                }
                else
                {
                    // Both requests are asynchronous. MListMethod keeps its previous contents
                    // until the method list response clears and refills it.
                    LoadTransFromCloud(MCurTransId);
                    LoadCloudMethods(MCurTransId);
                }
            }
            // The info panel binds to the transform object itself, not to this control.
            this.VTransInfo.DataContext = MCurTrans;

            // The field list is rebuilt from DstFields on every call, even when the transform id
            // has not changed.
            MListField.Clear();
            MListField.AddRange(MCurTrans.DstFields);
            VListBoxField.ItemsSource = MListField;

        }
        /// <summary>
        /// 从模型服务器加载数据转换器
        /// </summary>
        /// <param name="schemaid"></param>
        private void LoadTransFromCloud(string schemaid)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("transId", schemaid);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondLoadTrans);
        }
        private void OnRespondLoadTrans(Cjson json)
        {
            try
            {
                // Reads the "data" object of the reply. A JSONException is only logged.
                json = json.GetJsonObject("data");
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }
        }
        /// <summary>
        /// 加载转换方法
        /// </summary>
        /// <param name="transID"></param>
        private void LoadCloudMethods(string transID)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("transId", transID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/methodlist", args, OnRespondTranMethods);

        }

        private void OnRespondTranMethods(Cjson cjson)
        {
            try
            {
                // The list is cleared before parsing, so an exception partway through leaves only
                // the methods parsed so far.
                MListMethod.Clear();
                JSONArray methods = cjson.GetArray("data");
                for(int i = 0; i < methods.Length(); i++)
                {
                    // Each array element is wrapped in a Cjson before being parsed into a method.
                    BeanPkgTransMethod method = BeanPkgTransMethod.FromJson(new Cjson(methods.GetJSONObject(i)));
                    MListMethod.Add(method);
                }


            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }


        }


        private void OnChangeListFieldSelection(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when nothing is selected, for example after ChangeDataTrans clears
            // MListField.
            int idx = VListBoxField.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            MCurField = MListField[idx];

            // Matches methods on FldName with ordinal string equality; the first match is shown.
            foreach (BeanPkgTransMethod item in MListMethod)
            {
                if (item.FldName.Equals(MCurField))
                {
                    MCurMethod = item;
                    VMethodInfo.DataContext = MCurMethod;
                    return;
                }
            }
            // No method exists for this field yet, so one is created with a fresh id. Its source
            // fields default to the field itself. It is added to MListMethod so that reselecting
            // the field finds it. It reaches the server only through OnMethodSave.
            MCurMethod = new BeanPkgTransMethod()
            {
                TransID = MCurTransId,
                MethodID = BRAVATIXString.GenUID(),
                FldName = MCurField,
                SrcFields = MCurField,
                Method = "{{}}"
            };
            MListMethod.Add(MCurMethod);
            VMethodInfo.DataContext = MCurMethod;

        }

        private void OnMethodRefresh(object sender, RoutedEventArgs e)
        {
            // Sends the same get request as OnRefreshTrans.
            if (MCurTrans == null) return;
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", MCurTrans.TransID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondCommon);
        }
        // 保存转换器方法
        private void OnMethodSave(object sender, RoutedEventArgs e)
        {
            // Requires a method, which field selection provides.
            if (MCurMethod == null) return;
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            // The transform id is taken from the method rather than from MCurTrans.
            args.Put("transId", MCurMethod.TransID);
            args.Put("methodId", MCurMethod.MethodID);
            args.Put("fldname", MCurMethod.FldName);
            args.Put("srcfields", MCurMethod.SrcFields);
            args.Put("method", MCurMethod.Method);
            // Posts every editable method field in one request; the reply goes to
            // OnRespondSaveMethod.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/methodsave", args, OnRespondSaveMethod);
        }

        private void OnRespondSaveMethod(Cjson json)
        {
            // Shows the server's "msg" text in a toast.
            BRAVATIXToast.Show(json.GetStr("msg"), 2);
        }
    }
}
