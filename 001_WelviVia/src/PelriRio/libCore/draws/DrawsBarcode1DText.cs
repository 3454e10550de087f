/*
 * Draws a one-dimensional barcode image onto a new canvas of the given size, with the
 * human-readable code above it, below it, or not at all. DrawBarcode1DText measures the text, fits
 * the barcode image into the space the text leaves, works out the text's start x from the
 * alignment, and passes drawing to DrawString. Both methods measure each character with the
 * typographic format, so the summed width used for alignment matches the advance used when
 * drawing.
 */
#pragma warning disable
using System.Drawing;
using System.Drawing.Drawing2D;
using PelriRio.Utils;

namespace WelviVia.libCore.draws
{
    class DrawsBarcode1DText
    {
        public static Bitmap DrawBarcode1DText(float barcodeW, float barcodeH, Bitmap bmpBarcode,
            string code, int textPlace, int textAlign, float textOffset, float cellSpace, Font font, int bkgColor)
        {
            // The sizes are truncated to whole pixels. A bkgColor of 0 fills the canvas with
            // white, and any other value leaves it uncleared.
            Bitmap bmp = new Bitmap((int)barcodeW, (int)barcodeH, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bmp);

            if (bkgColor == 0)
            {
                g.Clear(Color.White);
            }

            // Only the height is used from this measurement; the width is replaced by the
            // per-character sum below.
            SizeF sizef = g.MeasureString(code, font);
            float textH = sizef.Height;
            float textW = sizef.Width;

            //获取字符间隔

            float txtNewWidth = 0;
            foreach (char cL in code.ToCharArray())
            {
                SizeF sfLr = g.MeasureString(cL.ToString(), font, int.MaxValue, StringFormat.GenericTypographic);
                txtNewWidth += sfLr.Width;
            }

            textW = txtNewWidth;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // With textPlace 1, the text sits on top and the image starts below the text height
            // plus the offset. With 2, the text sits at the bottom and the image is shortened by
            // the same amount. Any other value stretches the image over the whole canvas and draws
            // no text.
            Rectangle imgRect = ((textPlace == 1) ? new Rectangle(0, (int)(textH + textOffset), (int)barcodeW, (int)(barcodeH - textH - textOffset)) :
                (textPlace == 2 ? new Rectangle(0, 0, (int)barcodeW, (int)(barcodeH - textH - textOffset)) :
                new Rectangle(0, 0, (int)barcodeW, (int)barcodeH)));
            g.DrawImage(bmpBarcode, imgRect);

            //计算间隔
            float space = (code.Length - 1) * UnitConvert.MM2PrintPX(cellSpace);
            float textX = 0;
            switch (textAlign)
            {
                case 0: textX = (barcodeW - textW - space) / 2.0F; break;
                case 1: textX = 0; break;
                case 2: textX = barcodeW - textW - space; break;
            }

            switch (textPlace)
            {
                case 1:
                    DrawString(code, font, g, textX, 0, cellSpace);
                    break;
                case 2:
                    // Placing the text flush with the bottom leaves the textOffset gap between the
                    // image and the text.
                    float txtVY = barcodeH - textH;
                    DrawString(code, font, g, textX, txtVY, cellSpace);
                    break;
            }
            
            g.Dispose();
            return bmp;
        }

        private static void DrawString(string code, Font font, Graphics g, float x, float y, float cellSpace)
        {
            float drawX = 0;
            float drawY = 0;

            char[] chars = code.ToCharArray();
            float cellW = UnitConvert.MM2PrintPX(cellSpace);

            foreach (char c in chars)
            {
                SizeF sf = g.MeasureString(c.ToString(), font, 0, StringFormat.GenericTypographic);
                g.DrawString(c.ToString(), font, Brushes.Black,
                    new PointF(drawX + x, drawY + y), StringFormat.GenericTypographic);
                // Each character advances by its own typographic width plus one gap.
                drawX += sf.Width + cellW;
            }
        }
    }
}
