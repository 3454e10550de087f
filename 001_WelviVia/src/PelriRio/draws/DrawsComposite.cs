/*
 * Renders a group element by drawing its members onto one bitmap. After the base build the size is
 * raised to at least 10 by 10. Each id in members is looked up in m_lb, rebuilt, and its rotated
 * bitmap is drawn at its left and top, converted with UnitConvert.MM2PrintPX.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PelriRio.Utils;

namespace PelriRio.draws
{
    internal class DrawsComposite : DrawsBase
    {
        public core.LabelModel m_lb;
        public List<string> members;

        public DrawsComposite(int bkgColor, float dpi, float width, float height) : base(bkgColor, dpi, width, height)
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
            Graphics graphics = Graphics.FromImage(originBmp);

            // m_lb and members must be set first. Ids that find no element are skipped, and later
            // members are drawn over earlier ones.
            foreach(var elementid in members)
            {
                core.ElementBase ib = m_lb.InnerElementFindById (elementid);
                if(ib != null)
                {
                    ib.BuildBitmap(false);
                    float DrawLeft = UnitConvert.MM2PrintPX(ib.ElementLeft);
                    float DrawTop = UnitConvert.MM2PrintPX(ib.ElementTop);

                    graphics.DrawImage(ib.GetRotatedBmp(), (int)DrawLeft, (int)DrawTop);
                }
            }
            graphics.Dispose();
        }
    }
}
