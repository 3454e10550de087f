namespace WelviVia.form
{
	// Token: 0x02000138 RID: 312
	public partial class FrmTemplateDetail : global::System.Windows.Forms.Form
	{
		// Token: 0x060008E8 RID: 2280 RVA: 0x0005652F File Offset: 0x0005472F
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Token: 0x060008E9 RID: 2281 RVA: 0x00056548 File Offset: 0x00054748
		private void InitializeComponent()
		{
			this.btn_New = new global::System.Windows.Forms.Button();
			this.btnReturn = new global::System.Windows.Forms.Button();
			this.picImage = new global::System.Windows.Forms.PictureBox();
			this.tabControl1 = new global::System.Windows.Forms.TabControl();
			this.tabPageBkg = new global::System.Windows.Forms.TabPage();
			this.picBkg = new global::System.Windows.Forms.PictureBox();
			this.tabPagePreview = new global::System.Windows.Forms.TabPage();
			this.roundPanel1 = new global::WelviVia.cwidget.KMRoundPanel();
			this.tv_id = new global::System.Windows.Forms.Label();
			this.tv_ean13 = new global::System.Windows.Forms.Label();
			this.label1 = new global::System.Windows.Forms.Label();
			this.tv_notes = new global::System.Windows.Forms.Label();
			this.label2 = new global::System.Windows.Forms.Label();
			this.tv_material = new global::System.Windows.Forms.Label();
			this.label3 = new global::System.Windows.Forms.Label();
			this.label4 = new global::System.Windows.Forms.Label();
			this.tv_application = new global::System.Windows.Forms.Label();
			this.tv_name = new global::System.Windows.Forms.Label();
			this.tv_printer = new global::System.Windows.Forms.Label();
			this.tv_spec = new global::System.Windows.Forms.Label();
			this.tv_gaptype = new global::System.Windows.Forms.Label();
			this.tv_direction = new global::System.Windows.Forms.Label();
			this.label15 = new global::System.Windows.Forms.Label();
			this.tv_tail = new global::System.Windows.Forms.Label();
			this.label14 = new global::System.Windows.Forms.Label();
			this.label9 = new global::System.Windows.Forms.Label();
			this.label13 = new global::System.Windows.Forms.Label();
			this.label10 = new global::System.Windows.Forms.Label();
			this.label12 = new global::System.Windows.Forms.Label();
			this.label11 = new global::System.Windows.Forms.Label();
			((global::System.ComponentModel.ISupportInitialize)this.picImage).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPageBkg.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)this.picBkg).BeginInit();
			this.tabPagePreview.SuspendLayout();
			this.roundPanel1.SuspendLayout();
			base.SuspendLayout();
			this.btn_New.Location = new global::System.Drawing.Point(673, 742);
			this.btn_New.Name = "btn_New";
			this.btn_New.Size = new global::System.Drawing.Size(109, 48);
			this.btn_New.TabIndex = 4;
			this.btn_New.Text = "创建标签";
			this.btn_New.UseVisualStyleBackColor = true;
			this.btn_New.Click += new global::System.EventHandler(this.btn_New_Click);
			this.btnReturn.Location = new global::System.Drawing.Point(27, 758);
			this.btnReturn.Name = "btnReturn";
			this.btnReturn.Size = new global::System.Drawing.Size(109, 48);
			this.btnReturn.TabIndex = 5;
			this.btnReturn.Text = "返回";
			this.btnReturn.UseVisualStyleBackColor = true;
			this.btnReturn.Click += new global::System.EventHandler(this.btnReturn_Click);
			this.picImage.BackColor = global::System.Drawing.Color.Wheat;
			this.picImage.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.picImage.Location = new global::System.Drawing.Point(3, 3);
			this.picImage.Margin = new global::System.Windows.Forms.Padding(30, 3, 30, 3);
			this.picImage.Name = "picImage";
			this.picImage.Size = new global::System.Drawing.Size(751, 220);
			this.picImage.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picImage.TabIndex = 10;
			this.picImage.TabStop = false;
			this.tabControl1.Controls.Add(this.tabPageBkg);
			this.tabControl1.Controls.Add(this.tabPagePreview);
			this.tabControl1.Location = new global::System.Drawing.Point(26, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new global::System.Drawing.Size(765, 258);
			this.tabControl1.TabIndex = 27;
			this.tabPageBkg.Controls.Add(this.picBkg);
			this.tabPageBkg.Location = new global::System.Drawing.Point(4, 28);
			this.tabPageBkg.Name = "tabPageBkg";
			this.tabPageBkg.Padding = new global::System.Windows.Forms.Padding(3);
			this.tabPageBkg.Size = new global::System.Drawing.Size(757, 226);
			this.tabPageBkg.TabIndex = 1;
			this.tabPageBkg.Text = "底图";
			this.tabPageBkg.UseVisualStyleBackColor = true;
			this.picBkg.BackColor = global::System.Drawing.Color.Beige;
			this.picBkg.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.picBkg.Location = new global::System.Drawing.Point(3, 3);
			this.picBkg.Name = "picBkg";
			this.picBkg.Size = new global::System.Drawing.Size(751, 220);
			this.picBkg.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picBkg.TabIndex = 12;
			this.picBkg.TabStop = false;
			this.tabPagePreview.Controls.Add(this.picImage);
			this.tabPagePreview.Location = new global::System.Drawing.Point(4, 28);
			this.tabPagePreview.Name = "tabPagePreview";
			this.tabPagePreview.Padding = new global::System.Windows.Forms.Padding(3);
			this.tabPagePreview.Size = new global::System.Drawing.Size(757, 226);
			this.tabPagePreview.TabIndex = 0;
			this.tabPagePreview.Text = "效果图";
			this.tabPagePreview.UseVisualStyleBackColor = true;
			this.roundPanel1.Back = global::System.Drawing.Color.Silver;
			this.roundPanel1.BackColor = global::System.Drawing.SystemColors.Window;
			this.roundPanel1.Controls.Add(this.tv_id);
			this.roundPanel1.Controls.Add(this.tv_ean13);
			this.roundPanel1.Controls.Add(this.label1);
			this.roundPanel1.Controls.Add(this.tv_notes);
			this.roundPanel1.Controls.Add(this.label2);
			this.roundPanel1.Controls.Add(this.tv_material);
			this.roundPanel1.Controls.Add(this.label3);
			this.roundPanel1.Controls.Add(this.label4);
			this.roundPanel1.Controls.Add(this.tv_application);
			this.roundPanel1.Controls.Add(this.tv_name);
			this.roundPanel1.Controls.Add(this.tv_printer);
			this.roundPanel1.Controls.Add(this.tv_spec);
			this.roundPanel1.Controls.Add(this.tv_gaptype);
			this.roundPanel1.Controls.Add(this.tv_direction);
			this.roundPanel1.Controls.Add(this.label15);
			this.roundPanel1.Controls.Add(this.tv_tail);
			this.roundPanel1.Controls.Add(this.label14);
			this.roundPanel1.Controls.Add(this.label9);
			this.roundPanel1.Controls.Add(this.label13);
			this.roundPanel1.Controls.Add(this.label10);
			this.roundPanel1.Controls.Add(this.label12);
			this.roundPanel1.Controls.Add(this.label11);
			this.roundPanel1.Location = new global::System.Drawing.Point(27, 276);
			this.roundPanel1.MatrixRound = 30;
			this.roundPanel1.Name = "roundPanel1";
			this.roundPanel1.Size = new global::System.Drawing.Size(765, 460);
			this.roundPanel1.TabIndex = 25;
			this.tv_id.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_id.Location = new global::System.Drawing.Point(139, 243);
			this.tv_id.Name = "tv_id";
			this.tv_id.Size = new global::System.Drawing.Size(380, 24);
			this.tv_id.TabIndex = 21;
			this.tv_id.Text = "label19";
			this.tv_ean13.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_ean13.Location = new global::System.Drawing.Point(139, 394);
			this.tv_ean13.Name = "tv_ean13";
			this.tv_ean13.Size = new global::System.Drawing.Size(380, 34);
			this.tv_ean13.TabIndex = 24;
			this.tv_ean13.Text = "label22";
			this.label1.AutoSize = true;
			this.label1.BackColor = global::System.Drawing.Color.Transparent;
			this.label1.Location = new global::System.Drawing.Point(41, 45);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(80, 18);
			this.label1.TabIndex = 0;
			this.label1.Text = "标签名称";
			this.tv_notes.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_notes.Location = new global::System.Drawing.Point(139, 308);
			this.tv_notes.Name = "tv_notes";
			this.tv_notes.Size = new global::System.Drawing.Size(380, 65);
			this.tv_notes.TabIndex = 23;
			this.tv_notes.Text = "label21";
			this.label2.AutoSize = true;
			this.label2.BackColor = global::System.Drawing.Color.Transparent;
			this.label2.Location = new global::System.Drawing.Point(41, 78);
			this.label2.Name = "label2";
			this.label2.Size = new global::System.Drawing.Size(80, 18);
			this.label2.TabIndex = 1;
			this.label2.Text = "模板大小";
			this.tv_material.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_material.Location = new global::System.Drawing.Point(139, 276);
			this.tv_material.Name = "tv_material";
			this.tv_material.Size = new global::System.Drawing.Size(380, 24);
			this.tv_material.TabIndex = 22;
			this.tv_material.Text = "label20";
			this.label3.AutoSize = true;
			this.label3.BackColor = global::System.Drawing.Color.Transparent;
			this.label3.Location = new global::System.Drawing.Point(41, 107);
			this.label3.Name = "label3";
			this.label3.Size = new global::System.Drawing.Size(80, 18);
			this.label3.TabIndex = 2;
			this.label3.Text = "出纸方向";
			this.label4.AutoSize = true;
			this.label4.BackColor = global::System.Drawing.Color.Transparent;
			this.label4.Location = new global::System.Drawing.Point(41, 135);
			this.label4.Name = "label4";
			this.label4.Size = new global::System.Drawing.Size(80, 18);
			this.label4.TabIndex = 3;
			this.label4.Text = "尾巴位置";
			this.tv_application.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_application.Location = new global::System.Drawing.Point(139, 216);
			this.tv_application.Name = "tv_application";
			this.tv_application.Size = new global::System.Drawing.Size(380, 24);
			this.tv_application.TabIndex = 20;
			this.tv_application.Text = "label18";
			this.tv_name.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_name.Location = new global::System.Drawing.Point(139, 45);
			this.tv_name.Name = "tv_name";
			this.tv_name.Size = new global::System.Drawing.Size(380, 24);
			this.tv_name.TabIndex = 6;
			this.tv_name.Text = "label5";
			this.tv_printer.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_printer.Location = new global::System.Drawing.Point(139, 192);
			this.tv_printer.Name = "tv_printer";
			this.tv_printer.Size = new global::System.Drawing.Size(380, 24);
			this.tv_printer.TabIndex = 19;
			this.tv_printer.Text = "label17";
			this.tv_spec.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_spec.Location = new global::System.Drawing.Point(139, 78);
			this.tv_spec.Name = "tv_spec";
			this.tv_spec.Size = new global::System.Drawing.Size(380, 24);
			this.tv_spec.TabIndex = 7;
			this.tv_spec.Text = "label6";
			this.tv_gaptype.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_gaptype.Location = new global::System.Drawing.Point(139, 165);
			this.tv_gaptype.Name = "tv_gaptype";
			this.tv_gaptype.Size = new global::System.Drawing.Size(380, 24);
			this.tv_gaptype.TabIndex = 18;
			this.tv_gaptype.Text = "label16";
			this.tv_direction.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_direction.Location = new global::System.Drawing.Point(139, 107);
			this.tv_direction.Name = "tv_direction";
			this.tv_direction.Size = new global::System.Drawing.Size(380, 24);
			this.tv_direction.TabIndex = 8;
			this.tv_direction.Text = "label7";
			this.label15.AutoSize = true;
			this.label15.BackColor = global::System.Drawing.Color.Transparent;
			this.label15.Location = new global::System.Drawing.Point(41, 394);
			this.label15.Name = "label15";
			this.label15.Size = new global::System.Drawing.Size(53, 18);
			this.label15.TabIndex = 17;
			this.label15.Text = "EAN13";
			this.tv_tail.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
			this.tv_tail.Location = new global::System.Drawing.Point(139, 135);
			this.tv_tail.Name = "tv_tail";
			this.tv_tail.Size = new global::System.Drawing.Size(380, 24);
			this.tv_tail.TabIndex = 9;
			this.tv_tail.Text = "label8";
			this.label14.AutoSize = true;
			this.label14.BackColor = global::System.Drawing.Color.Transparent;
			this.label14.Location = new global::System.Drawing.Point(41, 308);
			this.label14.Name = "label14";
			this.label14.Size = new global::System.Drawing.Size(44, 18);
			this.label14.TabIndex = 16;
			this.label14.Text = "说明";
			this.label9.AutoSize = true;
			this.label9.BackColor = global::System.Drawing.Color.Transparent;
			this.label9.Location = new global::System.Drawing.Point(41, 165);
			this.label9.Name = "label9";
			this.label9.Size = new global::System.Drawing.Size(80, 18);
			this.label9.TabIndex = 11;
			this.label9.Text = "纸张类型";
			this.label13.AutoSize = true;
			this.label13.BackColor = global::System.Drawing.Color.Transparent;
			this.label13.Location = new global::System.Drawing.Point(41, 276);
			this.label13.Name = "label13";
			this.label13.Size = new global::System.Drawing.Size(80, 18);
			this.label13.TabIndex = 15;
			this.label13.Text = "标签材质";
			this.label10.AutoSize = true;
			this.label10.BackColor = global::System.Drawing.Color.Transparent;
			this.label10.Location = new global::System.Drawing.Point(41, 192);
			this.label10.Name = "label10";
			this.label10.Size = new global::System.Drawing.Size(80, 18);
			this.label10.TabIndex = 12;
			this.label10.Text = "适用机型";
			this.label12.AutoSize = true;
			this.label12.BackColor = global::System.Drawing.Color.Transparent;
			this.label12.Location = new global::System.Drawing.Point(41, 243);
			this.label12.Name = "label12";
			this.label12.Size = new global::System.Drawing.Size(80, 18);
			this.label12.TabIndex = 14;
			this.label12.Text = "内部编号";
			this.label11.AutoSize = true;
			this.label11.BackColor = global::System.Drawing.Color.Transparent;
			this.label11.Location = new global::System.Drawing.Point(41, 216);
			this.label11.Name = "label11";
			this.label11.Size = new global::System.Drawing.Size(80, 18);
			this.label11.TabIndex = 13;
			this.label11.Text = "所属行业";
			this.BackColor = global::System.Drawing.SystemColors.Window;
			base.ClientSize = new global::System.Drawing.Size(831, 828);
			base.Controls.Add(this.tabControl1);
			base.Controls.Add(this.roundPanel1);
			base.Controls.Add(this.btnReturn);
			base.Controls.Add(this.btn_New);
			base.Name = "FrmTemplateDetail";
			base.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Show;
			base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			base.Load += new global::System.EventHandler(this.FrmTemplate_Load);
			((global::System.ComponentModel.ISupportInitialize)this.picImage).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabPageBkg.ResumeLayout(false);
			((global::System.ComponentModel.ISupportInitialize)this.picBkg).EndInit();
			this.tabPagePreview.ResumeLayout(false);
			this.roundPanel1.ResumeLayout(false);
			this.roundPanel1.PerformLayout();
			base.ResumeLayout(false);
		}

		// Token: 0x040009AF RID: 2479
		private global::System.ComponentModel.IContainer components = null;

		// Token: 0x040009B0 RID: 2480
		private global::System.Windows.Forms.Label label1;

		// Token: 0x040009B1 RID: 2481
		private global::System.Windows.Forms.Label label2;

		// Token: 0x040009B2 RID: 2482
		private global::System.Windows.Forms.Label label3;

		// Token: 0x040009B3 RID: 2483
		private global::System.Windows.Forms.Label label4;

		// Token: 0x040009B6 RID: 2486
		private global::System.Windows.Forms.Button btn_New;

		// Token: 0x040009B7 RID: 2487
		private global::System.Windows.Forms.Button btnReturn;

		// Token: 0x040009B8 RID: 2488
		private global::System.Windows.Forms.Label tv_name;

		// Token: 0x040009B9 RID: 2489
		private global::System.Windows.Forms.Label tv_spec;

		// Token: 0x040009BA RID: 2490
		private global::System.Windows.Forms.Label tv_direction;

		// Token: 0x040009BB RID: 2491
		private global::System.Windows.Forms.Label tv_tail;

		// Token: 0x040009BC RID: 2492
		private global::System.Windows.Forms.PictureBox picImage;

		// Token: 0x040009BD RID: 2493
		private global::System.Windows.Forms.Label label9;

		// Token: 0x040009BE RID: 2494
		private global::System.Windows.Forms.Label label10;

		// Token: 0x040009BF RID: 2495
		private global::System.Windows.Forms.Label label11;

		// Token: 0x040009C0 RID: 2496
		private global::System.Windows.Forms.Label label12;

		// Token: 0x040009C1 RID: 2497
		private global::System.Windows.Forms.Label label13;

		// Token: 0x040009C2 RID: 2498
		private global::System.Windows.Forms.Label label14;

		// Token: 0x040009C3 RID: 2499
		private global::System.Windows.Forms.Label label15;

		// Token: 0x040009C4 RID: 2500
		private global::System.Windows.Forms.Label tv_gaptype;

		// Token: 0x040009C5 RID: 2501
		private global::System.Windows.Forms.Label tv_printer;

		// Token: 0x040009C6 RID: 2502
		private global::System.Windows.Forms.Label tv_application;

		// Token: 0x040009C7 RID: 2503
		private global::System.Windows.Forms.Label tv_id;

		// Token: 0x040009C8 RID: 2504
		private global::System.Windows.Forms.Label tv_material;

		// Token: 0x040009C9 RID: 2505
		private global::System.Windows.Forms.Label tv_notes;

		// Token: 0x040009CA RID: 2506
		private global::System.Windows.Forms.Label tv_ean13;

		// Token: 0x040009CB RID: 2507
		private global::WelviVia.cwidget.KMRoundPanel roundPanel1;

		// Token: 0x040009CC RID: 2508
		private global::System.Windows.Forms.TabControl tabControl1;

		// Token: 0x040009CD RID: 2509
		private global::System.Windows.Forms.TabPage tabPagePreview;

		// Token: 0x040009CE RID: 2510
		private global::System.Windows.Forms.TabPage tabPageBkg;

		// Token: 0x040009CF RID: 2511
		private global::System.Windows.Forms.PictureBox picBkg;
	}
}
