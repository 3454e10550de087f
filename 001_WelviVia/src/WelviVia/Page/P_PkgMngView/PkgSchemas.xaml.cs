using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Stylet;
using WelviVia.dialog;
using WelviVia.dialog.MngData;
using WelviVia.gl;
using WelviVia.pkg;
using WelviVia.pkg.PkgMng.bean;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using JSONArray = PelriRio.json.JSONArray;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    ///     PkgSchemas.xaml 的交互逻辑
    /// </summary>
    public partial class PkgSchemas : UserControl, INotifyPropertyChanged
    {
        public PkgSchemas()
        {
            InitializeComponent();
            DataContext = this;
        }

        [field: NonSerialized]
        [field: CompilerGenerated]
        [field: GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event PropertyChangedEventHandler PropertyChanged;

        [CompilerGenerated]
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [DebuggerNonUserCode]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [CompilerGenerated]
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [DebuggerNonUserCode]
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public string CurPkgID
        {
            get => curPkgID;
            set
            {
                if (string.Equals(curPkgID, value, StringComparison.Ordinal)) return;
                curPkgID = value;
                OnPropertyChanged("CurPkgID");
            }
        }

        public int CurVersion
        {
            get => curVersion;
            set
            {
                if (curVersion == value) return;
                curVersion = value;
                OnPropertyChanged("CurVersion");
            }
        }

        public BindableCollection<BeanPkgDataSchema> MListSchemas
        {
            get => listSchemas;
            set
            {
                if (Equals(listSchemas, value)) return;
                listSchemas = value;
                OnPropertyChanged("MListSchemas");
            }
        }

        public string MNumSchema
        {
            get => numSchema;
            set
            {
                if (string.Equals(numSchema, value, StringComparison.Ordinal)) return;
                numSchema = value;
                OnPropertyChanged("MNumSchema");
            }
        }

        public string MCurSchemaId
        {
            get => curSchemaId;
            set
            {
                if (string.Equals(curSchemaId, value, StringComparison.Ordinal)) return;
                curSchemaId = value;
                OnPropertyChanged("MCurSchemaId");
            }
        }

        public BeanPkgDataSchema MCurSchema
        {
            get => curSchema;
            set
            {
                if (Equals(curSchema, value)) return;
                curSchema = value;
                OnPropertyChanged("MCurSchema");
            }
        }

        public BeanPkgDataField MCurField
        {
            get => curField;
            set
            {
                if (Equals(curField, value)) return;
                curField = value;
                OnPropertyChanged("MCurField");
            }
        }

        public BindableCollection<BeanPkgDataField> MListFields
        {
            get => listFields;
            set
            {
                if (Equals(listFields, value)) return;
                listFields = value;
                OnPropertyChanged("MListFields");
            }
        }

        public BindableCollection<BeanPkgDataSchemaSample> MListSample
        {
            get => listSample;
            set
            {
                if (Equals(listSample, value)) return;
                listSample = value;
                OnPropertyChanged("MListSample");
            }
        }

        private string curPkgID;

        private int curVersion;

        private BindableCollection<BeanPkgDataSchema> listSchemas = new BindableCollection<BeanPkgDataSchema>();

        private string numSchema;

        private string curSchemaId;

        private BeanPkgDataSchema curSchema;

        private BeanPkgDataField curField;

        private BindableCollection<BeanPkgDataField> listFields = new BindableCollection<BeanPkgDataField>();

        private BindableCollection<BeanPkgDataSchemaSample> listSample = new BindableCollection<BeanPkgDataSchemaSample>();

        private int MCurFieldIdx = -1;

        internal void SetPkg(BeanPkgProject pkg, bool bNew = false)
        {
            CurPkgID = pkg.PkgID;
            CurVersion = pkg.CurVersion;

            if (MListSchemas == null)
                MListSchemas = new BindableCollection<BeanPkgDataSchema>();
            if (bNew)
            {
                MListSchemas.Clear();
                return;
            }

            LoadCloudSchemas(CurPkgID);
        }

        private void OnBtnRefreshSchemaList(object sender, RoutedEventArgs e)
        {
            LoadCloudSchemas(CurPkgID);
        }

        private void LoadCloudSchemas(string pkgID)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("pkgId", CurPkgID);
            @params.Put("version", CurVersion);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/list", @params,
                OnRespondPkgSchemaList);
        }

        private void OnRespondPkgSchemaList(Cjson cjson)
        {
            try
            {
                MListSchemas.Clear();
                var array = cjson.GetArray("data");
                for (var i = 0; i < array.Length(); i++)
                {
                    var pkg = BeanPkgDataSchema.FromJson(new Cjson(array.GetJSONObject(i)));
                    MListSchemas.Add(pkg);
                }

                MNumSchema = MListSchemas.Count + "";
                ListBoxSchema.ItemsSource = MListSchemas;
                if (MListSchemas.Count > 0) ListBoxSchema.SelectedIndex = 0;
            }
            catch (JSONException ex)
            {
                Clog.V(ex.Message);
            }
        }

        private void OnBtnNewSchema(object sender, RoutedEventArgs e)
        {
            var schema = new BeanPkgDataSchema
            {
                SchemaID = BRAVATIXString.GenUID(),
                PkgID = CurPkgID
            };
            var @params = new BRAVATIXHttpArgs();
            @params.Put("op", 0);
            @params.Put("pkgId", CurPkgID);
            @params.Put("version", CurVersion);
            @params.Put("schemaId", schema.SchemaID);
            @params.Put("schemaName", "新建模式");
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/save", @params, OnRespondNewSchema);
        }

        private void OnRespondNewSchema(Cjson json)
        {
            try
            {
                json = json.GetJsonObject("data");
                var schema = BeanPkgDataSchema.FromJson(json);
                MListSchemas.Add(schema);
                ListBoxSchema.SelectedIndex = ListBoxSchema.Items.Count - 1;
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(ex.Message, 2);
            }
        }

        private void OnBtnSaveSchema(object sender, RoutedEventArgs e)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("op", 1);
            @params.Put("pkgId", CurPkgID);
            @params.Put("schemaId", MCurSchema.SchemaID);
            @params.Put("schemaName", MCurSchema.SchemaName);
            @params.Put("title", MCurSchema.Title);
            @params.Put("description", MCurSchema.Description);
            HttpAsyncUtils.RequestByPostWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgschema/save", @params,
                OnRespondCommon);
        }

        private void OnBtnRemoveSchema(object sender, RoutedEventArgs e)
        {
            if (DialogAsk.Yes("真的要删除模式" + MCurSchemaId + "吗?"))
            {
                var @params = new BRAVATIXHttpArgs();
                @params.Put("schemaId", MCurSchemaId);
                HttpAsyncUtils.RequestByPostWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgschema/delete", @params,
                    OnRespondCommon);
            }
        }

        private void OnBtnImportSchema(object sender, RoutedEventArgs e)
        {
            var view = new WpfDataImport();
            if (view.ShowDialog().Value)
            {
                var @params = new BRAVATIXHttpArgs();
                @params.Put("schemaId", MCurSchema.SchemaID);
                //先清除模式
                var result = HttpSyncUtils.RequestByGetWithToken(
                    BRAVATIXConfig.HttpServerUrl + "/pkgschema/schemaclear", @params);
                Clog.V("{0}", result);

                var dataTable = view.MResultDataTable;
                int seq = 0;
                foreach (DataColumn col in dataTable.Columns)
                {
                    @params = new BRAVATIXHttpArgs();
                    @params.Put("op", 0);
                    @params.Put("pkgId", MCurSchema.PkgID);
                    @params.Put("version", MCurSchema.Version);
                    @params.Put("schemaId", MCurSchema.SchemaID);
                    @params.Put("fieldId", BRAVATIXString.GenShortUuid());
                    @params.Put("fldname", col.ColumnName);
                    @params.Put("fldvalue", "");
                    @params.Put("fldtype", "String");
                    @params.Put("fldtitle", col.ColumnName);
                    @params.Put("fldvalidate", "");
                    @params.Put("fldinput", "");
                    @params.Put("fldseq", seq++);
                    result = HttpSyncUtils.RequestByGetWithToken(
                        BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldsave", @params);
                    Clog.V("{0}", result);
                }

                LoadCloudFields(MCurSchema.SchemaID);
            }
        }

        private void OnRespondCommon(Cjson json)
        {
            BRAVATIXToast.Show(json.GetStr("msg"), 2);
        }

        private void OnChangeListSchemaSelection(object sender, SelectionChangedEventArgs e)
        {
            var idx = ListBoxSchema.SelectedIndex;
            if (idx < 0) return;
            MCurSchema = MListSchemas[idx];
            VSchemaInfo.DataContext = MCurSchema;
            if (!MCurSchema.SchemaID.Equals(MCurSchemaId))
            {
                MCurSchemaId = MCurSchema.SchemaID;
                LoadSchemaFromCloud(MCurSchemaId);
                LoadCloudFields(MCurSchemaId);
                LoadSampleData();
            }
        }

        private void LoadSchemaFromCloud(string schemaid)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("schemaId", schemaid);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/get", @params, OnRespondLoadSchema);
        }

        private void OnRespondLoadSchema(Cjson json)
        {
            try
            {
                json = json.GetJsonObject("data");
                if (json != null)
                {
                    MCurSchema.PkgID = json.GetStr("pkgid");
                    MCurSchema.SchemaID = json.GetStr("schemaid");
                    MCurSchema.SchemaName = json.GetStr("schemaname");
                    MCurSchema.Title = json.GetStr("title");
                    MCurSchema.Description = json.GetStr("description");
                    MCurSchema.Version = json.GetInt("version");
                }
            }
            catch (JSONException ex)
            {
                Clog.V(ex.Message);
            }
        }

        private void LoadCloudFields(string schemaID)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("schemaId", schemaID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldlist", @params,
                OnRespondPkgFieldList);
        }

        private void OnRespondPkgFieldList(Cjson cjson)
        {
            try
            {
                MListFields.Clear();
                var array = cjson.GetArray("data");
                for (var i = 0; i < array.Length(); i++)
                {
                    var pkg = BeanPkgDataField.FromJson(new Cjson(array.GetJSONObject(i)));
                    MListFields.Add(pkg);
                }

                VListBoxField.ItemsSource = MListFields;
                if (MListFields.Count > 0) VListBoxField.SelectedIndex = 0;
            }
            catch (JSONException ex)
            {
                Clog.V(ex.Message);
            }
        }

        private void OnChangeListFieldSelection(object sender, SelectionChangedEventArgs e)
        {
            MCurFieldIdx = VListBoxField.SelectedIndex;
            if (MCurFieldIdx < 0) return;

            MCurField = MListFields[MCurFieldIdx];
            VFieldInfo.DataContext = MCurField;
        }

        private void OnBtnNewField(object sender, RoutedEventArgs e)
        {
            //从云端创建新的
            var field = new BeanPkgDataField
            {
                FieldID = BRAVATIXString.GenUID(),
                SchemaID = MCurSchemaId
            };
            var @params = new BRAVATIXHttpArgs();
            @params.Put("op", 0);
            @params.Put("pkgId", CurPkgID);
            @params.Put("version", CurVersion);
            @params.Put("schemaId", field.SchemaID);
            @params.Put("fieldId", field.FieldID);
            @params.Put("fldname", "新字段");
            HttpAsyncUtils.RequestByPostWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldsave", @params,
                OnRespondNewField);
        }

        private void OnRespondNewField(Cjson json)
        {
            try
            {
                json = json.GetJsonObject("data");
                var field = BeanPkgDataField.FromJson(json);
                MListFields.Add(field);
                VListBoxField.SelectedIndex = VListBoxField.Items.Count - 1;
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(ex.Message, 2);
            }
        }

        private void OnBtnSaveField(object sender, RoutedEventArgs e)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("op", 1);
            @params.Put("schemaId", MCurField.SchemaID);
            @params.Put("fieldId", MCurField.FieldID);
            @params.Put("fldname", MCurField.FieldName);
            @params.Put("fldvalue", MCurField.DefaultVal);
            @params.Put("fldtype", MCurField.FieldType);
            @params.Put("fldtitle", MCurField.FieldTitle);
            @params.Put("fldvalidate", MCurField.FieldValidate);
            @params.Put("fldinput", MCurField.FieldInput);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldsave", @params, OnRespondCommon);
        }

        private void OnBtnRemoveField(object sender, RoutedEventArgs e)
        {
            if (DialogAsk.Yes("删除字段" + MCurSchemaId + "吗"))
            {
                var @params = new BRAVATIXHttpArgs();
                @params.Put("schemaid", MCurSchemaId);
                @params.Put("fieldId", MCurField.FieldID);
                HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/fielddelete", @params,
                    OnRespondCommon);
            }
        }

        private void OnFieldUp_Click(object sender, RoutedEventArgs e)
        {
            if (MCurFieldIdx > 0)
            {
                var n = MCurFieldIdx;
                var field = MListFields[n - 1];
                MListFields[n - 1] = MListFields[n];
                MListFields[n] = field;
                VListBoxField.SelectedIndex = n - 1;
                //cloud change seq
                CloudFieldChangeSeq(MCurField.FieldID, n - 1, field.FieldID, n);
            }
        }

        private void OnFieldDown_Click(object sender, RoutedEventArgs e)
        {
            if (MCurFieldIdx >= 0 && MCurFieldIdx < MListFields.Count - 1)
            {
                var n = MCurFieldIdx;
                var field = MListFields[n + 1];
                MListFields[n + 1] = MListFields[n];
                MListFields[n] = field;
                VListBoxField.SelectedIndex = n + 1;
                CloudFieldChangeSeq(MCurField.FieldID, n + 1, field.FieldID, n);
            }
        }

        private void CloudFieldChangeSeq(string fieldID1, int fieldSeq1, string fieldID2, int fieldSeq2)
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("fieldId1", fieldID1);
            @params.Put("seq1", fieldSeq1);
            @params.Put("fieldId2", fieldID2);
            @params.Put("seq2", fieldSeq2);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldchgseq", @params,
                OnRespondLoadSchema);
        }

        private void LoadSampleData()
        {
            var @params = new BRAVATIXHttpArgs();
            @params.Put("schemaId", MCurSchema.SchemaID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgschema/listsample", @params,
                OnRespondLoadSample);
        }

        private void OnRespondLoadSample(Cjson cjson)
        {
            try
            {
                MListSample.Clear();
                var array = cjson.GetArray("data");
                for (var i = 0; i < array.Length(); i++)
                {
                    var pkg = BeanPkgDataSchemaSample.FromJson(new Cjson(array.GetJSONObject(i)));
                    MListSample.Add(pkg);
                }

                VListBoxSample.ItemsSource = MListSample;
                if (MListSample.Count > 0) VListBoxSample.SelectedIndex = 0;
            }
            catch (JSONException ex)
            {
                Clog.V(ex.Message);
            }
        }

        private void BtnRecordNew_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnRecordSave_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnRecordRemove_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnRecordRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadSampleData();
        }
    }
}
