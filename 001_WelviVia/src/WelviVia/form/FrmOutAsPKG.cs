/*
 * Edits the entities of one fixed local package and picks where package data comes from. Entities
 * are read from local storage into listPkgEntity, and listBoxEntity shows the same items in the
 * same order, so every handler uses listBoxEntity.SelectedIndex as an index into listPkgEntity and
 * both lists must be changed together. Each entity shows and saves only its first condition and
 * first template. A local/cloud mode, the local package folder and the chosen cloud package are
 * kept in the "PKG" section of the IMJini settings. Fetching a cloud package clears the local
 * folder and then runs a chain of server requests: type JSON, then the model list, then one XML
 * file per model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WelviVia.dialog;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.core;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.form
{
    public partial class FrmOutAsPKG : Form
    {
        /// <summary>
        /// Every local entity operation (load, create, save) uses this package ID and
        /// _curPKGVersion, so the form only ever edits this one package.
        /// </summary>
        private const string _curPKGID = "999999";
        private const string _curPKGName = "我的对接包";
        private const int _curPKGVersion = 1;
        /// <summary>
        /// Read only by btnUseCurrent_Click to fill the template ID; while it is null that button
        /// does nothing.
        /// </summary>
        public LabelModel srcLabelModel = null;
        /// <summary>
        /// Kept in step with listBoxEntity.Items by index; see the overview.
        /// </summary>
        private List<BeanPkgEntity> listPkgEntity = new List<BeanPkgEntity>();
        /// <summary>
        /// 1 means local source, 2 means cloud; the settings default of 0 is shown as local and
        /// becomes 1 once the local radio button's CheckedChanged fires.
        /// </summary>
        private int m_pkgmode;
        private String m_localPkgPath;
        private String m_localPkgId;
        private String m_localPkgName;
        private String m_pkgId;
        private String m_pkgName;
        private String m_pkgVersion;
        static List<String> keylist;
        private String m_userid;
        public FrmOutAsPKG()
        {
            InitializeComponent();
            // A 0-wide, 1-high header with flat buttons and fixed sizing hides the tab strip, so
            // the source page only changes through showPkgFrom.
            tabControlPkgFrom.ItemSize = new Size(0, 1);
            tabControlPkgFrom.Appearance = TabAppearance.FlatButtons;
            tabControlPkgFrom.SizeMode = TabSizeMode.Fixed;
        }

        private void FrmOutAsPKG_Load(object sender, EventArgs e)
        {
            IMJini ini = IMJini.GetInstance();
            // Reads the stored mode, local folder and cloud selection; the folder defaults to a
            // "pkg" folder under the application's startup path.
            m_pkgmode = ini.GetInt("PKG", "PKGMODE", 0);

            String defaultpath = Application.StartupPath + "\\pkg";
            m_localPkgPath = ini.GetString("PKG", "PKGPATH", defaultpath);
            m_localPkgId = ini.GetString("PKG", "PKGID", "");
            m_localPkgName = ini.GetString("PKG", "PKGNAME", "");
            m_pkgId = ini.GetString("PKG", "CLOUDID", "");
            m_pkgName = ini.GetString("PKG", "CLOUDNAME", "");
            m_pkgVersion = ini.GetString("PKG", "CLOUDVERSION", "");

            textPkgPath.Text = m_localPkgPath;
            textCloudId.Text = m_pkgId;
            textCloudName.Text = m_pkgName;
            textCloudVersion.Text = m_pkgVersion;
            // Called last so the radio buttons and page match m_pkgmode. Setting Checked here can
            // raise CheckedChanged, which saves the mode again.
            showPkgFrom();
        }
        private void FrmOutAsPKG_Shown(object sender, EventArgs e)
        {
            // Loads the entity list once the form is first shown by simulating the button click.
            this.btnLoadList.PerformClick();
        }
        private void btnSelDir_Click(object sender, EventArgs e)
        {
            if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // Updates the field and the text box together and saves the folder at once, so the
                // next Load starts from it.
                this.m_localPkgPath = textPkgPath.Text = this.folderBrowserDialog1.SelectedPath;
                IMJini ini = IMJini.GetInstance();
                ini.PutString("PKG", "PKGPATH", this.m_localPkgPath).Commit();
            }
        }
        private void btnGeneratePKG_Click(object sender, EventArgs e)
        {
            PkgGenerator.generatePKG(_curPKGID, _curPKGVersion, m_localPkgPath);
        }

        private void listBoxEntity_Click(object sender, EventArgs e)
        {
            // With no selection the first entity is shown; with an empty list, index 0 equals
            // Count and the method returns without touching the fields.
            int index = listBoxEntity.SelectedIndex;
            if (index < 0)
            {
                index = 0;
            }
            if (index >= this.listBoxEntity.Items.Count)
            {
                return;
            }

            BeanPkgEntity pkgEntity = listPkgEntity[index];
            textEntityID.Text = pkgEntity.EntityId;
            textEntityName.Text = pkgEntity.EntityName;

            BeanPkgEntityCondition pkgEntityCondition = new BeanPkgEntityCondition();
            List<BeanPkgEntityCondition> listEntityCondition = pkgEntityCondition.getList(pkgEntity.EntityId);
            // Only the first stored condition is shown; with none, the condition fields are
            // cleared so values from the previously selected entity do not remain.
            if (listEntityCondition != null && listEntityCondition.Count > 0)
            {
                BeanPkgEntityCondition item = listEntityCondition[0];
                textConditionId.Text = item.ID;
                cmbConditionKey1.Text = item.Key1;
                textConditionVal1.Text = item.Value1;
                textConditionKey2.Text = item.Key2;
                textConditionVal2.Text = item.Value2;
            }
            else
            {
                textConditionId.Text = "";
                cmbConditionKey1.Text = "";
                textConditionVal1.Text = "";
                textConditionKey2.Text = "";
                textConditionVal2.Text = "";
            }

            BeanPkgEntityModel pkgEntityModel = new BeanPkgEntityModel();
            List<BeanPkgEntityModel> listEntityModel = pkgEntityModel.getList(pkgEntity.EntityId);
            // Same rule for templates: the first one fills the fields, and none clears them.
            if (listEntityModel != null && listEntityModel.Count > 0)
            {
                BeanPkgEntityModel item = listEntityModel[0];
                textEntityModelID.Text = item.ModelID;
                textEntityModelPath.Text = item.LabelPath;
                textEntityLabelID.Text = item.LabelID;
            }
            else
            {
                textEntityModelID.Text = "";
                textEntityModelPath.Text = "";
                textEntityLabelID.Text = "";
            }
        }

        private void btnLoadList_Click(object sender, EventArgs e)
        {
            BeanPkgEntity pkgEntity = new BeanPkgEntity();
            // Both collections are rebuilt from scratch so their indexes stay aligned with the
            // rows returned.
            listPkgEntity.Clear();
            DataRowCollection rows = pkgEntity.GetList(_curPKGID, _curPKGVersion);
            if (rows != null)
            {
                foreach (DataRow row in rows)
                {
                    // Each row must have EntityID and EntityName columns; the package ID and
                    // version come from the constants, not from the row.
                    listPkgEntity.Add(new BeanPkgEntity { EntityId = row["EntityID"].ToString(), EntityName = row["EntityName"].ToString(), PkgID = _curPKGID, Version = _curPKGVersion });
                }
            }
            listBoxEntity.Items.Clear();
            for (int i = 0; i < listPkgEntity.Count; i++)
            {
                BeanPkgEntity item = listPkgEntity[i];
                // The visible text is name then ID in brackets, e.g. name "Box" and ID "a1" give
                // "Box(a1)".
                String itemStr = item.EntityName + "(" + item.EntityId + ")";
                listBoxEntity.Items.Add(itemStr);
            }
        }
        private void btnNewEntity_Click(object sender, EventArgs e)
        {
            BeanPkgEntity pkgEntity = new BeanPkgEntity();
            // The new entity gets a generated ID and is stored right away, before it appears in
            // the list.
            pkgEntity.EntityId = BRAVATIXString.GenUID();
            pkgEntity.PkgID = _curPKGID;
            pkgEntity.Version = _curPKGVersion;
            pkgEntity.LocalSave();
            listPkgEntity.Add(pkgEntity);

            String itemStr = pkgEntity.EntityName + "(" + pkgEntity.EntityId + ")";
            listBoxEntity.Items.Add(itemStr);
            // Selects the new last item; the detail fields are only filled by the Click handler,
            // so they are not refreshed here.
            listBoxEntity.SelectedIndex = this.listBoxEntity.Items.Count - 1;
            BRAVATIXToast.Show("新建了一个实体", 2);
        }

        private void btnDeleteEntity_Click(object sender, EventArgs e)
        {
            if (this.listBoxEntity.SelectedIndex < 0)
            {
                BRAVATIXToast.Show("未选定实体", 2);
                return;
            }
            int index = this.listBoxEntity.SelectedIndex;
            BeanPkgEntity pkgEntity = listPkgEntity[index];
            if (DialogAsk.Yes("要删除实体：" + pkgEntity.EntityId + "吗？"))
            {
                // The entry is removed from both lists at the same index before the stored record
                // is deleted, keeping the indexes aligned.
                this.listBoxEntity.Items.RemoveAt(index);
                listPkgEntity.RemoveAt(index);
                pkgEntity.LocalDelete();
                // Selection stays at the same position, or moves back one when the last item was
                // removed. With 3 items and index 2 removed, Count is 2, so index 1 is selected.
                // Removing the only item sets -1, which clears the selection.
                if (index < this.listBoxEntity.Items.Count)
                {
                    this.listBoxEntity.SelectedIndex = index;
                }
                else
                {
                    this.listBoxEntity.SelectedIndex = index - 1;
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (listBoxEntity.SelectedIndex < 0)
            {
                return;
            }

            BeanPkgEntity pkgEntity = listPkgEntity[listBoxEntity.SelectedIndex];
            // The ID comes from the text box, so editing it changes the key that later condition
            // and template lookups use for this entity.
            pkgEntity.EntityId = textEntityID.Text;
            pkgEntity.EntityName = textEntityName.Text;
            pkgEntity.LocalSave();
            BRAVATIXToast.Show("实体已经保存", 2);
        }

        private void btnUseCurrent_Click(object sender, EventArgs e)
        {
            if (this.srcLabelModel != null)
            {
                this.textEntityLabelID.Text = this.srcLabelModel.ModelId;
            }
        }

        private void btnSaveCondition_Click(object sender, EventArgs e)
        {
            if (listBoxEntity.SelectedIndex < 0)
            {
                return;
            }

            BeanPkgEntity pkgEntity = listPkgEntity[listBoxEntity.SelectedIndex];
            BeanPkgEntityCondition pkgEntityCondition = new BeanPkgEntityCondition();
            List<BeanPkgEntityCondition> listEntityCondition = pkgEntityCondition.getList(pkgEntity.EntityId);
            // Creates a condition linked to the entity when none exists; otherwise it overwrites
            // the first one found, so an entity keeps only one editable condition.
            if (listEntityCondition == null || listEntityCondition.Count == 0)
            {
                pkgEntityCondition.EntityID = pkgEntity.EntityId;
                pkgEntityCondition.Key1 = cmbConditionKey1.Text;
                pkgEntityCondition.Value1 = textConditionVal1.Text;
                pkgEntityCondition.Key2 = textConditionKey2.Text;
                pkgEntityCondition.Value2 = textConditionVal2.Text;
                pkgEntityCondition.Add();
            }
            else
            {
                pkgEntityCondition = listEntityCondition[0];
                pkgEntityCondition.Key1 = cmbConditionKey1.Text;
                pkgEntityCondition.Value1 = textConditionVal1.Text;
                pkgEntityCondition.Key2 = textConditionKey2.Text;
                pkgEntityCondition.Value2 = textConditionVal2.Text;
                pkgEntityCondition.Update();
            }
        }

        private void btnSaveModel_Click(object sender, EventArgs e)
        {
            if (listBoxEntity.SelectedIndex < 0)
            {
                return;
            }

            BeanPkgEntity pkgEntity = listPkgEntity[listBoxEntity.SelectedIndex];
            BeanPkgEntityModel pkgEntityModel = new BeanPkgEntityModel();
            List<BeanPkgEntityModel> listEntityModel = pkgEntityModel.getList(pkgEntity.EntityId);
            // A new template gets a generated ModelID; an existing template keeps its ModelID and
            // has its other fields replaced from the text boxes.
            if (listEntityModel == null || listEntityModel.Count == 0)
            {
                pkgEntityModel.EntityID = pkgEntity.EntityId;
                pkgEntityModel.ModelID = BRAVATIXString.GenUID();
                pkgEntityModel.ModelName = "AAAA";
                pkgEntityModel.LabelID = textEntityLabelID.Text;
                pkgEntityModel.LabelPath = textEntityModelPath.Text;
                pkgEntityModel.LabelContent = textEntityModelContent.Text;
                pkgEntityModel.LocalAdd();
            }
            else
            {
                pkgEntityModel = listEntityModel[0];
                pkgEntityModel.EntityID = pkgEntity.EntityId;
                pkgEntityModel.ModelName = "AAAA";
                pkgEntityModel.LabelID = textEntityLabelID.Text;
                pkgEntityModel.LabelPath = textEntityModelPath.Text;
                pkgEntityModel.LabelContent = textEntityModelContent.Text;
                pkgEntityModel.LocalUpdate();
            }
        }

        /// <summary>
        /// Switching buttons raises CheckedChanged on both the button being cleared and the one
        /// being set, so userChangePkgMode runs twice; both runs give the same mode.
        /// </summary>
        private void radioButtonCloud_CheckedChanged(object sender, EventArgs e)
        {
            userChangePkgMode();
        }

        private void radioButtonLocal_CheckedChanged(object sender, EventArgs e)
        {
            userChangePkgMode();
        }

        private void radioButtonEmbed_CheckedChanged(object sender, EventArgs e)
        {
            userChangePkgMode();
        }
        private void userChangePkgMode()
        {
            // Any state other than local checked counts as cloud, so this never stores 0.
            if (this.radioButtonLocal.Checked)
            {
                this.m_pkgmode = 1;
            }
            else
            {
                this.m_pkgmode = 2;
            }
            IMJini ini = IMJini.GetInstance();
            // The mode is saved before the view is updated; showPkgFrom may set Checked again, but
            // a button that is already checked raises no further event, so the call chain ends.
            ini.PutInt("PKG", "PKGMODE", this.m_pkgmode).Commit();
            this.showPkgFrom();
        }
        private void showPkgFrom()
        {
            if (this.m_pkgmode == 2)
            {
                // For cloud the radio button is set before the page; for local the page is set
                // first. In both cases the page and the button end up matching m_pkgmode.
                this.radioButtonCloud.Checked = true;
                this.tabControlPkgFrom.SelectedTab = this.tabPageCloud;
            }
            else
            {
                this.tabControlPkgFrom.SelectedTab = this.tabPageLocal;
                this.radioButtonLocal.Checked = true;
            }
        }
        private void btnSelectCloudPkg_Click(object sender, EventArgs e)
        {
            FrmSelectCloudPkg frm = new FrmSelectCloudPkg();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // Takes the package chosen in the dialog only on OK; all three values are written
                // to the settings and committed together.
                m_pkgId = frm.selectPkgId;
                m_pkgName = frm.selectPkgName;
                m_pkgVersion = frm.selectPkgVersion;
                textCloudId.Text = m_pkgId;
                textCloudName.Text = m_pkgName;
                textCloudVersion.Text = m_pkgVersion;
                IMJini ini = IMJini.GetInstance();
                ini.PutString("PKG", "CLOUDID", m_pkgId);
                ini.PutString("PKG", "CLOUDNAME", m_pkgName);
                ini.PutString("PKG", "CLOUDVERSION", m_pkgVersion);
                ini.Commit();
            }
        }

        private void btnDnldCloudPkg_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first, because continuing deletes the local package folder.
            if (!DialogAsk.Yes("要生成对接包" + m_pkgId + "吗，\n确定吗？"))
            {
                return;
            }

            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pid", m_pkgId);
            args.Put("version", m_pkgVersion);
            args.Put("userId", "");
            // Synchronous POST with the package ID and version; the "data" string of the reply is
            // written as pkgdescription.json.
            String retStr = HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkg/getpkginfo", args);
            Cjson resjson = new Cjson(retStr);
            try
            {
                String desPath = this.m_localPkgPath;
                String jsonArray = resjson.GetStr("data");
                // Must run before the description is saved: it deletes and recreates the folder,
                // so a file written earlier would be removed.
                doBuildPkgProject();
                BRAVATIXFile.SaveStringToFile(desPath + "\\pkgdescription.json", jsonArray);
            }
            catch (Exception)
            {

            }
        }

        private void myOnResponsGetTpeJson(Cjson json)
        {
            try
            {
                String desPath = this.m_localPkgPath;
                String jsonfile = desPath + "\\kmlabeltype.json";
                String jsonArray = json.GetStr("data");
                // Second step of the chain: the type JSON is written, then the model list is
                // requested. If this step throws, the exception is caught and no later step runs.
                File.WriteAllText(jsonfile, jsonArray); // 不带BOM，BRAVATIXPkgInstance 直接解析
                dnldAllXmls();
            }
            catch (Exception)
            {
            }
        }

        private void doBuildPkgProject()
        {
            // Clears any earlier package contents; the folder is recreated at once so later writes
            // have a target.
            BRAVATIXFile.DeleteFilePath(this.m_localPkgPath);
            Directory.CreateDirectory(this.m_localPkgPath);
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pid", m_pkgId);
            args.Put("version", m_pkgVersion);
            args.Put("userId", m_userid);
            // Starts the chain asynchronously; myOnResponsGetTpeJson receives the reply after this
            // method has returned.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkg/gettypejson", args, myOnResponsGetTpeJson);
        }
        private void myOnResponsGetAllXmls(Cjson json)
        {
            try
            {
                // "data" is an array of model ID strings; each is downloaded in turn, and an
                // exception stops the remaining downloads.
                JSONArray jsonArray = json.GetArray("data");
                for (int i = 0; i < jsonArray.Length(); i++)
                {
                    String modelid = jsonArray.GetString(i);
                    dnldOneXml(modelid);
                }
            }
            catch (Exception)
            {
            }
        }

        private void dnldAllXmls()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pid", m_pkgId);
            args.Put("version", m_pkgVersion);
            args.Put("userId", m_userid);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkg/getmodellist", args, myOnResponsGetAllXmls);
        }
        private void dnldOneXml(String modelid)
        {
            String desPath = this.m_localPkgPath;
            // The model ID is used both in the query string and as the file name.
            String http_url0 = BRAVATIXConfig.HttpServerUrl + "/pkg/dnldModelFile?modelid=" + modelid;
            String _savePath0 = desPath + "\\" + modelid + ".xml";
            String baseFull = Path.GetFullPath(desPath + "\\");
            String saveFull = Path.GetFullPath(_savePath0);
            // The full save path must begin with the full folder path plus a separator. With
            // folder C:\app\pkg, the ID "a" gives C:\app\pkg\a.xml and is downloaded. The ID
            // "..\b" resolves to C:\app\b.xml, does not match, and is skipped.
            if (!saveFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            HttpSyncUtils.DnldFileFromUrl(_savePath0, http_url0);
        }

        private void btnUsePkg_Click(object sender, EventArgs e)
        {
            // 使用包在主窗口的快捷打印页
            Global.G_mainView.ChangeToPkgUseViewModel();
            // The form closes only after the main view has been switched.
            this.Close();
        }
    }
}
