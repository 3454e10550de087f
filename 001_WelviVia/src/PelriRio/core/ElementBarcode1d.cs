/*
 * Represents a one-dimensional barcode on a label and renders it three ways: as a bitmap for the
 * screen or print preview, as a CPCL printer command, and as filled rectangles in a PDF.
 * BuildBitmap first lets the base font element prepare. It then hands the element size, text
 * placement, font settings and the content in data to DrawsBarcode1D, and keeps the result in
 * normalBmp. DrawInLabel rebuilds that bitmap only when needed. The PDF path encodes the content
 * again with ZXing and scales the bar and space widths to the element width.
 */
using System;
using System.Drawing.Imaging;
using ZXing;
using PelriRio;
using System.Drawing;
using PelriRio.Bean;
using PelriRio.draws;
using PelriRio.Utils;
using ZXing.Common;
using iTextSharp.text.pdf;

namespace PelriRio.core
{
    /// <summary>
    /// 一位条码
    /// </summary>
    public class ElementBarcode1d : ElementFont
    {
        /// <summary>
        /// 条码类型
        /// </summary>
        [BRAVATIXField(Name = "barcodeType", Type = "Integer", Default = "0")]
        public int BarcodeType { get; set; }

        /// <summary>
        /// 可读文本位置
        /// <para>0:无  1:上 2:下 0x11:显示对应值</para>
        /// </summary>
        [BRAVATIXField(Name = "textPlace", Type = "Integer", Default = "0")]
        public int TextPlace { get; set; }

        /// <summary>
        /// 在textPlace处偏移的距离，整数（或略大于0的数值），单位mm （可以是负数）
        ///<para>在0的时候，0在外部(如果偏移为0，则在条码内部显示)，为正数时更靠外侧，为负数时更靠内侧</para>
        /// </summary>
        [BRAVATIXField(Name = "textOffset", Type = "Float", Default = "0")]
        public float TextOffset { get; set; }

        /// <summary>
        /// 可读文本对齐方式
        /// <para>0:左上 1:居中 2:右下</para>
        /// </summary>
        [BRAVATIXField(Name = "textAlign", Type = "Integer", Default = "0")]
        public int TextAlign { get; set; }

        /// <summary>
        /// 可读文本高度
        /// </summary>
        [BRAVATIXField(Name = "textHeight", Type = "Float", Default = "0")]
        public float TextHeight { get; set; }


        /// <summary>
        /// 自动扩张
        /// </summary>
        [BRAVATIXField(Name = "autoexpand", Type = "Integer", Default = "0")]
        public int AutoExpand { get; set; }


        /// <summary>
        /// Sets the content, barcode type, position and size, and passes true as the base
        /// constructor's final flag.
        /// </summary>
        public ElementBarcode1d(LabelModel lb, string content, int type, float x, float y, float w, float h)
            : base(lb, ELEMENTTYPE.BARCODE1D, content, x, y, w, h, true)
        {
            this.BarcodeType = type;
        }

        /// <summary>
        /// Starts empty at 1 by 1 with barcode type 0, passing false as the base constructor's
        /// final flag.
        /// </summary>
        public ElementBarcode1d(LabelModel label)
            : base(label, ELEMENTTYPE.BARCODE1D, "", 0, 0, 1, 1, false)
        {
            this.BarcodeType = 0;
        }

        //绘制一维条码图片
        public override bool BuildBitmap(bool buseDisplay = false)
        {
            // The base build always runs with false, whatever buseDisplay is; if it fails, no
            // barcode bitmap is made and false is returned.
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            // Without an owning label, the page resolution falls back to 203 dpi.
            float dpi = m_owner != null ? m_owner.PageDpi : 203;


            // A display build passes 600 as DrawsBarcode1D's last argument, while a print build
            // passes the page dpi there too, e.g. 203 and 203.
            float realdpi = (buseDisplay) ? 600 : dpi;
            DrawsBarcode1D drw = new DrawsBarcode1D(BkgColor, dpi, this.ElementWidth, this.ElementHeight, TextPlace, TextOffset, TextAlign, AutoExpand, data, realdpi);

            drw.barcodeType = BarcodeType;

            drw.familyName = this.FontName;
            drw.fontBold = this.FontBold;
            drw.fontItalic = this.FontItalic;
            drw.fontUnderline = this.FontUnderline;
            drw.fontHollow = this.FontHollow;

            // UseDot is an integer flag: any nonzero value turns it on.
            drw.useDot = (this.UseDot == 0) ? false : true;
            // An explicit TextHeight wins; with TextHeight 0 the size comes from
            // DrawsFont.FindSize using the size style, size and font index.
            drw.fontSize = TextHeight != 0 ? TextHeight : DrawsFont.FindSize(FontSizeStyle, FontSize, this.FontIndex);
            drw.cellSpace = this.WordSpace;
            drw.BuildBitmap();
            // The drawer's originBmp becomes the cached bitmap that DrawInLabel checks before
            // drawing.
            normalBmp = drw.originBmp;
            return true;
        }

