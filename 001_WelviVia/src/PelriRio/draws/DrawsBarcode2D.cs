/*
 * Renders a QR Code, Data Matrix or PDF417 symbol centred in a bitmap sized in print pixels.
 * BuildBitmap clamps the size and builds ZXing hints for character set, error correction, margin
 * and QR version, then encodes inside the margins. BitmapFromBitMatrix paints the modules and can
 * stretch the symbol to fill the area. For QR Code, an optional logo is drawn over the centre at a
 * size chosen by the error-correction setting.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using PelriRio.Utils;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace PelriRio.draws
{
    public class DrawsBarcode2D : DrawsBase
    {
        private readonly int barcodeType;

        private readonly int encoding;

        private readonly int errorCorrectionLevel;

        /// <summary>
        /// Quiet-zone width in print pixels, used both as a ZXing hint and as the pixel padding
        /// added around the matrix.
        /// </summary>
        private readonly int margin;

        private readonly int version;

        /// <summary>
        /// A nonzero value lets BitmapFromBitMatrix crop the empty border inside the matrix and
        /// stretch the symbol to the requested size.
        /// </summary>
        private readonly int autoexpand;

        private readonly Bitmap logoBmp;

        public DrawsBarcode2D(int bkgColor, float dip, float width, float height, string data, int barcodeType, int encoding, int version, int errorCorrectionLevel, float margin, int autoexpand, Bitmap logoBmp) : base(bkgColor, dip, width, height)
        {
            m_data = data;
            this.margin = UnitConvert.MM2PrintPX(margin);
            this.encoding = encoding;
            this.version = version;
            this.errorCorrectionLevel = errorCorrectionLevel;
            this.margin = UnitConvert.MM2PrintPX(margin);
            this.autoexpand = autoexpand;
            this.logoBmp = logoBmp;
            this.barcodeType = barcodeType;
        }

        public override void BuildBitmap()
        {
            // Both sides are limited to 10..1000 print pixels.
            if (m_width < 10f)
            {
                m_width = 10f;
            }
            else if (m_width > 1000f)
            {
                m_width = 1000f;
            }
            if (m_height < 10f)
            {
                m_height = 10f;
            }
            else if (m_height > 1000f)
            {
                m_height = 1000f;
            }
            base.BuildBitmap();
            BarcodeFormat format;
            switch (barcodeType)
            {
                case 0:
                default:
                    format = BarcodeFormat.QR_CODE;
                    // QR Code is forced square by copying the width into the height, which the
                    // logo placement below relies on when it uses m_width for both axes.
                    m_height = m_width;
                    break;
                case 1:
                    format = BarcodeFormat.DATA_MATRIX;
                    break;
                case 2:
                    format = BarcodeFormat.PDF_417;
                    break;
            }
            string characterSet;
            // 2 selects GBK, 3 selects ISO-8859-1, and every other value falls back to UTF-8.
            switch (encoding)
            {
                case 2:
                    characterSet = "gbk";
                    break;
                case 3:
                    characterSet = "iso-8859-1";
                    break;
                default:
                    characterSet = "utf-8";
                    break;
            }
            ZXing.QrCode.Internal.ErrorCorrectionLevel errorCorrectionLevel;
            // 0 maps to L, 1 to M and 2 to H; every other value, including 3, maps to Q.
            switch (this.errorCorrectionLevel)
            {
                case 0:
                    errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                    break;
                case 1:
                    errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
                    break;
                case 2:
                    errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                    break;
                default:
                    errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                    break;
            }
            System.Collections.Generic.Dictionary<EncodeHintType, object> hints = new System.Collections.Generic.Dictionary<EncodeHintType, object>();
            hints.Add(EncodeHintType.CHARACTER_SET, characterSet);
            hints.Add(EncodeHintType.ERROR_CORRECTION, errorCorrectionLevel);
            hints.Add(EncodeHintType.MARGIN, margin);
            // A version of 0 or below lets ZXing pick the smallest QR version that fits the data.
            if (format == BarcodeFormat.QR_CODE && version > 0)
            {
                hints.Add(EncodeHintType.QR_VERSION, version);
            }
            MultiFormatWriter multiFormatWriter = new MultiFormatWriter();
            Bitmap bitmap;
            try
            {
                // The requested matrix size excludes the margin on both sides, because
                // BitmapFromBitMatrix adds that padding back around the matrix.
                BitMatrix bitMatrix = multiFormatWriter.encode(m_data, format, (int)m_width - 2 * margin, (int)m_height - 2 * margin, hints);
                int width = bitMatrix.Width;
                int height = bitMatrix.Height;
                bitmap = BitmapFromBitMatrix(bitMatrix, width, height, margin);
            }
            catch (Exception)
            {
                // On an encoding failure, originBmp is not replaced.
                return;
            }
            // The symbol is centred, so any difference between the symbol and the target size is
            // split evenly between both sides.
            int x = (int)(m_width - bitmap.Width) / 2;
            int y = (int)(m_height - bitmap.Height) / 2;
            originBmp = new Bitmap((int)m_width, (int)m_height, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(originBmp);
            graphics.DrawImage(bitmap, x, y);
            if (format == BarcodeFormat.QR_CODE && logoBmp != null)
            {
                Rectangle logoRect = new Rectangle(0, 0, logoBmp.Width, logoBmp.Height);
                Rectangle destRect;
                // More error correction allows a larger logo, centred at about half the width: 7%
                // of the width for L, 15% for M, 25% for Q and 30% for H. For example, a 400 px
                // code at H gets a 120 px logo at (140, 140).
                switch (this.errorCorrectionLevel)
                {
                    case 1:
                        destRect = new Rectangle((int)(m_width * 0.42), (int)(m_width * 0.42), (int)(m_width * 0.15), (int)(m_width * 0.15));
                        break;
                    case 2:
                        destRect = new Rectangle((int)(m_width * 0.35), (int)(m_width * 0.35), (int)(m_width * 0.3), (int)(m_width * 0.3));
                        break;
                    case 3:
                        destRect = new Rectangle((int)(m_width * 0.37), (int)(m_width * 0.37), (int)(m_width * 0.25), (int)(m_width * 0.25));
                        break;
                    default:
                        destRect = new Rectangle((int)(m_width * 0.46), (int)(m_width * 0.46), (int)(m_width * 0.07), (int)(m_width * 0.07));
                        break;
                }
                graphics.DrawImage(logoBmp, destRect, logoRect, GraphicsUnit.Pixel);
            }
            graphics.Dispose();
            bitmap.Dispose();
        }

        /// <summary>
        /// Copies the matrix into a bitmap padded by margin on every side. It records the first
        /// dark module in row-major order as (left, top), measured in padded coordinates.
        /// </summary>
        private System.Drawing.Bitmap BitmapFromBitMatrix(ZXing.Common.BitMatrix bitMatrix, int width, int height, int margin)
        {
            int matrixWidth = bitMatrix.Width;
            int matrixHeight = bitMatrix.Height;
            Bitmap bitmap = new Bitmap(matrixWidth + 2 * margin, matrixHeight + 2 * margin, PixelFormat.Format32bppArgb);
            bool found = false;
            int left = 0;
            int top = 0;
            // Light modules are white for bkgColor 0, transparent for 1, and otherwise use
            // bkgColor as an ARGB value.
            System.Drawing.Color color = (base.bkgColor == 0) ? System.Drawing.Color.White : ((base.bkgColor == 1) ? System.Drawing.Color.Transparent : System.Drawing.Color.FromArgb(base.bkgColor));
            for (int i = 0; i < matrixHeight; i++)
            {
                for (int j = 0; j < matrixWidth; j++)
                {
                    if (bitMatrix[j, i])
                    {
                        if (!found)
                        {
                            found = true;
                            left = j + margin;
                            top = i + margin;
                        }
                        bitmap.SetPixel(j + margin, i + margin, System.Drawing.Color.Black);
                    }
                    else
                    {
                        bitmap.SetPixel(j + margin, i + margin, color);
                    }
                }
            }
            // The crop assumes the light border inside the matrix is the same on all sides. For a
            // 100-module matrix with margin 4 and the first dark module at (10, 10), left is 14,
            // srcRect is (14, 14, 80, 80), and that area is stretched into (4, 4, 92, 92) on a 100
            // x 100 bitmap.
            if (autoexpand != 0&&(matrixWidth < width || matrixHeight < height || left > margin || top > margin))
            {
                Bitmap bitmap2 = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                Graphics graphics = Graphics.FromImage(bitmap2);
                Rectangle srcRect = new Rectangle(left, top, matrixWidth - 2 * left + 2 * margin, matrixHeight - 2 * top + 2 * margin);
                Rectangle destRect = new Rectangle(margin, margin, width - 2 * margin, height - 2 * margin);
                graphics.DrawImage(bitmap, destRect, srcRect, GraphicsUnit.Pixel);
                graphics.Dispose();
                bitmap.Dispose();
                bitmap = bitmap2;

            }
            return bitmap;
        }
    }
}
