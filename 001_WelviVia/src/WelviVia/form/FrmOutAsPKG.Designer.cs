namespace WelviVia.form
{
    partial class FrmOutAsPKG
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnSaveAsSystem = new System.Windows.Forms.Button();
            this.listBoxEntity = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label13 = new System.Windows.Forms.Label();
            this.textConditionId = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.btnSaveCondition = new System.Windows.Forms.Button();
            this.textConditionVal1 = new System.Windows.Forms.TextBox();
            this.textConditionVal2 = new System.Windows.Forms.TextBox();
            this.textConditionKey2 = new System.Windows.Forms.TextBox();
            this.cmbConditionKey1 = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.textEntityModelContent = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.textEntityModelID = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.btnSaveModel = new System.Windows.Forms.Button();
            this.textEntityModelPath = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textEntityLabelID = new System.Windows.Forms.TextBox();
            this.btnUseCurrent = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textEntityName = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.textEntityID = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnLoadList = new System.Windows.Forms.Button();
            this.btnNewEntity = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnDeleteEntity = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonCloud = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tabControlPkgFrom = new System.Windows.Forms.TabControl();
            this.tabPageLocal = new System.Windows.Forms.TabPage();
            this.tabPageCloud = new System.Windows.Forms.TabPage();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.textCloudVersion = new System.Windows.Forms.TextBox();
            this.textCloudName = new System.Windows.Forms.TextBox();
            this.btnDnldCloudPkg = new System.Windows.Forms.Button();
            this.btnSelectCloudPkg = new System.Windows.Forms.Button();
            this.textCloudId = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.radioButtonLocal = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.textPkgPath = new System.Windows.Forms.TextBox();
            this.btnGeneratePKG = new System.Windows.Forms.Button();
            this.btnSelDir = new System.Windows.Forms.Button();
            this.btnUsePkg = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabControlPkgFrom.SuspendLayout();
            this.tabPageLocal.SuspendLayout();
            this.tabPageCloud.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(50, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 18);
            this.label2.TabIndex = 1;
            this.label2.Text = "KEY字段";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(343, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(44, 18);
            this.label3.TabIndex = 2;
            this.label3.Text = "取值";
            // 
            // btnSaveAsSystem
            // 
            this.btnSaveAsSystem.Location = new System.Drawing.Point(902, 795);
            this.btnSaveAsSystem.Name = "btnSaveAsSystem";
            this.btnSaveAsSystem.Size = new System.Drawing.Size(104, 41);
            this.btnSaveAsSystem.TabIndex = 4;
            this.btnSaveAsSystem.Text = "作为缺省";
            this.btnSaveAsSystem.UseVisualStyleBackColor = true;
            // 
            // listBoxEntity
            // 
            this.listBoxEntity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxEntity.FormattingEnabled = true;
            this.listBoxEntity.ItemHeight = 18;
            this.listBoxEntity.Location = new System.Drawing.Point(3, 24);
            this.listBoxEntity.Name = "listBoxEntity";
            this.listBoxEntity.Size = new System.Drawing.Size(800, 176);
            this.listBoxEntity.TabIndex = 7;
            this.listBoxEntity.Click += new System.EventHandler(this.listBoxEntity_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tabControl1);
            this.groupBox1.Controls.Add(this.textEntityName);
            this.groupBox1.Controls.Add(this.btnSave);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.textEntityID);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Location = new System.Drawing.Point(32, 361);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(931, 417);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "实体";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tabControl1.Location = new System.Drawing.Point(3, 73);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(925, 341);
            this.tabControl1.TabIndex = 19;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label13);
            this.tabPage1.Controls.Add(this.textConditionId);
            this.tabPage1.Controls.Add(this.label10);
            this.tabPage1.Controls.Add(this.btnSaveCondition);
            this.tabPage1.Controls.Add(this.textConditionVal1);
            this.tabPage1.Controls.Add(this.textConditionVal2);
            this.tabPage1.Controls.Add(this.textConditionKey2);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.cmbConditionKey1);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Location = new System.Drawing.Point(4, 28);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(917, 309);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "条件";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(127, 79);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(278, 18);
            this.label13.TabIndex = 17;
            this.label13.Text = "需要填写该实体中字段的取值条件";
            // 
            // textConditionId
            // 
            this.textConditionId.Location = new System.Drawing.Point(130, 18);
            this.textConditionId.Name = "textConditionId";
            this.textConditionId.ReadOnly = true;
            this.textConditionId.Size = new System.Drawing.Size(316, 28);
            this.textConditionId.TabIndex = 16;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(62, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(62, 18);
            this.label10.TabIndex = 15;
            this.label10.Text = "条件ID";
            // 
            // btnSaveCondition
            // 
            this.btnSaveCondition.Location = new System.Drawing.Point(798, 18);
            this.btnSaveCondition.Name = "btnSaveCondition";
            this.btnSaveCondition.Size = new System.Drawing.Size(104, 41);
            this.btnSaveCondition.TabIndex = 13;
            this.btnSaveCondition.Text = "保存条件";
            this.btnSaveCondition.UseVisualStyleBackColor = true;
            this.btnSaveCondition.Click += new System.EventHandler(this.btnSaveCondition_Click);
            // 
            // textConditionVal1
            // 
            this.textConditionVal1.Location = new System.Drawing.Point(396, 112);
            this.textConditionVal1.Name = "textConditionVal1";
            this.textConditionVal1.Size = new System.Drawing.Size(253, 28);
            this.textConditionVal1.TabIndex = 7;
            // 
            // textConditionVal2
            // 
            this.textConditionVal2.Location = new System.Drawing.Point(396, 146);
            this.textConditionVal2.Name = "textConditionVal2";
            this.textConditionVal2.Size = new System.Drawing.Size(253, 28);
            this.textConditionVal2.TabIndex = 10;
            // 
            // textConditionKey2
            // 
            this.textConditionKey2.Location = new System.Drawing.Point(127, 146);
            this.textConditionKey2.Name = "textConditionKey2";
            this.textConditionKey2.Size = new System.Drawing.Size(210, 28);
            this.textConditionKey2.TabIndex = 12;
            // 
            // cmbConditionKey1
            // 
            this.cmbConditionKey1.FormattingEnabled = true;
            this.cmbConditionKey1.Items.AddRange(new object[] {
            "Type",
            "CodeType",
            "PrintType",
            "ResourceType",
            "LabelType"});
            this.cmbConditionKey1.Location = new System.Drawing.Point(127, 109);
            this.cmbConditionKey1.Name = "cmbConditionKey1";
            this.cmbConditionKey1.Size = new System.Drawing.Size(210, 26);
            this.cmbConditionKey1.TabIndex = 8;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(77, 146);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 18);
            this.label6.TabIndex = 11;
            this.label6.Text = "字段";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(343, 146);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 18);
            this.label5.TabIndex = 9;
            this.label5.Text = "取值";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.textEntityModelContent);
            this.tabPage2.Controls.Add(this.label12);
            this.tabPage2.Controls.Add(this.textEntityModelID);
            this.tabPage2.Controls.Add(this.label11);
            this.tabPage2.Controls.Add(this.btnSaveModel);
            this.tabPage2.Controls.Add(this.textEntityModelPath);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.textEntityLabelID);
            this.tabPage2.Controls.Add(this.btnUseCurrent);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Location = new System.Drawing.Point(4, 28);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(917, 309);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "模板";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // textEntityModelContent
            // 
            this.textEntityModelContent.Location = new System.Drawing.Point(125, 109);
            this.textEntityModelContent.Multiline = true;
            this.textEntityModelContent.Name = "textEntityModelContent";
            this.textEntityModelContent.Size = new System.Drawing.Size(634, 150);
            this.textEntityModelContent.TabIndex = 18;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(39, 109);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(80, 18);
            this.label12.TabIndex = 19;
            this.label12.Text = "模板内容";
            // 
            // textEntityModelID
            // 
            this.textEntityModelID.Location = new System.Drawing.Point(125, 9);
            this.textEntityModelID.Name = "textEntityModelID";
            this.textEntityModelID.ReadOnly = true;
            this.textEntityModelID.Size = new System.Drawing.Size(402, 28);
            this.textEntityModelID.TabIndex = 17;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(21, 12);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(98, 18);
            this.label11.TabIndex = 16;
            this.label11.Text = "对接模板ID";
            // 
            // btnSaveModel
            // 
            this.btnSaveModel.Location = new System.Drawing.Point(618, 265);
            this.btnSaveModel.Name = "btnSaveModel";
            this.btnSaveModel.Size = new System.Drawing.Size(141, 41);
            this.btnSaveModel.TabIndex = 15;
            this.btnSaveModel.Text = "保存模板";
            this.btnSaveModel.UseVisualStyleBackColor = true;
            this.btnSaveModel.Click += new System.EventHandler(this.btnSaveModel_Click);
            // 
            // textEntityModelPath
            // 
            this.textEntityModelPath.Location = new System.Drawing.Point(125, 75);
            this.textEntityModelPath.Name = "textEntityModelPath";
            this.textEntityModelPath.Size = new System.Drawing.Size(634, 28);
            this.textEntityModelPath.TabIndex = 6;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(39, 75);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 18);
            this.label7.TabIndex = 13;
            this.label7.Text = "模板文件";
            // 
            // textEntityLabelID
            // 
            this.textEntityLabelID.Location = new System.Drawing.Point(125, 43);
            this.textEntityLabelID.Name = "textEntityLabelID";
            this.textEntityLabelID.Size = new System.Drawing.Size(402, 28);
            this.textEntityLabelID.TabIndex = 14;
            // 
            // btnUseCurrent
            // 
            this.btnUseCurrent.Location = new System.Drawing.Point(618, 14);
            this.btnUseCurrent.Name = "btnUseCurrent";
            this.btnUseCurrent.Size = new System.Drawing.Size(141, 41);
            this.btnUseCurrent.TabIndex = 11;
            this.btnUseCurrent.Text = "使用当前模板";
            this.btnUseCurrent.UseVisualStyleBackColor = true;
            this.btnUseCurrent.Click += new System.EventHandler(this.btnUseCurrent_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(57, 43);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 18);
            this.label4.TabIndex = 3;
            this.label4.Text = "模板ID";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.pictureBox1);
            this.tabPage3.Location = new System.Drawing.Point(4, 28);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(917, 309);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(34, 15);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(789, 275);
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // textEntityName
            // 
            this.textEntityName.Location = new System.Drawing.Point(451, 27);
            this.textEntityName.Name = "textEntityName";
            this.textEntityName.Size = new System.Drawing.Size(345, 28);
            this.textEntityName.TabIndex = 18;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(802, 22);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(123, 41);
            this.btnSave.TabIndex = 9;
            this.btnSave.Text = "保存实体";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(400, 27);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(44, 18);
            this.label9.TabIndex = 17;
            this.label9.Text = "名称";
            // 
            // textEntityID
            // 
            this.textEntityID.Location = new System.Drawing.Point(134, 27);
            this.textEntityID.Name = "textEntityID";
            this.textEntityID.Size = new System.Drawing.Size(260, 28);
            this.textEntityID.TabIndex = 16;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(51, 30);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(62, 18);
            this.label8.TabIndex = 15;
            this.label8.Text = "实体ID";
            // 
            // btnLoadList
            // 
            this.btnLoadList.Location = new System.Drawing.Point(3, 3);
            this.btnLoadList.Name = "btnLoadList";
            this.btnLoadList.Size = new System.Drawing.Size(118, 41);
            this.btnLoadList.TabIndex = 11;
            this.btnLoadList.Text = "装入列表";
            this.btnLoadList.UseVisualStyleBackColor = true;
            this.btnLoadList.Click += new System.EventHandler(this.btnLoadList_Click);
            // 
            // btnNewEntity
            // 
            this.btnNewEntity.Location = new System.Drawing.Point(3, 132);
            this.btnNewEntity.Name = "btnNewEntity";
            this.btnNewEntity.Size = new System.Drawing.Size(122, 41);
            this.btnNewEntity.TabIndex = 12;
            this.btnNewEntity.Text = "新增实体";
            this.btnNewEntity.UseVisualStyleBackColor = true;
            this.btnNewEntity.Click += new System.EventHandler(this.btnNewEntity_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnDeleteEntity);
            this.panel1.Controls.Add(this.btnLoadList);
            this.panel1.Controls.Add(this.btnNewEntity);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(803, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(125, 176);
            this.panel1.TabIndex = 13;
            // 
            // btnDeleteEntity
            // 
            this.btnDeleteEntity.Location = new System.Drawing.Point(3, 50);
            this.btnDeleteEntity.Name = "btnDeleteEntity";
            this.btnDeleteEntity.Size = new System.Drawing.Size(122, 41);
            this.btnDeleteEntity.TabIndex = 13;
            this.btnDeleteEntity.Text = "删除实体";
            this.btnDeleteEntity.UseVisualStyleBackColor = true;
            this.btnDeleteEntity.Click += new System.EventHandler(this.btnDeleteEntity_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.listBoxEntity);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Location = new System.Drawing.Point(29, 152);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(931, 203);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "项目实体列表";
            // 
            // radioButtonCloud
            // 
            this.radioButtonCloud.AutoSize = true;
            this.radioButtonCloud.Location = new System.Drawing.Point(6, 70);
            this.radioButtonCloud.Name = "radioButtonCloud";
            this.radioButtonCloud.Size = new System.Drawing.Size(69, 22);
            this.radioButtonCloud.TabIndex = 16;
            this.radioButtonCloud.TabStop = true;
            this.radioButtonCloud.Text = "云端";
            this.radioButtonCloud.UseVisualStyleBackColor = true;
            this.radioButtonCloud.CheckedChanged += new System.EventHandler(this.radioButtonCloud_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.tabControlPkgFrom);
            this.groupBox3.Controls.Add(this.panel3);
            this.groupBox3.Location = new System.Drawing.Point(29, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(931, 125);
            this.groupBox3.TabIndex = 17;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "对接包选择";
            // 
            // tabControlPkgFrom
            // 
            this.tabControlPkgFrom.Alignment = System.Windows.Forms.TabAlignment.Right;
            this.tabControlPkgFrom.Controls.Add(this.tabPageLocal);
            this.tabControlPkgFrom.Controls.Add(this.tabPageCloud);
            this.tabControlPkgFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPkgFrom.Location = new System.Drawing.Point(97, 24);
            this.tabControlPkgFrom.Multiline = true;
            this.tabControlPkgFrom.Name = "tabControlPkgFrom";
            this.tabControlPkgFrom.SelectedIndex = 0;
            this.tabControlPkgFrom.Size = new System.Drawing.Size(831, 98);
            this.tabControlPkgFrom.TabIndex = 20;
            // 
            // tabPageLocal
            // 
            this.tabPageLocal.Controls.Add(this.label1);
            this.tabPageLocal.Controls.Add(this.textPkgPath);
            this.tabPageLocal.Controls.Add(this.btnGeneratePKG);
            this.tabPageLocal.Controls.Add(this.btnSelDir);
            this.tabPageLocal.Location = new System.Drawing.Point(4, 4);
            this.tabPageLocal.Name = "tabPageLocal";
            this.tabPageLocal.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLocal.Size = new System.Drawing.Size(775, 90);
            this.tabPageLocal.TabIndex = 0;
            this.tabPageLocal.Text = "本地";
            this.tabPageLocal.UseVisualStyleBackColor = true;
            // 
            // tabPageCloud
            // 
            this.tabPageCloud.Controls.Add(this.label16);
            this.tabPageCloud.Controls.Add(this.label15);
            this.tabPageCloud.Controls.Add(this.textCloudVersion);
            this.tabPageCloud.Controls.Add(this.textCloudName);
            this.tabPageCloud.Controls.Add(this.btnDnldCloudPkg);
            this.tabPageCloud.Controls.Add(this.btnSelectCloudPkg);
            this.tabPageCloud.Controls.Add(this.textCloudId);
            this.tabPageCloud.Controls.Add(this.label14);
            this.tabPageCloud.Location = new System.Drawing.Point(4, 4);
            this.tabPageCloud.Name = "tabPageCloud";
            this.tabPageCloud.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCloud.Size = new System.Drawing.Size(775, 90);
            this.tabPageCloud.TabIndex = 1;
            this.tabPageCloud.Text = "云端";
            this.tabPageCloud.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(50, 53);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(44, 18);
            this.label16.TabIndex = 17;
            this.label16.Text = "版本";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(392, 13);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(44, 18);
            this.label15.TabIndex = 16;
            this.label15.Text = "版本";
            // 
            // textCloudVersion
            // 
            this.textCloudVersion.Location = new System.Drawing.Point(442, 10);
            this.textCloudVersion.Name = "textCloudVersion";
            this.textCloudVersion.ReadOnly = true;
            this.textCloudVersion.Size = new System.Drawing.Size(229, 28);
            this.textCloudVersion.TabIndex = 15;
            // 
            // textCloudName
            // 
            this.textCloudName.Location = new System.Drawing.Point(100, 50);
            this.textCloudName.Name = "textCloudName";
            this.textCloudName.Size = new System.Drawing.Size(571, 28);
            this.textCloudName.TabIndex = 14;
            // 
            // btnDnldCloudPkg
            // 
            this.btnDnldCloudPkg.Location = new System.Drawing.Point(701, 50);
            this.btnDnldCloudPkg.Name = "btnDnldCloudPkg";
            this.btnDnldCloudPkg.Size = new System.Drawing.Size(118, 41);
            this.btnDnldCloudPkg.TabIndex = 13;
            this.btnDnldCloudPkg.Text = "下载本地";
            this.btnDnldCloudPkg.UseVisualStyleBackColor = true;
            this.btnDnldCloudPkg.Click += new System.EventHandler(this.btnDnldCloudPkg_Click);
            // 
            // btnSelectCloudPkg
            // 
            this.btnSelectCloudPkg.Location = new System.Drawing.Point(701, 6);
            this.btnSelectCloudPkg.Name = "btnSelectCloudPkg";
            this.btnSelectCloudPkg.Size = new System.Drawing.Size(118, 41);
            this.btnSelectCloudPkg.TabIndex = 12;
            this.btnSelectCloudPkg.Text = "选择";
            this.btnSelectCloudPkg.UseVisualStyleBackColor = true;
            this.btnSelectCloudPkg.Click += new System.EventHandler(this.btnSelectCloudPkg_Click);
            // 
            // textCloudId
            // 
            this.textCloudId.Location = new System.Drawing.Point(100, 13);
            this.textCloudId.Name = "textCloudId";
            this.textCloudId.ReadOnly = true;
            this.textCloudId.Size = new System.Drawing.Size(286, 28);
            this.textCloudId.TabIndex = 1;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(14, 13);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(80, 18);
            this.label14.TabIndex = 0;
            this.label14.Text = "对接项目";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.radioButtonCloud);
            this.panel3.Controls.Add(this.radioButtonLocal);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(3, 24);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(94, 98);
            this.panel3.TabIndex = 19;
            // 
            // radioButtonLocal
            // 
            this.radioButtonLocal.AutoSize = true;
            this.radioButtonLocal.Location = new System.Drawing.Point(7, 42);
            this.radioButtonLocal.Name = "radioButtonLocal";
            this.radioButtonLocal.Size = new System.Drawing.Size(69, 22);
            this.radioButtonLocal.TabIndex = 17;
            this.radioButtonLocal.TabStop = true;
            this.radioButtonLocal.Text = "本地";
            this.radioButtonLocal.UseVisualStyleBackColor = true;
            this.radioButtonLocal.CheckedChanged += new System.EventHandler(this.radioButtonLocal_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 18);
            this.label1.TabIndex = 7;
            this.label1.Text = "路径";
            // 
            // textPkgPath
            // 
            this.textPkgPath.Location = new System.Drawing.Point(56, 10);
            this.textPkgPath.Name = "textPkgPath";
            this.textPkgPath.Size = new System.Drawing.Size(506, 28);
            this.textPkgPath.TabIndex = 9;
            // 
            // btnGeneratePKG
            // 
            this.btnGeneratePKG.Location = new System.Drawing.Point(678, 3);
            this.btnGeneratePKG.Name = "btnGeneratePKG";
            this.btnGeneratePKG.Size = new System.Drawing.Size(69, 41);
            this.btnGeneratePKG.TabIndex = 10;
            this.btnGeneratePKG.Text = "生成";
            this.btnGeneratePKG.UseVisualStyleBackColor = true;
            // 
            // btnSelDir
            // 
            this.btnSelDir.Location = new System.Drawing.Point(584, 3);
            this.btnSelDir.Name = "btnSelDir";
            this.btnSelDir.Size = new System.Drawing.Size(88, 41);
            this.btnSelDir.TabIndex = 8;
            this.btnSelDir.Text = "选择";
            this.btnSelDir.UseVisualStyleBackColor = true;
            // 
            // btnUsePkg
            // 
            this.btnUsePkg.Location = new System.Drawing.Point(1004, 27);
            this.btnUsePkg.Name = "btnUsePkg";
            this.btnUsePkg.Size = new System.Drawing.Size(127, 60);
            this.btnUsePkg.TabIndex = 18;
            this.btnUsePkg.Text = "使用";
            this.btnUsePkg.UseVisualStyleBackColor = true;
            this.btnUsePkg.Click += new System.EventHandler(this.btnUsePkg_Click);
            // 
            // FrmOutAsPKG
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1163, 848);
            this.Controls.Add(this.btnUsePkg);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSaveAsSystem);
            this.Name = "FrmOutAsPKG";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "对接包管理";
            this.Load += new System.EventHandler(this.FrmOutAsPKG_Load);
            this.Shown += new System.EventHandler(this.FrmOutAsPKG_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.tabControlPkgFrom.ResumeLayout(false);
            this.tabPageLocal.ResumeLayout(false);
            this.tabPageLocal.PerformLayout();
            this.tabPageCloud.ResumeLayout(false);
            this.tabPageCloud.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnSaveAsSystem;
        private System.Windows.Forms.ListBox listBoxEntity;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbConditionKey1;
        private System.Windows.Forms.TextBox textConditionVal1;
        private System.Windows.Forms.TextBox textEntityModelPath;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TextBox textConditionKey2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textConditionVal2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textEntityLabelID;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnUseCurrent;
        private System.Windows.Forms.TextBox textEntityName;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textEntityID;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button btnSaveCondition;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button btnSaveModel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnLoadList;
        private System.Windows.Forms.Button btnNewEntity;
        private System.Windows.Forms.TextBox textConditionId;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textEntityModelID;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textEntityModelContent;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btnDeleteEntity;
        private System.Windows.Forms.RadioButton radioButtonCloud;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioButtonLocal;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TabControl tabControlPkgFrom;
        private System.Windows.Forms.TabPage tabPageLocal;
        private System.Windows.Forms.TabPage tabPageCloud;
        private System.Windows.Forms.Button btnSelectCloudPkg;
        private System.Windows.Forms.TextBox textCloudId;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btnDnldCloudPkg;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox textCloudVersion;
        private System.Windows.Forms.TextBox textCloudName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textPkgPath;
        private System.Windows.Forms.Button btnGeneratePKG;
        private System.Windows.Forms.Button btnSelDir;
        private System.Windows.Forms.Button btnUsePkg;
    }
}
