/*
 * A WinForms PictureBox that draws its image with nearest-neighbour interpolation, so scaled
 * pixels keep hard edges instead of being smoothed.
 */
namespace WelviVia.cwidget {
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;


    class KMPictureBox : PictureBox {

        InterpolationMode m_InterpolationMode = InterpolationMode.NearestNeighbor;

        public KMPictureBox() {           
        }


        void InitializeComponent() {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The mode is set before base.OnPaint, which draws the scaled image with the Graphics
        /// object it is given.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe) {
            pe.Graphics.InterpolationMode = m_InterpolationMode;
            base.OnPaint(pe);
        }
    }
}
