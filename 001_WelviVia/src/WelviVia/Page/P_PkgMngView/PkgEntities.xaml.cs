/*
 * Manages the entities of one package in a WPF page, working against an HTTP server. SetPkg stores
 * the project's id, version and type, then fetches the entity list and binds it to ListBoxEntity.
 * Selecting an entity loads its conditions and models, but only when the package type is "1". Most
 * requests are asynchronous and hand their JSON to a callback that fills the bound collections.
 * The export and upload paths instead wait for the response text directly. PkgID, Version,
 * PkgType, MCurPkgEntity and CurModel are shared by the handlers, so SetPkg and an entity
 * selection must come first for the entity, condition and model actions to send real ids.
 */
using Microsoft.Win32;
using PropertyChanged;
using Stylet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.form.PkgMng;
using WelviVia.pkg;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    /// PkgEntities.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class PkgEntities : UserControl
    {
        /// <summary>
        /// Backing store for MListEntities. Items are cleared and added in place, and
        /// OnRespondPkgEntityList reassigns this same instance to ListBoxEntity.ItemsSource after
        /// each list response.
        /// </summary>
        BindableCollection<BeanPkgEntity> listPkgEntity = new BindableCollection<BeanPkgEntity>();
        /// <summary>
        /// Models of the selected entity. The constructor binds ListBoxModels to this exact
        /// instance, so LoadModelsFromCloud clears it in place to keep that binding intact.
        /// </summary>
        BindableCollection<BeanPkgEntityModel> listModels = new BindableCollection<BeanPkgEntityModel>();
        /// <summary>
        /// Conditions of the selected entity, filled by two different response callbacks.
        /// OnBtnNewEntity reads this list to build the conditions string for a new entity.
        /// </summary>
        BindableCollection<BeanPkgEntityCondition> listConditions = new BindableCollection<BeanPkgEntityCondition>();

        public BeanPkgProject CurPkgProject { get; set; }

        public string PartnerID { get; set; }

        public string PkgID { get; set; }

        /// <summary>
        /// Copied from the project's CurVersion and sent with the entity list, new-entity and
        /// schema requests.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// "0" collapses the model and condition tabs; "1" also enables loading of conditions and
        /// models on selection. Any other value shows the tabs but loads nothing into them.
        /// </summary>
        public string PkgType { get; set; }

        /// <summary>
        /// Set only after a full list response, so an entity appended by OnRespondReceiveEntityNew
        /// does not change it.
        /// </summary>
        public int MListEntityNum { get; set; }

        public BindableCollection<BeanPkgEntity> MListEntities { get => listPkgEntity; set => listPkgEntity = value; }
        public BindableCollection<BeanPkgEntityModel> ListModels { get => listModels; set => listModels = value; }
        public BindableCollection<BeanPkgEntityCondition> ListConditions { get => listConditions; set => listConditions = value; }

        /// <summary>
        /// Selected entity; most entity, condition, model and upload actions read their ids from
        /// it.
        /// </summary>
        public BeanPkgEntity MCurPkgEntity { get; set; }

        /// <summary>
        /// Id of the entity whose conditions and models were last requested. It starts null, so the
        /// first selection always triggers a load, and reselecting the same entity (for example
        /// index 0 after a list reload) skips the refetch.
        /// </summary>
        public string LastEntityId { get; set; }

        public BeanPkgEntityModel CurModel { get; set; }

        public BeanPkgEntityCondition CurCondition { get; set; }

        public PkgEntities()
        {
            InitializeComponent();

            // Pointing DataContext at the control itself lets the XAML bind directly to these
            // properties, whose change notifications are added by the PropertyChanged attribute on
            // the class.
            this.DataContext = this;

            ListBoxModels.ItemsSource = ListModels;
        }

        /// <summary>
        /// Takes its state from the project. With bNew set, it only empties the entity list and
        /// sends no request; otherwise it reloads the list from the server.
        /// </summary>
        internal void SetPkg(BeanPkgProject pp, bool bNew = false)
        {
            CurPkgProject = pp;
            PkgID = pp.PkgID;
            Version = pp.CurVersion;
            PkgType = pp.PkgType;
            PartnerID = pp.PartnerID;
            // The comparison is against the string "0", so a null PkgType falls to the else branch
            // and shows both tabs.
            if ("0".Equals(pp.PkgType)) {
                TabModel.Visibility = Visibility.Collapsed;
                TabCondition.Visibility = Visibility.Collapsed;
            }
            else {
                TabModel.Visibility = Visibility.Visible;
                TabCondition.Visibility = Visibility.Visible;
            }
            if (bNew) {
                MListEntities.Clear();
            }
            else {
                LoadEntityListFromCloud();
            }
        }

        private void OnRefreshEntityList(object sender, EventArgs e)
        {
            LoadEntityListFromCloud();
        }

        /// <summary>
        /// The list is emptied before the request goes out, so it stays empty until
        /// OnRespondPkgEntityList appends the server's entries.
        /// </summary>
        public void LoadEntityListFromCloud()
        {
            MListEntities.Clear();

            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("pkgId", PkgID);
            httpArgs.Put("version", Version);
            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/list", httpArgs, OnRespondPkgEntityList);
        }

        /// <summary>
        /// Turns each element of the "data" array into an entity, then binds the list and selects
        /// the first row, which runs OnChangedEntitySelection. Only JSONException is caught and
        /// logged, and entities added before the failing element stay in the list.
        /// </summary>
        private void OnRespondPkgEntityList(Cjson cjson)
        {
            try
            {
                var jarray = cjson.GetArray("data");
                for (int i = 0; i < jarray.Length(); i++)
                {
                    var entity = BeanPkgEntity.FromJson(new Cjson(jarray.GetJSONObject(i)));
                    // Both an empty value and the literal text "null" count as having no preview,
                    // and either is replaced with a relative placeholder image path.
                    if (BRAVATIXString.IsNullOrEmpty(entity.PreviewUrl) || "null".Equals(entity.PreviewUrl)) {
                        entity.PreviewUrl = "../../Asset/Img/noimage.png";
                    }
                    MListEntities.Add(entity);
                }
                MListEntityNum = MListEntities.Count;

                ListBoxEntity.ItemsSource = MListEntities;

                // Setting SelectedIndex raises SelectionChanged when the selection actually
                // changes, and that handler then loads conditions and models.
                if (MListEntities.Count > 0) {
                    ListBoxEntity.SelectedIndex = 0;
                }
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }
        }

        /// <summary>
        /// Makes the chosen row current and rebinds the header and info views to it. The remote
        /// loads run only when the entity id differs from LastEntityId.
        /// </summary>
        private void OnChangedEntitySelection(object sender, SelectionChangedEventArgs e)
        {
            int index = ListBoxEntity.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, which happens for instance after the
            // bound list is cleared.
            if (index < 0 || MListEntities.Count == 0) {
                return;
            }
            MCurPkgEntity = MListEntities[index];
            VEntityHeader.DataContext = MCurPkgEntity;
            VEntityInfo.DataContext = MCurPkgEntity;
            if (!MCurPkgEntity.EntityId.Equals(LastEntityId))
            {
                LastEntityId = MCurPkgEntity.EntityId;

                // Conditions and models exist only for type "1" packages. Both loads clear their
                // lists first and refill them asynchronously.
                if ("1".Equals(PkgType)) {
                    LoadConditionsFromCloud();
                    LoadModelsFromCloud();
                }
            }
        }

        /// <summary>
        /// Builds the conditions string by appending each condition's ToString followed by "||".
        /// For conditions A and B this gives "A||B||", trailing separator included.
        /// </summary>
        private void OnBtnNewEntity(object sender, RoutedEventArgs e)
        {
            var sb = new StringBuilder();
            BeanPkgEntityCondition condition = new BeanPkgEntityCondition();
            // With no conditions, a default id=1 condition is added to ListConditions itself, so
            // it also shows in the condition list and not only in the request.
            if (ListConditions.Count == 0) {
                condition.Key1 = "id";
                condition.Value1 = "1";
                ListConditions.Add(condition);
            }
            foreach (var con in ListConditions) {
                sb.Append(con.ToString());
                sb.Append("||");
            }

            // The entity is created under a fixed default name with platform 1, and the user
            // renames it afterwards through the save action.
            SaveNewEntity(this.PkgID, Version, "新建实体", sb.ToString(), 1);
        }

        /// <summary>
        /// Create request: op "0" with the authenticated post. The overload below that takes a zone
        /// sends different field names, and callers pick between the two by argument count.
        /// </summary>
        public void SaveNewEntity(String pkgid, int version, String entityname, String conditions, int platform)
        {
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("op", "0");
            httpArgs.Put("pkgId", pkgid);
            httpArgs.Put("version", version);
            httpArgs.Put("entityName", entityname);
            httpArgs.Put("platform", platform);
            httpArgs.Put("conditions", conditions);
            HttpAsyncUtils.RequestByPostWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/save", httpArgs, OnRespondReceiveEntityNew);
        }

        /// <summary>
        /// Appends the entity from the "data" object and selects the last row. That selection makes
        /// it current and loads its conditions and models. Any exception is logged and shown to the
        /// user as a toast.
        /// </summary>
        private void OnRespondReceiveEntityNew(Cjson cjson)
        {
            try
            {
                cjson = cjson.GetJsonObject("data");
                var entity = BeanPkgEntity.FromJson(cjson);
                MListEntities.Add(entity);

                // The last row is the new entity only because ListBoxEntity.Items mirrors
                // MListEntities once ItemsSource has been set by a list response.
                ListBoxEntity.SelectedIndex = ListBoxEntity.Items.Count - 1;
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(ex.Message, 2);
            }
        }

        private void OnBtnRefreshEntity(object sender, RoutedEventArgs e)
        {
            LoadEntityFromCloud();
        }

        /// <summary>
        /// Reloads only the selected entity. It does nothing when there is no selection or the
        /// entity has no id.
        /// </summary>
        private void LoadEntityFromCloud()
        {
            if (MCurPkgEntity != null && !BRAVATIXString.IsNullOrEmpty(MCurPkgEntity.EntityId))
            {
                BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
                httpArgs.Put("pkgId", MCurPkgEntity.PkgID);
                httpArgs.Put("entityId", MCurPkgEntity.EntityId);
                HttpAsyncUtils.RequestByPostWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/get", httpArgs, OnRespondLoadEntity);
            }
        }

        /// <summary>
        /// Copies the server's fields into the existing selected object with Assign, so the list
        /// row and the bound views keep the same instance.
        /// </summary>
        private void OnRespondLoadEntity(Cjson cjson)
        {
            try
            {
                cjson = cjson.GetJsonObject("data");
                var entity = BeanPkgEntity.FromJson(cjson);
                MCurPkgEntity.Assign(entity);

                if ("1".Equals(PkgType))
                {
                    LoadConditionsFromCloud();
                    LoadModelsFromCloud();
                    // The model requests above are still in flight here, so this binds the
                    // previous CurModel. onRespondReceivePkgEntityModelList rebinds GridModel when
                    // the new list arrives.
                    GridModel.DataContext = CurModel;
                }

                // Resetting DataContext on both views makes them pick up the fields Assign just
                // changed.
                VEntityHeader.DataContext = MCurPkgEntity;
                VEntityInfo.DataContext = MCurPkgEntity;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update request for the selected entity. It sends op 1 where creation sends "0", plus the
        /// editable name, description and platform.
        /// </summary>
        private void OnBtnSaveEntity(object sender, RoutedEventArgs e)
        {
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("op", 1);
            httpArgs.Put("pkgId", MCurPkgEntity.PkgID);
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            httpArgs.Put("entityName", MCurPkgEntity.EntityName);
            httpArgs.Put("description", MCurPkgEntity.Description);
            httpArgs.Put("platform", MCurPkgEntity.Platform);

            HttpAsyncUtils.RequestByPostWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/save", httpArgs, OnRespondReceiveEntitySave);
        }

        private void OnRespondReceiveEntitySave(Cjson cjson)
        {
            try
            {
                // Shows the server's "msg" text whatever the outcome, so failures appear only
                // through that message.
                BRAVATIXToast.Show(cjson.GetStr("msg"), 2);
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }
        }

        private void OnBtnRemoveEntity(object sender, RoutedEventArgs e)
        {
            dialog.DialogAsk.Yes("真的要删除本实体吗？");
        }

        /// <summary>
        /// Exports the data-field names of the entity's label as a new schema. It first creates the
        /// schema and then one field per name, in order, and returns quietly if no label loads,
        /// there are no field names, or the user declines.
        /// </summary>
        private void OnBtnExportData(object sender, RoutedEventArgs e)
        {
            var vl = gl.LabelFile.LoadFromUrl(MCurPkgEntity.ModelUrl);
            if (vl == null) {
                return;
            }
            if (vl.DatafieldName == null || vl.DatafieldName.Count <= 0) {
                return;
            }

            if (!dialog.DialogAsk.Yes("真的要导出该标签的数据绑定为数据模式吗？"))
                return;

            //create and upload dataschema
            IMJini ini = IMJini.GetInstance();
            // The counter is read with a default of 1 and stored incremented before any request is
            // made, so a failed export still uses up the number. For example, a stored 4 names
            // this schema from 4 and leaves 5 behind.
            int idx = ini.GetInt("CONFIG", "SCHEMAIDX",1);
            ini.PutInt("CONFIG", "SCHEMAIDX", idx + 1).Commit();
            String schemaName = "Schema" + BRAVATIXString.FormatID("###", idx);

            String rsp;
            var schema = new pkg.PkgMng.bean.BeanPkgDataSchema
            {
                SchemaID = BRAVATIXString.GenUID(),
                SchemaName = schemaName,
                PkgID = PkgID
            };
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("op", 0);
            httpArgs.Put("pkgId", PkgID);
            httpArgs.Put("version", Version);
            httpArgs.Put("schemaId", schema.SchemaID);
            httpArgs.Put("schemaName", schema.SchemaName);
            // The response text comes back directly, so the click handler waits for the schema to
            // be created before any field is sent.
            rsp = HttpSyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgschema/save", httpArgs);
            // A null result from ChkNetRespond ends the export before any field is sent.
            if (Cjson.ChkNetRespond(rsp, false) == null)
                return;
            Clog.V("{0}", rsp);

            // Fields are numbered from 0 in list order, so names a, b, c get fldseq 0, 1 and 2.
            // Each field gets a fresh short id, type String, an empty value, and a title equal to
            // its name.
            int fldseq = 0;
            foreach (String fldname in vl.DatafieldName) {
                httpArgs = new BRAVATIXHttpArgs();
                httpArgs.Put("op", 0);
                httpArgs.Put("pkgId", PkgID);
                httpArgs.Put("version", Version);
                httpArgs.Put("schemaId", schema.SchemaID);
                httpArgs.Put("schemaName", schema.SchemaName);
                httpArgs.Put("fieldId", BRAVATIXString.GenShortUuid());
                httpArgs.Put("fldname", fldname);
                httpArgs.Put("fldvalue", "");
                httpArgs.Put("fldtype", "String");
                httpArgs.Put("fldtitle", fldname);
                httpArgs.Put("fldvalidate", "");
                httpArgs.Put("fldinput", "");
                httpArgs.Put("fldseq", fldseq++);
                rsp = HttpSyncUtils.RequestByGetWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldsave", httpArgs);
                // The first failed field stops the loop. The schema and the fields saved before it
                // remain on the server, and no toast is shown.
                if (Cjson.ChkNetRespond(rsp, false) == null)
                    return;
            }

            BRAVATIXToast.Show("已创建并上传模式：" + schema.SchemaName, 2);
        }

        /// <summary>
        /// Clears the conditions in place and requests them for the selected entity.
        /// onRespondReceivePkgEntityConditionList appends the results.
        /// </summary>
        private void LoadConditionsFromCloud()
        {
            if (ListConditions == null)
                ListConditions = new BindableCollection<BeanPkgEntityCondition>();
            else ListConditions.Clear();

            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            HttpAsyncUtils.RequestByPostWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/conditions", httpArgs, onRespondReceivePkgEntityConditionList);
        }

        /// <summary>
        /// Builds one condition per array element from its id and two key/value pairs. EntityID is
        /// taken from the entity selected when the response arrives, not when the request was made.
        /// </summary>
        private void onRespondReceivePkgEntityConditionList(Cjson cjson)
        {
            try
            {
                var jarray = cjson.GetArray("data");
                for (int i = 0; i < jarray.Length(); i++)
                {
                    var jo = jarray.GetJSONObject(i);
                    BeanPkgEntityCondition condition = new BeanPkgEntityCondition();
                    string id = jo.GetString("id");
                    string key1 = jo.GetString("key1");
                    string value1 = jo.GetString("value1");
                    string key2 = jo.GetString("key2");
                    string value2 = jo.GetString("value2");

                    condition.ID = id;
                    condition.EntityID = MCurPkgEntity.EntityId;
                    condition.Key1 = key1;
                    condition.Value1 = value1;
                    condition.Key2 = key2;
                    condition.Value2 = value2;

                    ListConditions.Add(condition);
                }
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }
        }

        /// <summary>
        /// Opens a Windows Forms dialog on the selected condition object. On OK the list is
        /// reloaded from the server rather than patched locally.
        /// </summary>
        private void btnConditionEdit_Click(object sender, RoutedEventArgs e)
        {
            int index = ListBoxCondition.SelectedIndex;
            if (index < 0)
                return;
            FrmPkgCondition dlgCondition = new FrmPkgCondition(ListConditions[index]);
            if (dlgCondition.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                LoadConditionsFromCloud();
            }
        }

        private void btnConditionNew_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnConditionRemove_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The session token is sent as the userId field, and the list is cleared in place before
        /// the request.
        /// </summary>
        private void LoadModelsFromCloud()
        {
            if (ListModels == null)
                ListModels = new BindableCollection<BeanPkgEntityModel>();
            else ListModels.Clear();

            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgmodel/list", httpArgs, onRespondReceivePkgEntityModelList);
        }

        /// <summary>
        /// Maps each element to a model tagged with the current entity's package and entity ids. It
        /// then makes the first model current and binds GridModel to it. When the list comes back
        /// empty, CurModel keeps its earlier value and that is what gets bound.
        /// </summary>
        private void onRespondReceivePkgEntityModelList(Cjson cjson)
        {
            try
            {
                var jarray = cjson.GetArray("data");
                for (int i = 0; i < jarray.Length(); i++)
                {
                    BeanPkgEntityModel entityModel = new BeanPkgEntityModel();
                    entityModel.PkgID = MCurPkgEntity.PkgID;
                    entityModel.EntityID = MCurPkgEntity.EntityId;
                    Cjson jo = new Cjson(jarray.GetJSONObject(i));

                    entityModel.ModelID = jo.GetStr("modelid");
                    entityModel.ModelName = jo.GetStr("modelname");
                    entityModel.LabelSize = jo.GetStr("modelsize");
                    entityModel.LabelPath = jo.GetStr("path");
                    entityModel.PreviewPath = jo.GetStr("preview");
                    var strSeq = jo.GetStr("seq");
                    var printTimes = jo.GetInt("printTimes");
                    // seq arrives as a string and is converted with ParseStringToInt, while
                    // printTimes is read as an int directly.
                    entityModel.Seq = BRAVATIXString.ParseStringToInt(strSeq);
                    entityModel.PrintTimes = printTimes;
                    // Same placeholder rule as for entities: empty or the literal "null" means
                    // there is no preview.
                    if (BRAVATIXString.IsNullOrEmpty(entityModel.PreviewPath) || "null".Equals(entityModel.PreviewPath))
                    {
                        entityModel.PreviewPath = "../../Asset/Img/noimage.png";
                    }
                    ListModels.Add(entityModel);
                }
                // ItemsSource was already set to this collection in the constructor; this only
                // sets the list box's DataContext.
                ListBoxModels.DataContext = ListModels;

                if (ListModels.Count > 0)
                {
                    CurModel = ListModels[0];
                }
                GridModel.DataContext = CurModel;
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }

        }

        /// <summary>
        /// Makes the chosen model current, binds it right away, and requests its detail. The
        /// callback fills in LabelImage later.
        /// </summary>
        private void OnChangeModelSelection(object sender, SelectionChangedEventArgs e)
        {
            int idx = ListBoxModels.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            CurModel = ListModels[idx];

            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            httpArgs.Put("modelid", CurModel.ModelID);
            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgmodel/detail", httpArgs, onRespondReceivePkgEntityModelDetail);

            GridModel.DataContext = CurModel;
        }

        /// <summary>
        /// Writes the "img" string into whatever CurModel is when the response arrives, then
        /// rebinds so GridModel shows it.
        /// </summary>
        private void onRespondReceivePkgEntityModelDetail(Cjson cjson)
        {
            try
            {
                CurModel.LabelImage = cjson.GetStr("img");
                GridModel.DataContext = CurModel;
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
            }
        }

        /// <summary>
        /// Creates a model locally with a generated id and opens the model dialog on it. No request
        /// is sent here.
        /// </summary>
        private void btnModelNew_Click(object sender, RoutedEventArgs e)
        {
            BeanPkgEntityModel model = new BeanPkgEntityModel();
            model.PkgID = MCurPkgEntity.PkgID;
            model.EntityID = MCurPkgEntity.EntityId;
            model.ModelID = BRAVATIXString.GenUID();
            ListModels.Add(model);
            CurModel = model;

            pkg.PkgMng.WpfPkgModel dlgModel = new pkg.PkgMng.WpfPkgModel { MCurModel = model };
            dlgModel.ShowDialog();
        }

        /// <summary>
        /// Removes the selected model from the local list only.
        /// </summary>
        private void btnModelRemove_Click(object sender, RoutedEventArgs e)
        {
            int index = ListBoxModels.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            ListModels.RemoveAt(index);
        }

        /// <summary>
        /// The dialog receives the list's own model object, so changes made in it show up in the
        /// list without a reload.
        /// </summary>
        private void btnModelEdit_Click(object sender, RoutedEventArgs e)
        {
            int index = ListBoxModels.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            pkg.PkgMng.WpfPkgModel dlgModel = new pkg.PkgMng.WpfPkgModel { MCurModel = ListModels[index] };
            dlgModel.ShowDialog();
        }

        private void btnModelRefresh_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnModelUp_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnModelDown_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnModelFlag_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnModelPreview_Click(object sender, RoutedEventArgs e)
        {
            DoGenPreview();
        }

        private void btnModelSetDefault_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Asks the server to build the label for the selected entity with fixed parameters (300
        /// dpi, an empty xml, the "general" type). onRespondReceivePkgEntityPreview receives the
        /// result.
        /// </summary>
        private void DoGenPreview()
        {
            //do generate preview image for this entity and models
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            httpArgs.Put("pkgId", MCurPkgEntity.PkgID);
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            httpArgs.Put("xml", "");
            httpArgs.Put("dpi", "300");
            httpArgs.Put("rfid", "1");
            httpArgs.Put("printertype", "c900");
            httpArgs.Put("type", "general");
            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkguse/buildlabel", httpArgs, onRespondReceivePkgEntityPreview);
        }

        //bitmaps of cloud preview
        List<Bitmap> m_listBmpPreview;
        bool bhasPreview;

        /// <summary>
        /// Shows the success toast, then decodes each "bmp" element from base64 into
        /// m_listBmpPreview. Other types, and elements that raise JSONException, are skipped. The
        /// drawing step is queued with Dispatcher.BeginInvoke, so it runs later on the UI thread.
        /// </summary>
        private void onRespondReceivePkgEntityPreview(Cjson json)
        {
            bhasPreview = true;

            m_listBmpPreview = new List<Bitmap>();

            BRAVATIXToast.Show("生成标签成功", 2);

            var array = json.GetArray("data");
            bool bFoundBitmap = false;
            for (int i = 0; i < array.Length(); i++)
            {
                try
                {
                    var jo = array.GetJSONObject(i);
                    var type = jo.GetString("type");
                    var content = jo.GetString("content");
                    if ("bmp".Equals(type))
                    {
                        var bmp = BRAVATIXBitmap.Base64ToBitmap(content);
                        bFoundBitmap = true;

                        m_listBmpPreview.Add(bmp);
                    }
                }
                catch (JSONException)
                {

                }
            }

            // When no element was a bitmap, the no-preview path runs instead.
            if (!bFoundBitmap) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => showPkgEntityNoPreview()));
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() => showPkgEntityPreview()));
        }

        /// <summary>
        /// Stacks the bitmaps vertically on a light-gray canvas as wide as the widest bitmap and as
        /// tall as all of them together. For 200x100 and 150x50 the canvas is 200x150, with the
        /// second bitmap drawn at y=100.
        /// </summary>
        private void showPkgEntityPreview() {
            int w = 0, h = 0;
            for (int i = 0; i < m_listBmpPreview.Count; i++) {
                Bitmap bmp = m_listBmpPreview[i];
                if (bmp != null) {
                    if (bmp.Width > w)
                        w = bmp.Width;
                    h += bmp.Height;
                }
            }
            // With no non-null bitmap, width or height stays 0 and nothing is drawn.
            if (w == 0 || h == 0)
                return;
            Graphics g = Graphics.FromImage(new Bitmap(w, h));
            g.Clear(System.Drawing.Color.LightGray);
            int pos = 0;
            for (int i = 0; i < m_listBmpPreview.Count; i++) {
                Bitmap bmp = m_listBmpPreview[i];
                if (bmp != null) {
                    g.DrawImage(bmp, 0, pos);
                    pos += bmp.Height;
                }
            }
        }

        private void showPkgEntityNoPreview()
        {

        }

        /// <summary>
        /// Lets the user pick a jpg, jpeg or png image, with the filter label looked up as
        /// "ImageFile", and uploads it as the entity's preview.
        /// </summary>
        private void OnModifyPreview(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog()
            {
                Filter = Clang.Get("ImageFile") + "|*.jpg;*.jpeg;*.png"
            };
            if ((bool)fd.ShowDialog() == true)
            {
                DoUploadEntityPreviewImage(fd.FileName);
            }
        }

        /// <summary>
        /// Uploads the file under its base name with image type 0 and waits for the response. On
        /// success the whole entity list is reloaded so the new preview URL is shown.
        /// </summary>
        private void DoUploadEntityPreviewImage(String filePath)
        {
            var fileName = BRAVATIXFile.GetBaseName(filePath);
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("filename", filePath);
            httpArgs.Put("pkgId", MCurPkgEntity.PkgID);
            httpArgs.Put("version", MCurPkgEntity.Version);
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            httpArgs.Put("modelId", "");
            httpArgs.Put("itemId", "");
            httpArgs.Put("imageType", 0);
            httpArgs.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            var rsp = HttpSyncUtils.HttpUploadOneFile(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/upimage", filePath, fileName, httpArgs);
            if (Cjson.ChkNetRespond(rsp, true) != null)
            {
                LoadEntityListFromCloud();
                BRAVATIXToast.Show("上传成功", 2);
            }

        }

        /// <summary>
        /// The file filter text comes from the language entry "OpenXlsdFilter". Only one file can
        /// be chosen.
        /// </summary>
        private void OnModifyModel(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog() {
                Multiselect = false,
                Filter = gl.LangUse.Get("OpenXlsdFilter")
            };
            if ((bool)fd.ShowDialog() == true)
            {
                DoUploadModuleForEntity(fd.FileName);
            }
        }

        /// <summary>
        /// Uploads a label model file for the selected entity. The name passed to the upload comes
        /// from GetBaseNameWithoutExt of the path. On success the entity list is reloaded, which
        /// resets the selection to the first row.
        /// </summary>
        private void DoUploadModuleForEntity(String filePath)
        {
            var fileName = BRAVATIXFile.GetBaseNameWithoutExt(filePath);
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("filename", filePath);
            httpArgs.Put("pkgId", MCurPkgEntity.PkgID);
            httpArgs.Put("version", MCurPkgEntity.Version);
            httpArgs.Put("entityId", MCurPkgEntity.EntityId);
            httpArgs.Put("modelId", "");
            httpArgs.Put("itemId", "");
            httpArgs.Put("token", BRAVATIXApplication.GetInstance().GetToken());

            String modelId = fileName;
            var rsp = HttpSyncUtils.HttpUploadOneFile(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/upxlsd", filePath, modelId, httpArgs);
            if (Cjson.ChkNetRespond(rsp, true) != null)
            {
                LoadEntityListFromCloud();
                BRAVATIXToast.Show("上传成功", 2);
            }
        }

        //actually excute http send
        public void SaveNewEntity(String pkgid, int version, String entityname, String conditions, int playform, String zone)
        {

            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("op", "0");
            httpArgs.Put("pid", pkgid);
            httpArgs.Put("version", version);
            httpArgs.Put("entityname", entityname);
            httpArgs.Put("conditions", conditions);
            httpArgs.Put("type", playform);
            httpArgs.Put("zone", zone);

            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/save", httpArgs, OnRespondDefault);
        }

        /// <summary>
        /// The response is not inspected; the toast appears whenever this callback runs.
        /// </summary>
        private void OnRespondDefault(Cjson cjson)
        {
            BRAVATIXToast.Show("保存成功！！", 2);
        }
        
        private void DoSaveEntity()
        {
            
        }

        private void DoSaveConditions()
        {

        }
        /// <summary>
        /// Posts a condition edit with editType "1" to the entity save endpoint, identifying the
        /// condition by its id.
        /// </summary>
        public void SaveCondition(String id, String entityId, String userId, String key1, String value1, String key2, String value2)
        {
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", userId);
            httpArgs.Put("entityId", entityId);
            httpArgs.Put("editType", "1");


            httpArgs.Put("id", id);
            httpArgs.Put("key1", key1);
            httpArgs.Put("value1", value1);
            httpArgs.Put("key2", key2);
            httpArgs.Put("value2", value2);

            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/save", httpArgs, OnRespondSaveCondition);
        }

        private void OnRespondSaveCondition(Cjson js)
        {
            // Success or failure is judged only by whether a response object arrived.
            if (js != null)
            {
                BRAVATIXToast.Show("保存成功！！", 2);
            }
            else
            {
                BRAVATIXToast.Show("保存失败 请重试！！", 2);
            }

        }

        /// <summary>
        /// Deletion is identified by condition id together with entity and user.
        /// </summary>
        public void DeleteCondition(String id, String entityId, String userId)
        {
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("entityId", entityId);
            httpArgs.Put("userId", userId);
            httpArgs.Put("id", id);

            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/deleteCondition", httpArgs, onRespondDeleteCondition);
        }

        private void onRespondDeleteCondition(Cjson json)
        {
            BRAVATIXToast.Show("条件删除成功！！", 2);
        }

        /// <summary>
        /// Loads conditions for an explicitly given user and entity instead of the current
        /// selection.
        /// </summary>
        public void loadEntityConditions(String userid, string entityId)
        {
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", userid);
            httpArgs.Put("entityId", entityId);
            HttpAsyncUtils.RequestByPost(gl.BRAVATIXConfig.HttpServerUrl + "/pkgentity/conditions", httpArgs, onRespondLoadCondition);
        }

        /// <summary>
        /// Clears ListConditions inside the callback and refills it from "data". Unlike
        /// onRespondReceivePkgEntityConditionList, it leaves EntityID unset on each condition.
        /// </summary>
        private void onRespondLoadCondition(Cjson js)
        {
            try
            {
                ListConditions.Clear();
                var jarray = js.GetArray("data");
                for (int i = 0; i < jarray.Length(); i++)
                {
                    var jo = jarray.GetJSONObject(i);
                    var id = jo.GetString("id");
                    var key1 = jo.GetString("key1");
                    var value1 = jo.GetString("value1");
                    var key2 = jo.GetString("key2");
                    var value2 = jo.GetString("value2");

                    BeanPkgEntityCondition vm = new BeanPkgEntityCondition();
                    vm.ID = id;
                    vm.Key1 = key1;
                    vm.Value1 = value1;
                    vm.Key2 = key2;
                    vm.Value2 = value2;
                    ListConditions.Add(vm);
                }
            }
            catch(JSONException)
            {
                
            }

        }

        /// <summary>
        /// Loads the entity's label and opens an edit dialog on it. When the dialog returns true,
        /// the label is saved to a temporary .xlsd file, uploaded, and the file deleted.
        /// </summary>
        private void OnEditModel(object sender, RoutedEventArgs e)
        {
            var vl = gl.LabelFile.LoadFromUrl(MCurPkgEntity.ModelUrl);
            if (vl == null)
                return;
            dialog.ModelMng.WpfDialogEditViewModel vm = new dialog.ModelMng.WpfDialogEditViewModel(vl);
            if (Config.Boot.Manager.ShowDialog(vm) == true) {
                // ChangeExtension gives the path a .xlsd extension so the saved file matches the
                // model upload format.
                string tmpFile = Path.ChangeExtension(Path.GetTempFileName(), ".xlsd");
                // tmpFile is passed by ref, so the upload and the Delete below use whatever path
                // SaveLabelToFileAndDB leaves in it.
                gl.LabelFile.SaveLabelToFileAndDB(vl, ref tmpFile, false);
                DoUploadModuleForEntity(tmpFile);
                // Deleting right after the upload is fine because DoUploadModuleForEntity waits
                // for the server's response before returning.
                File.Delete(tmpFile);
            }
        }

        private void OnModifyBkgImg(object sender, RoutedEventArgs e)
        {

        }

        private void OnEntityImageMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
