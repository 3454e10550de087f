namespace WelviVia.cwidget
{
    partial class SlidePluzz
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
            this.components = new System.ComponentModel.Container();
            this.pictureBkg = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureSlider = new System.Windows.Forms.PictureBox();
            this.pictureSliderBkg = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureFloat = new System.Windows.Forms.PictureBox();
            this.pictureTarget = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBkg)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureSliderBkg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureFloat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTarget)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pictureBkg
            // 
            this.pictureBkg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBkg.Location = new System.Drawing.Point(0, 0);
            this.pictureBkg.Margin = new System.Windows.Forms.Padding(20);
            this.pictureBkg.Name = "pictureBkg";
            this.pictureBkg.Size = new System.Drawing.Size(518, 457);
            this.pictureBkg.TabIndex = 0;
            this.pictureBkg.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureSlider);
            this.panel1.Controls.Add(this.pictureSliderBkg);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 457);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(518, 132);
            this.panel1.TabIndex = 1;
            // 
            // pictureSlider
            // 
            this.pictureSlider.Location = new System.Drawing.Point(3, 3);
            this.pictureSlider.Name = "pictureSlider";
            this.pictureSlider.Size = new System.Drawing.Size(60, 61);
            this.pictureSlider.TabIndex = 2;
            this.pictureSlider.TabStop = false;
            this.pictureSlider.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureSlider_MouseDown);
            this.pictureSlider.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureSlider_MouseMove);
            this.pictureSlider.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureSlider_MouseUp);
            // 
            // pictureSliderBkg
            // 
            this.pictureSliderBkg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureSliderBkg.Location = new System.Drawing.Point(0, 0);
            this.pictureSliderBkg.Margin = new System.Windows.Forms.Padding(20);
            this.pictureSliderBkg.Name = "pictureSliderBkg";
            this.pictureSliderBkg.Size = new System.Drawing.Size(518, 67);
            this.pictureSliderBkg.TabIndex = 1;
            this.pictureSliderBkg.TabStop = false;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Location = new System.Drawing.Point(0, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(518, 65);
            this.label1.TabIndex = 0;
            this.label1.Text = "请向右滑动滑块验证";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureFloat
            // 
            this.pictureFloat.Location = new System.Drawing.Point(3, 156);
            this.pictureFloat.Name = "pictureFloat";
            this.pictureFloat.Size = new System.Drawing.Size(60, 61);
            this.pictureFloat.TabIndex = 3;
            this.pictureFloat.TabStop = false;
            // 
            // pictureTarget
            // 
            this.pictureTarget.Location = new System.Drawing.Point(344, 156);
            this.pictureTarget.Name = "pictureTarget";
            this.pictureTarget.Size = new System.Drawing.Size(60, 61);
            this.pictureTarget.TabIndex = 4;
            this.pictureTarget.TabStop = false;
            // 
            // SlidePluzz
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Controls.Add(this.pictureTarget);
            this.Controls.Add(this.pictureFloat);
            this.Controls.Add(this.pictureBkg);
            this.Controls.Add(this.panel1);
            this.Name = "SlidePluzz";
            this.Size = new System.Drawing.Size(518, 589);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBkg)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureSliderBkg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureFloat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTarget)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pictureBkg;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureSlider;
        private System.Windows.Forms.PictureBox pictureSliderBkg;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureFloat;
        private System.Windows.Forms.PictureBox pictureTarget;
    }
}
