/*
 * Line element with a line type, format, dash pattern, stroke width and arrow setting; its bitmap
 * comes from DrawsLine, which is given these values and the bound data. PDF output draws a line
 * only for LineType 0, as a black horizontal stroke.
 */
using System.Drawing;
using PelriRio.draws;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class ElementLine: ElementBase
    {
        [BRAVATIXField(Name = "lineType", Type = "Integer", Default = "0")]
        public int LineType { get; set; }

        [BRAVATIXField(Name = "lineFormat", Type = "Integer", Default = "0")]
        public int LineFormat { get; set; }

        [BRAVATIXField(Name ="dashFormat")]
        public string DashFormat { get; set; }

        [BRAVATIXField(Name="lineStrokeWidth", Type = "Float", Default = "0")]
        public float LineStrokeWidth { get; set; }

        [BRAVATIXField(Name = "Arrow", Type = "Integer")]
        public int Arrow { get; set; }

        public ElementLine(LabelModel label) 
            : base(label, ELEMENTTYPE.LINE, "", 0, 0, 1f, 1f, false)
        {
        }

        /// <summary>
        /// Passes true for the last base flag, and sets the line type and stroke width from the
        /// arguments.
        /// </summary>
        public ElementLine(LabelModel lb, float x, float y, float w, float h, int type, float strokeW)
            : base(lb, ELEMENTTYPE.LINE, "", x, y, w, h, true)
        {
            this.LineType = type;
            this.LineStrokeWidth = strokeW;
        }


        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if(!base.BuildBitmap(false))
            {
                return false;
            }
            // Falls back to 203 DPI when the element is not attached to a label.
            float dpi = this.m_owner == null ? 203 : m_owner.PageDpi;
            DrawsLine drawsLine = new DrawsLine(this.BkgColor, dpi, ElementWidth, ElementHeight, 
                LineType, LineStrokeWidth, LineFormat, DashFormat, data);
            drawsLine.BuildBitmap();
            normalBmp = drawsLine.originBmp;
            return true;
        }

        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
            // The bitmap is rebuilt lazily, on the first draw or while resizing.
            if (isresize || normalBmp == null)
            {
                BuildBitmap(false);
            }
            base.DrawInLabel(g, mode, bScreen);
        }
        /// <summary>
        /// The new line is one fifth of the label's width, 1 high and centred. Example: a 50×30
        /// label gives w 10, x 20 and y 14.5, with stroke width 0.2.
        /// </summary>
        internal static ElementBase NewElementLine(LabelModel currentLabel)
        {
            float lw = (float)(currentLabel.Width);
            float lh = (float)(currentLabel.Height);
            float w = (float)(lw / 5);
            float h = 1;
            float x = (float)(lw - w) / 2;
            float y = (float)(lh - h) / 2;
            return new ElementLine(currentLabel, x, y, w, h, 0, 0.2f);
        }

        /// <summary>
        /// Lower limits on the element's size: 3 wide and 0.1 high.
        /// </summary>
        public override float MinWidth()
        {
            return 3;
        }
        public override float MinHeight()
        {
            return 0.1f;
        }

        /// <summary>
        /// The element height is used as the stroke width, and the stroke is centred half a stroke
        /// below the flipped top, so it fills the element's height. Any LineType other than 0
        /// writes nothing to the PDF.
        /// </summary>
        public override void DrawPdf(iTextSharp.text.pdf.PdfContentByte cb, float pdfPageWidth, float pdfPageHeight, float XOff, float YOff)
        {
            float x = UnitConvert.MM2Pdf(this.ElementLeft) + XOff;
            float y = UnitConvert.MM2Pdf(this.ElementTop) + YOff;
            float cw = UnitConvert.MM2Pdf(this.ElementWidth);
            float ch = UnitConvert.MM2Pdf(this.ElementHeight);
            y = pdfPageHeight - y;
            if (this.LineType == 0)
            {
                float sw = ch;
                cb.SetColorStroke(new iTextSharp.text.BaseColor(0, 0, 0));
                cb.SetLineWidth((float)(sw));
                float half = sw / 2;
                cb.MoveTo(x, y - half);
                cb.LineTo(x + cw, y - half);
                cb.Stroke();
            }
        }
    }
}
