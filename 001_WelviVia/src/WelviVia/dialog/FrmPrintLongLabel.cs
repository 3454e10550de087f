/*
 * Prints a long label from a picture: the picture is scaled to the printable width of the default
 * printer's paper and printed over as many pages as its length needs.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace WelviVia.dialog
{
    public class FrmPrintLongLabel : Form
    {
        private Image m_image;
        private float m_printedHeight;

        public FrmPrintLongLabel()
        {
            Text = WelviVia.gl.LangUse.Get("T_LongLabel");
            Width = 360;
            Height = 120;
            StartPosition = FormStartPosition.CenterScreen;
            var btn = new Button { Text = WelviVia.gl.LangUse.Get("ImageFile") + "...", Dock = DockStyle.Fill };
            btn.Click += OnChooseAndPrint;
            Controls.Add(btn);
        }

        private void OnChooseAndPrint(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog { Filter = WelviVia.gl.LangUse.Get("ImageFile") + "|*.png;*.bmp;*.jpg;*.jpeg" };
            if (ofd.ShowDialog() != DialogResult.OK)
                return;
            using (m_image = Image.FromFile(ofd.FileName))
            using (var doc = new PrintDocument())
            {
                m_printedHeight = 0;
                doc.PrintPage += PrintPage;
                doc.Print();
            }
            Close();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle area = e.MarginBounds;
            float scale = (float)area.Width / m_image.Width;
            float pageHeight = area.Height / scale;
            var src = new RectangleF(0, m_printedHeight, m_image.Width, Math.Min(pageHeight, m_image.Height - m_printedHeight));
            var dst = new RectangleF(area.Left, area.Top, area.Width, src.Height * scale);
            e.Graphics.DrawImage(m_image, dst, src, GraphicsUnit.Pixel);
            m_printedHeight += src.Height;
            e.HasMorePages = m_printedHeight < m_image.Height;
        }
    }
}
