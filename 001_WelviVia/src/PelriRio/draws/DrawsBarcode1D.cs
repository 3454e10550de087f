/*
 * Renders a one-dimensional barcode into a bitmap sized in print pixels, with optional
 * human-readable text above or below the bars. BuildBitmap clamps the size, maps the stored type
 * number to a ZXing format and encodes the data at its natural size. TransBitMatrix turns the
 * encoded matrix into alternating bar and space run widths, which are then scaled to the bitmap
 * width. Text is added by DrawText and DrawString at print resolution, or by an external helper at
 * a scaled size when the display DPI exceeds the print DPI. EAN-13 takes a separate path through
 * the EAN13 class and gets no text pass here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using PelriRio.Utils;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using WelviVia.libCore.draws;

namespace PelriRio.draws
{

    public class DrawsBarcode1D : DrawsFont
    {
        /// <summary>
        /// Type number in the bar1d_vals scheme, read by Int2BarcodeFormat each time BuildBitmap
        /// runs, so it can be changed between builds.
        /// </summary>
        public int barcodeType;
        /// <summary>
        /// 1 puts the text above the bars, 2 puts it below, and any other value draws no text.
        /// </summary>
        private int textPlace;
        /// <summary>
        /// Gap between text and bars in print pixels, converted from millimetres in the constructor
        /// after the base constructor has set the print DPI.
        /// </summary>
        private int textOffset;
        /// <summary>
        /// 0 centres the text, 1 aligns it left and 2 aligns it right; other values leave it at x =
        /// 0.
        /// </summary>
        private int textAlign;
        /// <summary>
        /// 0 snaps each module to a whole number of pixels and centres the bars; any other value
        /// stretches the modules to fill the whole width.
        /// </summary>
        private int m_autoexpand;
        /// <summary>
        /// Parallel to bar1d_vals: the name at an index belongs to the type number at the same
        /// index, so the two arrays must stay the same length and order.
        /// </summary>
        public static string[] bar1d_names = new string[] { "Auto", "CodaBar", "Code 39", "Code_93", "Code128","EAN8", "EAN13", "ITF", "UPC_A", "UPC_E" };
        public static int[] bar1d_vals = new int[] { 0,1,2,3,4,6,7,8,14,15 };
        public float CurDisplayDPI;
        public float CurPrintDPI;
        private float textHeight;
        /// <summary>
        /// Sum of per-character typographic widths, set in DrawText and used for alignment.
        /// </summary>
        private float textWidth;

        public DrawsBarcode1D(int bkgcolor, float dpi, float width, float height, int textPlace, float textDistance, int textAlign, int autoexpand, string data, float curDisplayDPI) : base(bkgcolor, dpi, width, height)
        {
            m_data = data;
            m_autoexpand = autoexpand;
            this.textPlace = textPlace;
            this.textAlign = textAlign;
            // textDistance is in millimetres, like the width and height passed to the base
            // constructor.
            textOffset = UnitConvert.MM2PrintPX(textDistance);
            CurDisplayDPI = curDisplayDPI;
            CurPrintDPI = dpi;
        }

        public override void BuildBitmap()
        {
            // Resolved again on every build, so a change to barcodeType takes effect on the next
            // call.
            barcodeFormat = Int2BarcodeFormat(barcodeType);

            // Width is limited to 10..3000 print pixels and height to 10..1000, which also bounds
            // the bitmap allocated below.
            if (m_width < 10f)
            {
                m_width = 10f;
            }
            else if (m_width > 3000f)
            {
                m_width = 3000f;
            }
            if (m_height < 10f)
            {
                m_height = 10f;
            }
            else if (m_height > 1000f)
            {
                m_height = 1000f;
            }
            // The blank bitmap is kept when the data is empty or encoding throws, so callers
            // always get a bitmap of the clamped size.
            originBmp = new Bitmap((int)m_width, (int)m_height);
            if (BRAVATIXString.IsNullOrEmpty(m_data))
            {
                return;
            }

            // EAN-13 returns right after its bitmap is copied, so the text settings and DPI branch
            // below do not apply to it.
            if (barcodeFormat == BarcodeFormat.EAN_13)
            {
                Font fontType = LoadFont(1f);
                EAN13 eAN = new EAN13();
                eAN.SetData(m_data, "", fontType.Size, UnitConvert.MM2PrintPX(cellSpace));
                using (Bitmap bitMap = eAN.GetBitmap(fontType, (int)m_width, (int)m_height, this.bkgColor))
                using (Graphics gEAN = Graphics.FromImage(originBmp))
                {
                    gEAN.DrawImage(bitMap, 0, 0);
                }
                return;
            }

            try
            {
                // Asking for a 1x1 size makes ZXing return the symbol at its minimum width, one
                // matrix column per module; the run widths therefore count modules, not pixels.
                var data = TransBitMatrix(new MultiFormatWriter().encode(m_data, barcodeFormat, 1, 1));

                // sum is the total module count of all runs. For example, 95 modules on a 300 px
                // width gives a cellWidth of about 3.16.
                int sum = 0;
                foreach(var p in data)
                {
                    sum += int.Parse(p.ToString());
                }

                var cellWidth = m_width / sum;
                int beginpix = 0;

                // Whole-pixel modules keep every bar the same width. With 300 px and 95 modules,
                // cellWidth becomes 3, the bars use 285 px, and beginpix = 15 / 2 = 7 centres
                // them.
                if (m_autoexpand == 0)
                {
                    cellWidth = (int)cellWidth;
                    // With a width narrower than the module count, one pixel per module is forced
                    // and the bars run past the right edge; beginpix is then kept at 0.
                    if (cellWidth < 1) cellWidth = 1f;
                    beginpix = (int)(m_width - sum * cellWidth)/2;
                    if (beginpix < 0) beginpix = 0;
                }

                using (Graphics gBMP = Graphics.FromImage(originBmp))
                {
                    // bkgColor 0 means a white background; any other value leaves the area
                    // transparent.
                    if (bkgColor == 0)
                    {
                        gBMP.FillRectangle(Brushes.White, 0, 0, (int)m_width, (int)m_height);
                    }else
                    {
                        gBMP.FillRectangle(Brushes.Transparent, 0, 0, (int)m_width, (int)m_height);
                    }
                    float curx = beginpix;
                    for(int i = 0; i< data.Length; i++)
                    {
                        int t = int.Parse(data[i].ToString());
                        // The runs alternate starting with a bar, because TransBitMatrix drops the
                        // leading light run, so even indices are black and odd indices are spaces.
                        if((i % 2) == 0)
                        {
                            gBMP.FillRectangle(Brushes.Black, new RectangleF((int)curx, 0, (int)(t * cellWidth), originBmp.Height));
                        }
                        // curx keeps the fractional position, so with a stretched cellWidth the
                        // rounding error does not build up across bars.
                        curx += t * cellWidth;
                    }
                }


                // At or below print resolution, the text is composed at print size. Otherwise the
                // size, offset and spacing are multiplied by the ratio, so 300 display DPI over
                // 200 print DPI scales everything by 1.5.
                if (CurDisplayDPI <= CurPrintDPI)
                {
                    DrawText(m_width, m_height);
                }
                else
                {
                    float ratioDPI = CurDisplayDPI / CurPrintDPI;
                    Font fontType = LoadFont(ratioDPI);

                    originBmp = WelviVia.libCore.draws.DrawsBarcode1DText.DrawBarcode1DText(m_width* ratioDPI, m_height* ratioDPI, originBmp, m_data, textPlace, textAlign, textOffset* ratioDPI, cellSpace*ratioDPI, fontType, this.bkgColor);
                }
            }
            catch (Exception ex)
            {
                // Encoding failures, such as data the chosen format rejects, are only logged, and
                // whatever is already in originBmp is kept.
                Clog.V(ex.Message);
            }
        }


        /// <summary>
        /// Set at the start of BuildBitmap and read to choose the EAN-13 path.
        /// </summary>
        ZXing.BarcodeFormat barcodeFormat;

        /// <summary>
        /// Builds a new bitmap of the same size, scales the bar image into the part not used by
        /// text, draws the text, then disposes the old originBmp and replaces it.
        /// </summary>
        private void DrawText(float barcodeW, float barcodeH)
        {
            Font fontType = LoadFont(1f);
            Bitmap bitmap = new Bitmap((int)barcodeW, (int)barcodeH, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(bitmap);
            if(this.bkgColor == 0)
            {
                graphics.Clear(Color.White);
            }

            // Only the height of this measurement is used for layout; the width is replaced by the
            // per-character sum below, which matches how DrawString advances.
            SizeF sizeF = graphics.MeasureString(m_data, fontType);
            textHeight = sizeF.Height;
            textWidth = sizeF.Width;

            float realTextWidth = 0f;

            foreach (char c in m_data.ToCharArray())
            {
                SizeF singleWord = graphics.MeasureString(c.ToString(), fontType, 2147483647, StringFormat.GenericTypographic);
                realTextWidth += singleWord.Width;
            }

            textWidth = realTextWidth;



            if (DrawsBarcode1D.ForPrint || DrawsConfig.G_KeepAntiAlias)
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                graphics.TextRenderingHint = (System.Drawing.Text.TextRenderingHint)this.drawmode;
            }
            else
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            Rectangle rectangle;
            // For text above, the bars start at textHeight + textOffset. For text below, they end
            // that far from the bottom. Either way the bar image is stretched vertically to fit
            // the remaining height.
            switch (textPlace)
            {
                case 1:
                    rectangle = new Rectangle(0, (int)(textHeight + textOffset), (int)barcodeW, (int)(barcodeH - textHeight - textOffset));
                    break;
                case 2:
                    rectangle = new Rectangle(0, 0, (int)barcodeW, (int)(barcodeH - textHeight - textOffset));
                    break;
                default:
                    rectangle = new Rectangle(0, 0, (int)barcodeW, (int)barcodeH);
                    break;
            }
            graphics.DrawImage(originBmp, rectangle);
            // Extra spacing comes between characters only. For example, 13 characters with 2 px
            // spacing add 24 px to the text width.
            float betweenWordSpace = (this.m_data.Length - 1) * UnitConvert.MM2PrintPX(cellSpace);
            float x = 0f;
            switch (textAlign)
            {
                case 0:
                    x = (barcodeW - textWidth - betweenWordSpace) / 2f;
                    break;
                case 1:
                    x = 0f;
                    break;
                case 2:
                    x = barcodeW - textWidth - betweenWordSpace;
                    break;
            }

            RectangleF rectangleF;

            // With any textPlace other than 1 or 2, no text is drawn, and the bars fill the whole
            // bitmap.
            switch (textPlace)
            {
                case 1:
                    rectangleF = new RectangleF(x, 0f, sizeF.Width + betweenWordSpace, sizeF.Height);
                    DrawString(fontType, graphics, rectangleF.X, rectangleF.Y);
                    break;

                case 2:
                    // Puts the top of the text one text height above the bottom edge, under the
                    // gap left below the bars.
                    float y = m_height - textHeight;
                    rectangleF = new RectangleF(x, y, sizeF.Width - betweenWordSpace, textHeight);
                    DrawString(fontType, graphics, rectangleF.X, rectangleF.Y);
                    break;
            }
            graphics.Dispose();
            originBmp.Dispose();
            originBmp = bitmap;
        }

        /// <summary>
        /// Draws one character at a time with typographic formatting, advancing by each measured
        /// width plus the fixed spacing, so the drawn width equals textWidth plus betweenWordSpace
        /// as computed in DrawText.
        /// </summary>
        private void DrawString(Font fontType, Graphics g, float x, float y)
        {
            float left = 0f;
            float top = 0f;
            char[] array = m_data.ToCharArray();

            var betweenWordSpace = UnitConvert.MM2PrintPX(cellSpace);

            foreach (char c in array)
            {
                SizeF area = g.MeasureString(c.ToString(), fontType, 2147483647, StringFormat.GenericTypographic);
                g.DrawString(c.ToString(), fontType, Brushes.Black, new PointF(left + x, top + y), StringFormat.GenericTypographic);
                left += area.Width + betweenWordSpace;
            }
        }

        



        /// <summary>
        /// Both 0 ("Auto") and 4 map to CODE_128, and any number not listed falls back to CODE_128.
        /// </summary>
        public static BarcodeFormat Int2BarcodeFormat(int type)
        {
            BarcodeFormat barcodeFormat = BarcodeFormat.CODE_128;
            switch (type)
            {
                case 0:
                    barcodeFormat = BarcodeFormat.CODE_128;
                    break;
                case 1:
                    barcodeFormat = BarcodeFormat.CODABAR;
                    break;
                case 2:
                    barcodeFormat = BarcodeFormat.CODE_39;
                    break;
                case 3:
                    barcodeFormat = BarcodeFormat.CODE_93;
                    break;
                case 4:
                    barcodeFormat = BarcodeFormat.CODE_128;
                    break;
                case 6:
                    barcodeFormat = BarcodeFormat.EAN_8;
                    break;
                case 7:
                    barcodeFormat = BarcodeFormat.EAN_13;
                    break;
                case 8:
                    barcodeFormat = BarcodeFormat.ITF;
                    break;
                case 12:
                    barcodeFormat = BarcodeFormat.RSS_14;
                    break;
                case 13:
                    barcodeFormat = BarcodeFormat.RSS_EXPANDED;
                    break;
                case 14:
                    barcodeFormat = BarcodeFormat.UPC_A;
                    break;
                case 15:
                    barcodeFormat = BarcodeFormat.UPC_E;
                    break;
            }
            return barcodeFormat;
        }

        /// <summary>
        /// Inverse mapping with a different default: CODE_128 gives 4, not 0, and any unlisted
        /// format gives 0.
        /// </summary>
        public static int BarcodeFormat2Int(BarcodeFormat format)
        {
            int t;
            switch (format)
            {
                case BarcodeFormat.CODABAR:
                    t = 1;
                    break;
                case BarcodeFormat.CODE_39:
                    t = 2;
                    break;
                case BarcodeFormat.CODE_93:
                    t = 3;
                    break;
                case BarcodeFormat.CODE_128:
                    t = 4;
                    break;
                case BarcodeFormat.EAN_8:
                    t = 6;
                    break;
                case BarcodeFormat.EAN_13:
                    t = 7;
                    break;
                case BarcodeFormat.ITF:
                    t = 8;
                    break;
                case BarcodeFormat.RSS_14:
                    t = 12;
                    break;
                case BarcodeFormat.RSS_EXPANDED:
                    t = 13;
                    break;
                case BarcodeFormat.UPC_A:
                    t = 14;
                    break;
                case BarcodeFormat.UPC_E:
                    t = 15;
                    break;
                default:
                    t = 0;
                    break;
            }
            return t;
        }

        /// <summary>
        /// Turns a list index into a type number; an index outside the list gives 0 ("Auto").
        /// </summary>
        internal static int GetBarcodeTypeValue(int selectedIndex)
        {
            if ((selectedIndex >= 0) && (selectedIndex < bar1d_names.Length))
                return bar1d_vals[selectedIndex];
            else
                return 0;
        }


        /// <summary>
        /// Collapses the matrix into the lengths of runs of equal modules, scanning row by row. The
        /// light run before the first dark module is dropped, and the run still open at the end is
        /// never appended, so the result starts with a bar and excludes the quiet zones.
        /// </summary>
        internal static int[] TransBitMatrix(BitMatrix bm)
        {
            List<int> ret = new List<int>();
            bool lastValue = false;
            bool first = true;
            int space = 0;
            for (int y = 0; y < bm.Height; y++)
            {
                for (int x = 0; x < bm.Width; x++)
                {
                    if (bm[x, y] != lastValue)
                    {
                        if (!first && x == bm.Width - 1 && y == bm.Height - 1)
                        {

                        }
                        else if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            ret.Add(space);
                        }
                        lastValue = bm[x, y];
                        space = 0;
                    }
                    space++;
                }
            }
            return ret.ToArray();
        }




        /// <summary>
        /// Inverse of GetBarcodeTypeValue: a type number not in bar1d_vals, such as 12 or 13, maps
        /// to index 0.
        /// </summary>
        public static int BType2Idx(int barcodeType)
        {
            for(int i = 0; i< bar1d_vals.Length; i++)
            {
                if(bar1d_vals[i] == barcodeType)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
