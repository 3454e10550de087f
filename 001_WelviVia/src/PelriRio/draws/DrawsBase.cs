/*
 * Base class for drawable items: it turns a size in millimetres into print pixels, at least 1
 * each, and holds the data, background setting and output bitmap. Subclasses override BuildBitmap
 * to fill originBmp.
 */
using System;
using System.Drawing;
using PelriRio.Utils;

namespace PelriRio.draws
{
    public class DrawsBase
    {
        protected float m_width;

        protected float m_height;

        protected int bkgColor;

        public string m_data;

        /// <summary>
        /// Shared by every instance; DrawsBarcode1D reads it to choose text rendering settings.
        /// </summary>
        public static bool ForPrint;

        protected float o_width;

        protected float o_height;

        public Bitmap originBmp;

        public DrawsBase(int bkgcolor, float dpi, float width, float height)
        {
            // Sets the print DPI used by all later conversions, which is why it happens before the
            // sizes are converted. A dpi of 0 keeps the current setting.
            if (dpi != 0f)
            {
                UnitConvert.SetCurPrintDPI(dpi);
            }
            o_width = width;
            o_height = height;
            m_width = Math.Max(1f, (float)UnitConvert.MM2PrintPX(width));
            m_height = Math.Max(1f, (float)UnitConvert.MM2PrintPX(height));
            bkgColor = bkgcolor;
        }

        public DrawsBase(int bkgcolor, float dpi, float width, float height, string data) : this(bkgcolor, dpi, width, height)
        {
            m_data = data;
        }

        public virtual void BuildBitmap()
        {
        }
    }
}
