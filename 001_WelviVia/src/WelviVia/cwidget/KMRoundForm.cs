/*
 * Gives a pop-up window the configured pop-up background and clips it to a rounded rectangle. Each
 * resize in the normal state rebuilds the clip from the window's full outer size. When the window
 * is minimised or maximised the clip is dropped, so it behaves like a plain rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using WelviVia.gl;

namespace WelviVia.cwidget
{
    public partial class KMRoundForm : Form
    {
        public KMRoundForm()
        {
            InitializeComponent();
            BackColor = BRAVATIXConfig.kmcolorPopWndBkg;
        }

        private void KMRoundForm_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal)
            {
                SetWindowRegion();
            }
            else
            {
                Region = null; //让窗体正常最小化
            }
        }

        public void SetWindowRegion()
        {
            GraphicsPath FormPath;
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            FormPath = GetRoundedRectPath(rect, 40);
            Region = new Region(FormPath);
            FormPath.Dispose();
        }

        private GraphicsPath GetRoundedRectPath(Rectangle rect, int radius)
        {
            // The radius argument is used directly as the arc box size, so 40 gives corners drawn
            // in a 40 by 40 box, a curve of radius 20.
            int diameter = radius;
            Rectangle arcRect = new Rectangle(rect.Location, new Size(diameter, diameter));
            GraphicsPath path = new GraphicsPath();
            //左上角
            path.AddArc(arcRect, 180, 90);
            // The arcs go clockwise, each sweeping 90 degrees, and moving the box's X and then Y
            // walks it to each corner while the path joins them with straight edges.
            arcRect.X = rect.Right - diameter;
            //右上角
            path.AddArc(arcRect, 270, 90);
            arcRect.Y = rect.Bottom - diameter;
            //右下交
            path.AddArc(arcRect, 0, 90);
            arcRect.X = rect.Left;
            //左下角
            path.AddArc(arcRect, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
