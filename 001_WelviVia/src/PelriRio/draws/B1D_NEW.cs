/*
 * Draws QR codes into PDF content as filled squares. ZXing encodes the text into a w-by-w bit
 * matrix, and the blank margin is measured and cut off. Each remaining dark cell then becomes a
 * scaled rectangle, and all of them are filled in one pass.
 */
using iTextSharp.text.pdf;
using ZXing;
using ZXing.Common;

namespace PelriRio.draws
{
    internal class B1D_NEW
    {
        public void DrawPDF_barcode1d(PdfContentByte cb, string data, int x, int y, int ww, int hh)
        {

        }

        /// <summary>
        /// 绘制pdf格式二维码
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="data"></param>
        /// <param name="xx"></param>
        /// <param name="yy"></param>
        /// <param name="w"></param>
        public void DrawPDF_qrcode(PdfContentByte cb, string data, int xx, int yy, int w)
        {
            var qrCodeWriter = new MultiFormatWriter();
            BitMatrix bitMatrix = qrCodeWriter.encode(data, BarcodeFormat.QR_CODE, w, w);
            int width = bitMatrix.Width;
            int height = bitMatrix.Height;
            //用来处理二维码中"像素素材"过于密集而导致样式混乱的问题
            int[] rectangle = bitMatrix.getTopLeftOnBit();
            int rh = 0;
            int rw = 0;
            float scale = 1;
            if (rectangle != null)
            {
                rh = rectangle[1];
                rw = rectangle[0];
                width = width - 2 * rw;
                scale = (float)w / width;
            }
            for (int y = rh; y < height - rh; y++)
            {
                for (int x = rw; x < rw + width; x++)
                {
                    if (bitMatrix[x, y])
                    {
                        // PDF y grows upward, so rows are placed downward from yy + w.
                        cb.Rectangle(xx + (x - rw) * scale, yy + w - (y - rh + 1) * scale, scale, scale);
                    }
                }
            }
            cb.Fill();
        }
    }
}
