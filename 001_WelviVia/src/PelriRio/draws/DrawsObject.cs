/*
 * Renders m_data as bold black text at the top-left of a bitmap at least 10 x 10 pixels; an empty
 * m_data leaves the new bitmap blank.
 */
using System.Drawing;

namespace PelriRio.draws
{
    internal class DrawsObject : DrawsBase
    {
        /// <summary>
        /// Uses the base constructor without data and sets m_data afterwards.
        /// </summary>
        public DrawsObject(int bkgColor, float dpi, float width, float height, string data) :
            base(bkgColor, dpi, width, height)
        {
            m_data = data;
        }

        public override void BuildBitmap()
        {
            base.BuildBitmap();
            // Sizes below 10 px are raised to 10; text beyond the bitmap edge is cut off.
            if (m_width < 10) m_width = 10;
            if (m_height < 10) m_height = 10;

            originBmp = new Bitmap((int)m_width, (int)m_height);

            if (!string.IsNullOrEmpty(m_data))
            {
                var g = Graphics.FromImage(originBmp);

                // The font size is fixed at 20 whatever the bitmap size.
                var font = new Font("黑体", 20,
                    FontStyle.Bold);
                g.DrawString(m_data, font,
                    Brushes.Black, new PointF(0, 0));
                font.Dispose();
                g.Dispose();
            }
        }
    }
}
