namespace WelviVia.form
{
	// Token: 0x0200014A RID: 330
	public partial class FrmSelectCloudPkg : global::System.Windows.Forms.Form
	{
		// Token: 0x06000A75 RID: 2677 RVA: 0x00066A62 File Offset: 0x00064C62
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Token: 0x06000A76 RID: 2678 RVA: 0x00066A7C File Offset: 0x00064C7C
		private void InitializeComponent()
		{
			this.btnGetList = new global::System.Windows.Forms.Button();
			this.listView1 = new global::System.Windows.Forms.ListView();
			this.columnHeader1 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new global::System.Windows.Forms.ColumnHeader();
			this.btnOK = new global::System.Windows.Forms.Button();
			this.panel1 = new global::System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			base.SuspendLayout();
			this.btnGetList.Location = new global::System.Drawing.Point(12, 12);
			this.btnGetList.Name = "btnGetList";
			this.btnGetList.Size = new global::System.Drawing.Size(107, 61);
			this.btnGetList.TabIndex = 0;
			this.btnGetList.Text = "刷新";
			this.btnGetList.UseVisualStyleBackColor = true;
			this.btnGetList.Click += new global::System.EventHandler(this.btnGetList_Click);
			this.listView1.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[]
			{
				this.columnHeader1,
				this.columnHeader2,
				this.columnHeader3,
				this.columnHeader4,
				this.columnHeader5
			});
			this.listView1.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new global::System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new global::System.Drawing.Size(901, 700);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = global::System.Windows.Forms.View.Details;
			this.columnHeader1.Text = "项目ID";
			this.columnHeader1.Width = 140;
			this.columnHeader2.Text = "名称";
			this.columnHeader2.Width = 400;
			this.columnHeader3.Text = "版本";
			this.columnHeader4.Text = "修改时间";
			this.columnHeader4.Width = 160;
			this.columnHeader5.Text = "说明";
			this.columnHeader5.Width = 400;
			this.btnOK.Location = new global::System.Drawing.Point(781, 12);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new global::System.Drawing.Size(113, 60);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "确认";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new global::System.EventHandler(this.btnOK_Click);
			this.panel1.Controls.Add(this.btnGetList);
			this.panel1.Controls.Add(this.btnOK);
			this.panel1.Dock = global::System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new global::System.Drawing.Point(0, 618);
			this.panel1.Name = "panel1";
			this.panel1.Size = new global::System.Drawing.Size(901, 82);
			this.panel1.TabIndex = 3;
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(9f, 18f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new global::System.Drawing.Size(901, 700);
			base.Controls.Add(this.panel1);
			base.Controls.Add(this.listView1);
			base.Name = "FrmSelectCloudPkg";
			base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "选取云端对接包";
			base.Load += new global::System.EventHandler(this.FrmSelectCloudPkg_Load);
			this.panel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		// Token: 0x04000A85 RID: 2693
		private global::System.ComponentModel.IContainer components = null;

		// Token: 0x04000A86 RID: 2694
		private global::System.Windows.Forms.Button btnGetList;

		// Token: 0x04000A87 RID: 2695
		private global::System.Windows.Forms.ListView listView1;

		// Token: 0x04000A88 RID: 2696
		private global::System.Windows.Forms.ColumnHeader columnHeader1;

		// Token: 0x04000A89 RID: 2697
		private global::System.Windows.Forms.ColumnHeader columnHeader2;

		// Token: 0x04000A8A RID: 2698
		private global::System.Windows.Forms.ColumnHeader columnHeader3;

		// Token: 0x04000A8B RID: 2699
		private global::System.Windows.Forms.ColumnHeader columnHeader4;

		// Token: 0x04000A8C RID: 2700
		private global::System.Windows.Forms.ColumnHeader columnHeader5;

		// Token: 0x04000A8D RID: 2701
		private global::System.Windows.Forms.Button btnOK;

		// Token: 0x04000A8E RID: 2702
		private global::System.Windows.Forms.Panel panel1;
	}
}
