/*
 * A user control that lists a package's converters and, for the selected converter, its
 * destination fields and per-field conversion methods, sending edits to the server as HTTP POSTs.
 * The converter list comes from a local YinIDDBPkg database when one is given, otherwise from the
 * server's /pkgtrans/list. Selecting a converter asks the server for its method list and fresh
 * details. Selecting a field picks the matching method, or builds a new one that lives only in
 * memory until saved. The control is its own DataContext and raises PropertyChanged from every M*
 * setter; SetPkg must run before the buttons are used, since every request reads CurPkgID and
 * CurVersion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelviVia.db;
using WelviVia.dialog.PkgMng;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using Stylet;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviVia.Page.P_PkgMngView {

    /// <summary>
    /// PkgTrans.xaml 的交互逻辑
    /// </summary>
    public partial class PkgTrans : UserControl, INotifyPropertyChanged {

        /// <summary>
        /// Non-null means the list is read from this local package database; null makes
        /// DoLoadTransList fetch it from the server instead.
        /// </summary>
        YinIDDBPkg m_pkgdb;
        string CurPkgID;
        int CurVersion;
        string MtransId;
        /// <summary>
        /// Each setter returns early on an equal value, so PropertyChanged fires only for real
        /// changes.
        /// </summary>
        public BindableCollection<BeanPkgDataTran> MListTrans { get => mListTrans; set { if (object.Equals(mListTrans, value)) return; mListTrans = value; OnPropertyChanged(nameof(MListTrans)); } }

        public BeanPkgDataTran MCurTrans { get => mCurTrans; set { if (object.Equals(mCurTrans, value)) return; mCurTrans = value; OnPropertyChanged(nameof(MCurTrans)); } }
        /// <summary>
        /// Id of the converter whose methods and details were last requested;
        /// OnChangeListTransSelection compares against it so reselecting the same converter does
        /// not fetch again.
        /// </summary>
        public string MCurTransId { get => mCurTransId; set { if (string.Equals(mCurTransId, value)) return; mCurTransId = value; OnPropertyChanged(nameof(MCurTransId)); } }
        public string MNumTrans { get => mNumTrans; set { if (string.Equals(mNumTrans, value)) return; mNumTrans = value; OnPropertyChanged(nameof(MNumTrans)); } }
        public BindableCollection<BeanPkgTransMethod> MListMethod { get => mListMethod; set { if (object.Equals(mListMethod, value)) return; mListMethod = value; OnPropertyChanged(nameof(MListMethod)); } }
        public BindableCollection<string> MListField { get => mListField; set { if (object.Equals(mListField, value)) return; mListField = value; OnPropertyChanged(nameof(MListField)); } }
        public string MCurField { get => mCurField; set { if (string.Equals(mCurField, value)) return; mCurField = value; OnPropertyChanged(nameof(MCurField)); } }
        public BeanPkgTransMethod MCurMethod { get => mCurMethod; set { if (object.Equals(mCurMethod, value)) return; mCurMethod = value; OnPropertyChanged(nameof(MCurMethod)); } }

        /// <summary>
        /// The collections are created once and then cleared and refilled rather than replaced, so
        /// list boxes bound to them keep the same instance.
        /// </summary>
        private BindableCollection<BeanPkgDataTran> mListTrans = new BindableCollection<BeanPkgDataTran>();
        private BeanPkgDataTran mCurTrans;
        private string mCurTransId;
        private string mNumTrans;
        private BindableCollection<BeanPkgTransMethod> mListMethod = new BindableCollection<BeanPkgTransMethod>();
        private BindableCollection<string> mListField = new BindableCollection<string>();
        private string mCurField;
        private BeanPkgTransMethod mCurMethod;

        public PkgTrans() {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's M* properties.
            this.DataContext = this;
        }

        public void SetPkg(YinIDDBPkg pkgdb, string pkgId, int version, string transId, string mtransId) {
            this.m_pkgdb = pkgdb;
            this.CurPkgID = pkgId;
            this.CurVersion = version;
            this.MtransId = transId;
            this.DoLoadTransList();
        }

        /// <summary>
        /// Clearing m_pkgdb routes DoLoadTransList to the server request, so this overload shows a
        /// package held on the server rather than a local file.
        /// </summary>
        public void SetPkg(BeanPkgProject pkg, bool v = false) {
            this.m_pkgdb = null;
            this.CurPkgID = pkg.PkgID;
            this.CurVersion = pkg.CurVersion;
            this.MtransId = "";
            this.DoLoadTransList();
        }

        /// <summary>
        /// Fills MListTrans synchronously from the database, or asynchronously through
        /// OnReceiveTransList when no database is set; both branches bind the list box to
        /// MListTrans, which the selection handler indexes into.
        /// </summary>
        private void DoLoadTransList() {
            if (m_pkgdb != null) { //包来自数据库
                MListTrans.Clear();
                MListTrans.AddRange(BeanPkgDataTran.LoadDataTrans(m_pkgdb));
                this.VListBoxTrans.ItemsSource = this.MListTrans;
                // On an empty list SelectedIndex is left as it is, so no converter becomes
                // current.
                if (MListTrans.Count > 0) {
                    this.VListBoxTrans.SelectedIndex = 0;
                }
                int cnt = MListTrans.Count;
                // The label is the count plus a suffix, so three converters show "3个".
                this.MNumTrans = cnt.ToString() + "个";
            } else { //包来自广场(只读)
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("pkgId", CurPkgID);
                args.Put("version", CurVersion);
                HttpAsyncUtils.RequestByPostWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/list", args, OnReceiveTransList);
            }
        }

        /// <summary>
        /// The list is cleared before parsing, so a JSONException part way through leaves only the
        /// items parsed so far, an unchanged count label, and a log entry.
        /// </summary>
        private void OnReceiveTransList(Cjson json) {
            MListTrans.Clear();
            try {
                JSONArray array = json.GetArray("data");
                for (int i = 0; i < array.Length(); ++i) {
                    BeanPkgDataTran dataWord = BeanPkgDataTran.FromJson(new Cjson(array.GetJSONObject(i)));
                    MListTrans.Add(dataWord);
                }
                this.VListBoxTrans.ItemsSource = this.MListTrans;
                if (MListTrans.Count > 0) {
                    this.VListBoxTrans.SelectedIndex = 0;
                }
                this.MNumTrans = this.MListTrans.Count.ToString() + "个";
            } catch (JSONException ex) {
                Clog.V(ex.Message);
            }
        }

        /// <summary>
        /// 刷新示例列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRefreshList(object sender, RoutedEventArgs e) {
            this.DoLoadTransList();
        }

        /// <summary>
        /// 重新加载当前的转换器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRefreshTrans(object sender, RoutedEventArgs e) {
            // With no converter selected there is nothing to identify, so no request is sent.
            if (this.MCurTrans == null) {
                return;
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", this.MCurTrans.TransID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondCommon);
        }

        /// <summary>
        /// 保存当前的转换字段
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSaveTrans(object sender, RoutedEventArgs e) {
            if (this.MCurTrans == null) {
                return;
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            // op 1 is sent for an existing converter, while OnNewTrans sends op 0 to the same save
            // endpoint when creating one.
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", this.MCurTrans.TransID);
            args.Put("transName", this.MCurTrans.TransName);
            args.Put("description", this.MCurTrans.Description);
            // The source and destination field lists go as their string forms, StrSrcFields and
            // StrDstFields.
            args.Put("srcfields", this.MCurTrans.StrSrcFields);
            args.Put("dstfields", this.MCurTrans.StrDstFields);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/save", args, OnRespondCommon);
        }

        private void OnRespondCommon(Cjson json) {

        }

        /// <summary>
        /// 添加一个新的转换器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNewTrans(object sender, RoutedEventArgs e) {
            // The id is generated on the client and sent with a default name; the entry added to
            // the list is built from the server's reply, not from dt.
            BeanPkgDataTran dt = new BeanPkgDataTran() {
                TransID = BRAVATIXString.GenUID(),
                PkgID = CurPkgID
            };
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 0);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", dt.TransID);
            args.Put("transName", "新建转换器");
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/save", args, OnRespondNewTrans);
        }

        /// <summary>
        /// Appends the converter returned under "data" and selects the last list item, which is the
        /// new one; any exception, including a missing "data", is logged and shown as a toast.
        /// </summary>
        private void OnRespondNewTrans(Cjson json) {
            try {
                json = json.GetJsonObject("data");
                BeanPkgDataTran dt = BeanPkgDataTran.FromJson(json);
                MListTrans.Add(dt);
                this.VListBoxTrans.SelectedIndex = this.VListBoxTrans.Items.Count - 1;
            } catch (Exception ex) {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(ex.Message, 2);

            }
        }

        /// <summary>
        /// 删除当前的转换器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteTrans(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// 用戶選擇項目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeListTransSelection(object sender, SelectionChangedEventArgs e) {
            // Indexes MListTrans by the list box position, so this relies on the list box showing
            // MListTrans in the same order.
            int sel = this.VListBoxTrans.SelectedIndex;
            if (sel < 0) {
                return;
            }
            this.MCurTrans = this.MListTrans[sel];
            // Only a change of converter id fetches methods and details; when OnRespondLoadSchema
            // reselects the refreshed item its id is unchanged, so no second fetch starts.
            if (!this.MCurTrans.TransID.Equals(MCurTransId)) {
                MCurTransId = this.MCurTrans.TransID;
                LoadCloudMethods(MCurTransId);
                LoadTransFromCloud(MCurTransId);
            }
            // The info panel and the field list are rebuilt on every selection, even when the id
            // did not change.
            this.VTransInfo.DataContext = this.MCurTrans;
            this.MListField.Clear();
            this.MListField.AddRange(this.MCurTrans.DstFields);
            this.VListBoxField.ItemsSource = this.MListField;
        }

        /// <summary>
        /// Only the converter id is sent; the reply is handled by OnRespondLoadSchema.
        /// </summary>
        private void LoadTransFromCloud(string schemaid) {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("transId", schemaid);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondLoadSchema);
        }

        /// <summary>
        /// Replaces the list entry whose TransID matches the reply; only if it is still the current
        /// converter are the info panel and selection rebound, so a late reply for a converter the
        /// user has left only updates the list.
        /// </summary>
        private void OnRespondLoadSchema(Cjson json) {
            try {
                json = json.GetJsonObject("data");
                if (json != null) {
                    BeanPkgDataTran trans = BeanPkgDataTran.FromJson(json);
                    // Linear search by id; a reply whose id matches no entry is ignored.
                    for (int i = 0; i < this.MListTrans.Count; ++i) {
                        if (this.MListTrans[i].TransID.Equals(trans.TransID)) {
                            this.MListTrans[i] = trans;
                            if (trans.TransID.Equals(this.MCurTransId)) {
                                this.MCurTrans = trans;
                                this.VTransInfo.DataContext = this.MCurTrans;
                                this.VListBoxTrans.SelectedIndex = i;
                            }
                            break;
                        }
                    }
                }
            } catch (JSONException ex) {
                Clog.V(ex.Message);
            }
        }

        /// <summary>
        /// 从云端服务器加载字典字段的转换方法
        /// </summary>
        /// <param name="transID"></param>
        private void LoadCloudMethods(string transID) {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("transId", transID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/methodlist", args, OnRespondPkgFieldList);
        }

        private void OnRespondPkgFieldList(Cjson cjson) {
            try {
                // Cleared before parsing, so a JSONException leaves the methods parsed up to that
                // point.
                this.MListMethod.Clear();
                JSONArray array = cjson.GetArray("data");
                for (int i = 0; i < array.Length(); ++i) {
                    BeanPkgTransMethod dataWord = BeanPkgTransMethod.FromJson(new Cjson(array.GetJSONObject(i)));
                    this.MListMethod.Add(dataWord);
                }
            } catch (JSONException ex) {
                Clog.V(ex.Message);
            }
        }

        /// <summary>
        /// 选择字段列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeListFieldSelection(object sender, SelectionChangedEventArgs e) {
            int sel = this.VListBoxField.SelectedIndex;
            if (sel < 0) {
                return;
            }
            // Reads from MListField, which OnChangeListTransSelection fills from the current
            // converter's DstFields.
            this.MCurField = this.MListField[sel];

            //选择已有的方法
            foreach (var method in this.MListMethod) {
                if (method.FldName.Equals(this.MCurField)) {
                    this.MCurMethod = method;
                    this.VMethodInfo.DataContext = this.MCurMethod;
                    return;
                }
            }

            //创建一个新的方法
            this.MCurMethod = new BeanPkgTransMethod() {
                TransID = MCurTransId,
                MethodID = BRAVATIXString.GenUID(),
                FldName = this.MCurField,
                SrcFields = this.MCurField,
                Method = "{{}}"
            };
            this.VMethodInfo.DataContext = this.MCurMethod;
        }

        /// <summary>
        /// Sends the same op 1 get request as OnRefreshTrans for the current converter.
        /// </summary>
        private void OnMethodRefresh(object sender, RoutedEventArgs e) {
            if (this.MCurTrans == null) {
                return;
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", this.MCurTrans.TransID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/get", args, OnRespondCommon);
        }

        private void OnMethodSave(object sender, RoutedEventArgs e) {
            if (this.MCurMethod == null) {
                return;
            }
            // Adds a method built by OnChangeListFieldSelection once, so saving the same method
            // twice does not list it twice.
            if (!this.MListMethod.Contains(this.MCurMethod)) {
                this.MListMethod.Add(this.MCurMethod);
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            // The package and version go with the method, which also carries its own TransID from
            // when it was created or loaded.
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("transId", this.MCurMethod.TransID);
            args.Put("methodId", this.MCurMethod.MethodID);
            args.Put("fldname", this.MCurMethod.FldName);
            args.Put("srcfields", this.MCurMethod.SrcFields);
            args.Put("method", this.MCurMethod.Method);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgtrans/methodsave", args, OnRespondSaveMethod);
        }

        private void OnRespondSaveMethod(Cjson json) {
            // Shows the server's "msg" text for every save reply.
            BRAVATIXToast.Show(json.GetStr("msg"), 2);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when none is passed; the setters here pass nameof
        /// explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
