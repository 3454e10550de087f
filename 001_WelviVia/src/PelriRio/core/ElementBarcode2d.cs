/*
 * Represents a two-dimensional code on a label and renders it as a bitmap, as a CPCL QR command
 * and in a PDF. BuildBitmap lets the base class prepare first. For non-empty content it then
 * passes the size, content, type, encoding, version, error correction level, margin, auto-expand
 * flag and an optional logo to DrawsBarcode2D, and caches the result in normalBmp. SetSize squares
 * the element for types below 2, while BuildBitmap squares it for any type other than 2, copying
 * the width into the height.
 */
using System;
using System.Drawing;
using PelriRio.Utils;
using System.Security.Policy;
using PelriRio.draws;
using PelriRio.Bean;
using iTextSharp.text.pdf;

namespace PelriRio.core
{
    /// <summary>
    /// 条码元素
    /// </summary>
    [BRAVATIXField(TableName = "二维码")]
    public class ElementBarcode2d : ElementBase
    {

        /// <summary>
        /// 条码类型
        /// </summary>
        [BRAVATIXField(Name = "barcodeType", Type = "Integer")]
        public int BarcodeType { get; set; }


        /// <summary>
        /// 自动扩张
        /// </summary>
        [BRAVATIXField(Name = "autoexpand", Type = "Integer", Default = "0")]
        public int Autoexpand { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [BRAVATIXField(Name = "encoding", Type = "Integer", Default = "1")]
        public int Encoding { get; set; } = 1;

        /// <summary>
        /// 版本号
        /// </summary>
        [BRAVATIXField(Name = "version", Type = "Integer", Default = "0")]
        public int Version { get; set; }

        /// <summary>
        /// 容错级别
        /// </summary>
        [BRAVATIXField(Name = "errorCorrectionLevel", Type = "Integer", Default = "1")]
        public int ErrorCorrectionLevel { get; set; } = 1;

        /// <summary>
        /// 空白边界
        /// </summary>
        [BRAVATIXField(Name = "margin", Type = "Float", Default = "0")]
        public float Margin { get; set; }

        /// <summary>
        /// Logo
        /// </summary>
        [BRAVATIXField(Name = "logo", Type = "Image")]
        public string LogoContent { get; set; }

        /// <summary>
        /// Passes the content, position and size to the base with true as its final flag; the other
        /// settings keep their initial values, such as Encoding 1 and ErrorCorrectionLevel 1.
        /// </summary>
        public ElementBarcode2d(LabelModel lb, string content, Property property, float x, float y, float w, float h)
            : base(lb, ELEMENTTYPE.BARCODE2D, content, x, y, w, h, true)
        {

        }

        /// <summary>
        /// Starts with the content "123" at 1 by 1, with false as the base constructor's final
        /// flag.
        /// </summary>
        public ElementBarcode2d(LabelModel label)
            : base(label, ELEMENTTYPE.BARCODE2D, "123", 0, 0, 1, 1, false)
        {
        }

        //绘制二维条码图片
        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (!base.BuildBitmap(false))
            {
                return false;
            }

            // Empty content gets a 1 by 1 ARGB bitmap without calling the drawer.
            if (BRAVATIXString.IsNullOrEmpty(data))
            {
                this.normalBmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            else
            {
                // Without an owning label, the page resolution falls back to 203 dpi.
                float dpi = (m_owner == null) ? 203 : m_owner.PageDpi;
                // The logo is read from LogoContent again on every build and handed to the drawer
                // together with the code settings.
                Bitmap logobmp = BRAVATIXBitmap.GetImageFromContent(LogoContent, 0, 0, false);
                DrawsBarcode2D d2 = new DrawsBarcode2D(this.BkgColor, dpi, this.ElementWidth, this.ElementHeight, data, this.BarcodeType,
                    this.Encoding, this.Version, this.ErrorCorrectionLevel, this.Margin, this.Autoexpand, logobmp);
                d2.BuildBitmap();
                this.normalBmp = d2.originBmp;
            }
            // sizeChanged is cleared on every successful build and set only when the squaring
            // below changes the height.
            sizeChanged = false;

            // For any type other than 2, a 20 by 30 element becomes 20 by 20.
            if ((BarcodeType != 2) && (this.ElementHeight != this.ElementWidth))
            {
                this.ElementHeight = this.ElementWidth;
                sizeChanged = true;
            }
            return true;
        }

        public override float MinWidth()
        {
            return 4f;
        }

        public override float MinHeight()
        {
            return 2f;
        }

        /// <summary>
        /// For types below 2 the requested height is replaced by the width before the base applies
        /// the size, e.g. 15 by 8 becomes 15 by 15.
        /// </summary>
        public override bool SetSize(float w, float h)
        {
            if (BarcodeType < 2)
            {
                h = w;
            }
            return base.SetSize(w, h);
        }

        /// <summary>
        /// Rebuilds the bitmap while resizing or when none exists, then lets the base class draw
        /// it.
        /// </summary>
        public override void DrawInLabel(System.Drawing.Graphics g, BuildMode mode, bool bScreen)
        {
            if (isresize || normalBmp == null)
                this.BuildBitmap();
            base.DrawInLabel(g, mode, bScreen);
        }


        public override void BuildCPCL(BeanPage prtPage, string ptype)
        {
            //打印机宽度72mm 一个点1/8mm 左右11个点做页边距
            int x = UnitConvert.MM2PrintPX(this.ElementLeft) / 8;
            // Same mm to printer pixel conversion as the x value, divided by 8 with integer
            // division.
            int y = UnitConvert.MM2PrintPX(this.ElementTop) / 8;

            try
            {
                string makeRelative = BeanPage.BARCODE;
                string k = "1";

                string p = "6";
                // Sends a QR command with the fixed parameters "1" and "6", the computed position
                // and the element content.
                prtPage.PrintQR(makeRelative, x + "", y + "", k, p, this.data);
            }
            catch (System.Exception)
            {
            }
        }



        public override void DrawPdf(iTextSharp.text.pdf.PdfContentByte cb, float pdfPageWidth, float pdfPageHeight, float XOff, float YOff)
        {
            try
            {
                float web = UnitConvert.MM2Pdf(ElementWidth);
                float heb = UnitConvert.MM2Pdf(ElementHeight);
                float x = UnitConvert.MM2Pdf(this.ElementLeft) + XOff;
                // Flips to PDF coordinates measured from the page bottom, giving the lower-left
                // corner of the element.
                float y = pdfPageHeight - (UnitConvert.MM2Pdf(ElementTop) + YOff + heb);
                B1D_NEW pdfDrw = new B1D_NEW();
                // Only the width is passed as the size, together with the truncated corner
                // position.
                pdfDrw.DrawPDF_qrcode(cb, this.data, (int)x, (int)y, (int)web);
            }
            catch
            {

            }
        }

    }
}
