/*
 * After the base build, raises the width and height to at least 10 each and allocates a new bitmap
 * of that size, with nothing drawn on it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelriRio.draws
{
    /// <summary>
    /// 热感区DRAW--未实现
    /// </summary>
    internal class DrawsHotspot : DrawsBase
    {
        public DrawsHotspot(int bkgColor, float dpi, float width, float height, string data) : base(bkgColor, dpi, width, height)
        {

        }


        public override void BuildBitmap()
        {
            base.BuildBitmap();
            if (m_width < 10)
                m_width = 10;
            if (m_height < 10)
                m_height = 10;
            originBmp = new Bitmap((int)m_width, (int)m_height);
        }
    }
}
