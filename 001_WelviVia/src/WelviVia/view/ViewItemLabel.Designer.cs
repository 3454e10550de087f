namespace WelviVia.view
{
    partial class ViewItemLabel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.picDown = new System.Windows.Forms.PictureBox();
            this.picUp = new System.Windows.Forms.PictureBox();
            this.picOpen = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.picPreview = new System.Windows.Forms.PictureBox();
            this.panelTitle = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.picImport = new System.Windows.Forms.PictureBox();
            this.picExport = new System.Windows.Forms.PictureBox();
            this.picDescription = new System.Windows.Forms.PictureBox();
            this.picRemove = new System.Windows.Forms.PictureBox();
            this.picCopyTo = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.picDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOpen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.panelTitle.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picImport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picExport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRemove)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCopyTo)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle.Location = new System.Drawing.Point(4, 4);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelTitle.Size = new System.Drawing.Size(639, 28);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "title";
            // 
            // picDown
            // 
            this.picDown.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picDown.Image = global::WelviVia.Properties.Resources.do_down;
            this.picDown.Location = new System.Drawing.Point(6, 108);
            this.picDown.Name = "picDown";
            this.picDown.Size = new System.Drawing.Size(45, 28);
            this.picDown.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDown.TabIndex = 1;
            this.picDown.TabStop = false;
            this.picDown.Click += new System.EventHandler(this.picDown_Click);
            // 
            // picUp
            // 
            this.picUp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picUp.Image = global::WelviVia.Properties.Resources.do_up;
            this.picUp.Location = new System.Drawing.Point(6, 74);
            this.picUp.Name = "picUp";
            this.picUp.Size = new System.Drawing.Size(45, 28);
            this.picUp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picUp.TabIndex = 2;
            this.picUp.TabStop = false;
            this.picUp.Click += new System.EventHandler(this.picUp_Click);
            // 
            // picOpen
            // 
            this.picOpen.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picOpen.Image = global::WelviVia.Properties.Resources.do_open;
            this.picOpen.Location = new System.Drawing.Point(6, 6);
            this.picOpen.Name = "picOpen";
            this.picOpen.Size = new System.Drawing.Size(45, 28);
            this.picOpen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picOpen.TabIndex = 3;
            this.picOpen.TabStop = false;
            this.picOpen.Click += new System.EventHandler(this.picOpen_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(9, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "label2";
            // 
            // picPreview
            // 
            this.picPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picPreview.Location = new System.Drawing.Point(4, 40);
            this.picPreview.Margin = new System.Windows.Forms.Padding(3, 10, 3, 10);
            this.picPreview.Name = "picPreview";
            this.picPreview.Size = new System.Drawing.Size(647, 251);
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picPreview.TabIndex = 4;
            this.picPreview.TabStop = false;
            // 
            // panelTitle
            // 
            this.panelTitle.Controls.Add(this.labelTitle);
            this.panelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitle.Location = new System.Drawing.Point(4, 4);
            this.panelTitle.Name = "panelTitle";
            this.panelTitle.Padding = new System.Windows.Forms.Padding(4);
            this.panelTitle.Size = new System.Drawing.Size(647, 36);
            this.panelTitle.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.picRemove);
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Controls.Add(this.picCopyTo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(651, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(56, 287);
            this.panel1.TabIndex = 6;
            // 
            // picImport
            // 
            this.picImport.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picImport.Image = global::WelviVia.Properties.Resources.pages;
            this.picImport.Location = new System.Drawing.Point(6, 142);
            this.picImport.Name = "picImport";
            this.picImport.Size = new System.Drawing.Size(45, 28);
            this.picImport.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picImport.TabIndex = 4;
            this.picImport.TabStop = false;
            this.picImport.Click += new System.EventHandler(this.picImport_Click);
            // 
            // picExport
            // 
            this.picExport.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picExport.Image = global::WelviVia.Properties.Resources.paste;
            this.picExport.Location = new System.Drawing.Point(6, 176);
            this.picExport.Name = "picExport";
            this.picExport.Size = new System.Drawing.Size(45, 28);
            this.picExport.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picExport.TabIndex = 5;
            this.picExport.TabStop = false;
            this.picExport.Click += new System.EventHandler(this.picExport_Click);
            // 
            // picDescription
            // 
            this.picDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picDescription.Image = global::WelviVia.Properties.Resources.bkgon;
            this.picDescription.Location = new System.Drawing.Point(6, 40);
            this.picDescription.Name = "picDescription";
            this.picDescription.Size = new System.Drawing.Size(45, 28);
            this.picDescription.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDescription.TabIndex = 6;
            this.picDescription.TabStop = false;
            this.picDescription.Click += new System.EventHandler(this.picDescription_Click);
            // 
            // picRemove
            // 
            this.picRemove.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picRemove.Image = global::WelviVia.Properties.Resources.删除;
            this.picRemove.Location = new System.Drawing.Point(6, 254);
            this.picRemove.Name = "picRemove";
            this.picRemove.Size = new System.Drawing.Size(45, 28);
            this.picRemove.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picRemove.TabIndex = 8;
            this.picRemove.TabStop = false;
            this.picRemove.Click += new System.EventHandler(this.picRemove_Click);
            // 
            // picCopyTo
            // 
            this.picCopyTo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picCopyTo.Image = global::WelviVia.Properties.Resources.模板;
            this.picCopyTo.Location = new System.Drawing.Point(6, 220);
            this.picCopyTo.Name = "picCopyTo";
            this.picCopyTo.Size = new System.Drawing.Size(45, 28);
            this.picCopyTo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picCopyTo.TabIndex = 7;
            this.picCopyTo.TabStop = false;
            this.picCopyTo.Click += new System.EventHandler(this.picCopyTo_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.picOpen);
            this.flowLayoutPanel1.Controls.Add(this.picDescription);
            this.flowLayoutPanel1.Controls.Add(this.picUp);
            this.flowLayoutPanel1.Controls.Add(this.picDown);
            this.flowLayoutPanel1.Controls.Add(this.picImport);
            this.flowLayoutPanel1.Controls.Add(this.picExport);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(56, 214);
            this.flowLayoutPanel1.TabIndex = 7;
            // 
            // ViewItemLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.picPreview);
            this.Controls.Add(this.panelTitle);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Name = "ViewItemLabel";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.Size = new System.Drawing.Size(711, 295);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewItemLabel_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.picDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOpen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.panelTitle.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picImport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picExport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRemove)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCopyTo)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label labelTitle;
        public System.Windows.Forms.PictureBox picDown;
        public System.Windows.Forms.PictureBox picUp;
        public System.Windows.Forms.PictureBox picOpen;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.PictureBox picPreview;
        private System.Windows.Forms.Panel panelTitle;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.PictureBox picExport;
        public System.Windows.Forms.PictureBox picImport;
        public System.Windows.Forms.PictureBox picDescription;
        public System.Windows.Forms.PictureBox picRemove;
        public System.Windows.Forms.PictureBox picCopyTo;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