        /// <summary>
        /// Lower bound of 10 for the element width.
        /// </summary>
        public override float MinWidth()
        {
            return 10f;
        }

        /// <summary>
        /// Lower bound of 3 for the element height.
        /// </summary>
        public override float MinHeight()
        {
            return 3f;
        }

        /// <summary>
        /// Rebuilds the bitmap while the element is being resized or when none has been built yet,
        /// then lets the base class draw it.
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
            // Positions go from mm to printer pixels and are then divided by 8 with integer
            // division, e.g. 85 pixels becomes 10.
            int y = UnitConvert.MM2PrintPX(this.ElementTop) / 8;

            DrawsFont.FindSize(this.FontSizeStyle, this.FontSize, this.FontIndex);
            string rotation = "";
            // Rotation codes 1, 2 and 3 pick the 90, 180 and 270 degree text commands; any other
            // value picks the plain text command.
            switch (Rotation)
            {
                case 1:
                    rotation = BeanPage.TEXT90;
                    break;
                case 2:
                    rotation = BeanPage.TEXT180;
                    break;
                case 3:
                    rotation = BeanPage.TEXT270;
                    break;
                default:
                    rotation = BeanPage.TEXT;
                    break;
            }

            try
            {
                // Sends a Code 128 barcode command with fixed parameter strings, the computed x
                // and y, and the element content.
                prtPage.Barcode(
                        BeanPage.BARCODE,
                        BeanPage.code128, "2", "1", "50", x + "", y + "", true, "7", "0", "5", this.data
                        );
            }
            catch (Exception)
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
                // PDF y grows upward from the page bottom, so the lower-left corner is the page
                // height minus the top offset and the height, e.g. 842 - (100 + 0 + 50) = 692.
                float y = pdfPageHeight - (UnitConvert.MM2Pdf(ElementTop) + YOff + heb);
                // Position and size are truncated to integers before drawing.
                this.DrawPDF_barcode1d(cb, (int)x, (int)y, (int)web, (int)heb);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws the bars directly as vector rectangles that fill a box of ww by hh whose
        /// lower-left corner is at x, y.
        /// </summary>
        public void DrawPDF_barcode1d(PdfContentByte cb, int x, int y, int ww, int hh)
        {
            ZXing.MultiFormatWriter w = new MultiFormatWriter();
            BarcodeFormat typ = DrawsBarcode1D.Int2BarcodeFormat(BarcodeType);

            // A requested size of 1 by 1 lets ZXing return the symbol at its own minimal width, so
            // each matrix column is one module.
            BitMatrix bitMatrix = w.encode(this.data, typ, 1, 1);
            int[] text = DrawsBarcode1D.TransBitMatrix(bitMatrix);

            //计算点的宽度
            int len = 0;
            // The runs add up to the total module count, so k is PDF units per module, e.g. 95
            // modules over a width of 190 gives k = 2.
            foreach (int item in text)
            {
                len += item;
            }


            float k = ((float)ww / (float)len);
            float xx = x;

            for (int i = 0; i < text.Length; i++)
            {
                int t = text[i];
                // Even indexes are bars and become rectangles; odd indexes are gaps that only move
                // xx forward.
                if ((i & 1) == 0)
                {
                    cb.Rectangle(xx, y, t * k, hh);
                    cb.SetColorFill(new iTextSharp.text.BaseColor(0, 0, 0));
                }
                xx += t * k;
            }
            // A single fill paints every rectangle collected in the path.
            cb.Fill();

        }


    }
}
