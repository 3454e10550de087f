/*
 * Lays out a text element. Its wrapping, spacing, alignment and sizing options are copied into a
 * DrawsText renderer that produces the element bitmap. When drawn, the element can move itself
 * just below another named element and resize its box to the rendered bitmap; it rebuilds first
 * when marked resized or when no bitmap exists yet. For CPCL output it writes one TEXT command at
 * its position in print pixels divided by 8, choosing the rotated command from NormalRotation.
 */
using System;
using PelriRio.draws;
using System.Drawing;
using PelriRio.Utils;
using static PelriRio.core.ElementBase;

namespace PelriRio.core
{
    public class ElementRing : ElementFont
    {
        //枠文字属性
        [BRAVATIXField(Name = "textMode", Type = "Integer", Default = "0")]
        public int textMode { get; set; } = 1;//单文字 

        //垂直方向
        [BRAVATIXField(Name = "vertical", Type = "Boolean", Default = "false")]
        public bool vertical { get; set; }

        //垂直对齐
        [BRAVATIXField(Name = "vertAlignMode", Type = "Integer", Default = "0")]
        public int vertAlignMode { get; set; }

        //行间调整
        [BRAVATIXField(Name = "lineSpaceMode", Type = "Integer", Default = "0")]
        public int lineSpaceMode { get; set; }

        //行间距
        [BRAVATIXField(Name = "lineSpace", Type = "Float", Default = "0")]
        public float lineSpace { get; set; }

        //段间空距
        [BRAVATIXField(Name = "sectionSpace", Type = "Float", Default = "0")]
        public float sectionSpace { get; set; }

        //自动高度
        [BRAVATIXField(Name = "autoHeight", Type = "Boolean", Default = "false")]
        public bool autoHeight { get; set; } = true;

        //自动宽度
        [BRAVATIXField(Name = "autoWidth", Type = "Boolean", Default = "false")]
        public bool autoWidth { get; set; }

        //字间矫正
        [BRAVATIXField(Name = "chkAdjust", Type = "Boolean", Default = "false")]
        public int chkAdjust { get; set; }

        //亦可用于表示关联控件的ID
        [BRAVATIXField(Name = "FollowId")]
        public string FollowId { get; set; }

        //紧随关联控件的下边
        [BRAVATIXField(Name = "FollowUp", Type = "Boolean", Default = "false")]
        public bool FollowUp { get; set; }

        //最大行数
        [BRAVATIXField(Name = "maxLineNum", Type = "Integer", Default = "0")]
        public int maxLineNum { get; set; }

        //最大字符数
        [BRAVATIXField(Name = "maxCharNum", Type = "Integer", Default = "0")]
        public int maxCharNum { get; set; }

        public ElementRing(LabelModel label) : base(label, ELEMENTTYPE.TEXT, "", 0, 0, 1, 1, false)
        {
        }

        /// <summary>
        /// yspace is stored as the line spacing with lineSpaceMode forced to 0, while xspace
        /// becomes the character spacing.
        /// </summary>
        public ElementRing(LabelModel lb, string content, float x, float y, float w, float h, float xspace, float yspace) : base(lb, ELEMENTTYPE.TEXT, content, x, y, w, h, true)
        {
            this.WordSpace = xspace;
            this.lineSpaceMode = 0;
            this.lineSpace = yspace;
        }

        public override bool BuildBitmap(bool buseDisplay = false)
        {
            // When the base step fails, this returns false at once and normalBmp keeps whatever
            // bitmap it held before.
            if (!base.BuildBitmap()) return false;

            //控制分析
            DrawsText aDraw = new DrawsText(this.BkgColor, this.m_owner.PageDpi, this.ElementWidth, this.ElementHeight, this.data);
            aDraw.fontBold = this.FontBold;
            aDraw.fontItalic = this.FontItalic;
            aDraw.fontUnderline = this.FontUnderline;
            aDraw.fontHollow = this.FontHollow;
            aDraw.useDot = this.UseDot != 0 ? true : false;
            // The renderer gets the size resolved by DrawsFont.FindSize from the size style,
            // FontSize and FontIndex, rather than FontSize directly.
            aDraw.fontSize = DrawsFont.FindSize(this.FontSizeStyle, this.FontSize, this.FontIndex);
            aDraw.vertAlignMode = this.vertAlignMode;
            aDraw.horzAlignMode = this.HorzAlignMode;
            aDraw.textMode = this.textMode;
            aDraw.cellSpace = this.WordSpace;
            aDraw.cellScale = this.WordScale;
            aDraw.m_lineSpace = this.lineSpace;
            aDraw.m_lineSpaceMode = this.lineSpaceMode;
            aDraw.m_sectionSpace = this.sectionSpace;
            aDraw.vertical = this.vertical;
            aDraw.m_adjust = this.chkAdjust;
            aDraw.m_autoHeight = this.autoHeight;
            aDraw.m_autoWidth = this.autoWidth;
            aDraw.familyName = FontName;
            // The rendered bitmap becomes normalBmp, which DrawInLabel then measures for the auto
            // width and auto height.
            aDraw.BuildBitmap();

            //控制输出
            this.normalBmp = aDraw.originBmp;
            return true;
        }

        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
            // The rebuild happens before the follow and auto-size steps, because those read
            // normalBmp's dimensions.
            if (this.isresize || this.normalBmp == null) this.BuildBitmap();

            // Following needs both FollowUp and a non-empty FollowId. The first element whose Name
            // equals FollowId is used, and if none matches, DispTop is left unchanged.
            if (this.FollowUp && !string.IsNullOrEmpty(FollowId))
            {
                foreach (var v in this.m_owner.Elements)
                {
                    if (FollowId.Equals(v.Name))
                    {
                        // The new top is the followed element's top plus its height; a top of 10
                        // with height 5 places this element at 15.
                        var vtop = v.DispTop + v.RHeight;
                        this.DispTop = vtop;
                        break;
                    }
                }
            }

            // Auto sizing replaces the element box with the bitmap size converted from print
            // pixels to millimetres.
            if (this.autoWidth) this.ElementWidth = (float)UnitConvert.PrintPX2mm(this.normalBmp.Width);
            if (this.autoHeight) this.ElementHeight = (float)UnitConvert.PrintPX2mm(this.normalBmp.Height);
            base.DrawInLabel(g, mode, bScreen);
        }
        /// <summary>
        /// The CPCL text always uses font 24 and size 0, whatever the element's own font settings
        /// are.
        /// </summary>
        public override void BuildCPCL(Bean.BeanPage prtPage, string ptype)
        {
            //计算X和Y轴
            int x = UnitConvert.MM2PrintPX(this.ElementLeft) / 8;
            // Millimetre positions become print pixels and are then divided by 8 with integer
            // truncation; 100 px gives 12.
            int y = UnitConvert.MM2PrintPX(this.ElementTop) / 8;

            //字号固定为24
            String mag = Bean.BeanPage.TEXT;
            // scaleValue is 10 mm in print pixels divided by 24 and rounded up; 80 px, for
            // example, gives (80 + 23) / 24 = 4.
            int scaleValue = (UnitConvert.MM2PrintPX(10d) + 23) / 24;
            // Rotation 1 selects TEXT270 and 2 selects TEXT180. Rotation 3 selects TEXT90 and also
            // moves y down by the element width in the same units. Any other value keeps plain
            // TEXT.
            switch (this.NormalRotation())
            {
                case 1: mag = Bean.BeanPage.TEXT270; break;
                case 2: mag = Bean.BeanPage.TEXT180; break;
                case 3: mag = Bean.BeanPage.TEXT90; y += UnitConvert.MM2PrintPX(ElementWidth) / 8; break;
            }

            try
            {
                // Magnification is applied only when scale exceeds 1, and it is reset to 1,1 after
                // the text so that later commands print unmagnified.
                if (this.scale > 1) prtPage.SetMag(scaleValue.ToString(), scaleValue.ToString());
                //----    TEXT (text出力指示)
                //TEXT   [size],[x],[y],[string1],[string2],...[stringN],print
                prtPage.Text(mag, "24", "0", x.ToString(), y.ToString(), data);
                if (this.scale > 1) prtPage.SetMag("1", "1");

            }
            catch 
            {
            }

        }

    }
}
