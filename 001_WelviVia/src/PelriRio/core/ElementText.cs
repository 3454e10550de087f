/*
 * Implements a text element that turns its text and layout settings into output for three targets:
 * a bitmap or SVG string built by DrawsText, a CPCL text command for a printer page, and text
 * drawn into a PDF through iTextSharp. Every font, spacing and alignment setting is copied into a
 * fresh DrawsText on each build, so the properties here are the only stored state. DrawInLabel can
 * copy the font size from another text element named in FollowFont, place the element directly
 * below the one named in FollowPos, and resize the element to the bitmap's size when AutoWidth or
 * AutoHeight is set; that resize depends on the bitmap built just before it in the same call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PelriRio;
using PelriRio.Bean;
using PelriRio.draws;
using PelriRio.Utils;
using static PelriRio.core.ElementBase;

namespace PelriRio.core
{
    /// <summary>
    /// 文本区
    /// </summary>
    public class ElementText : ElementFont
    {
        /// <summary>
        /// Font size reported by DrawsText after the last bitmap build, which may differ from the
        /// configured size.
        /// </summary>
        public float fontSizeJustified;

        [BRAVATIXField(Name = "vertical", Type = "Boolean", Default = "false")]
        public bool Vertical
        {
            get; set;
        }//竖排
        [BRAVATIXField(Name = "vertAlignMode", Name2 = "textVertAlignMode", Type = "Integer", Default = "0")]
        public int VertAlignMode
        {
            get; set;
        }//垂直对齐方式

        [BRAVATIXField(Name = "lineSpaceMode", Type = "Integer", Default = "0")]
        public int LineSpaceMode
        {
            get; set;
        }//行间方式：0:固定距离xxpt 1:指定距离xx%
        [BRAVATIXField(Name = "lineSpace", Type = "Float", Default = "0")]
        public float LineSpace
        {
            get; set;
        }//行间距

        [BRAVATIXField(Name = "sectionSpace", Type = "Float", Default = "0")]
        public float SectionSpace
        {
            get; set;
        }//段间距

        [BRAVATIXField(Name = "sectionIndentWord", Type = "Integer", Default = "0")]
        public int SectionIndentWord
        {
            get; set;
        }//段缩进字符数

        [BRAVATIXField(Name = "sectionLineNum", Name2 = "newSectionFromLine", Type = "Integer", Default = "0")]
        public int SectionLine
        {
            get; set;
        }//指定段行数

        [BRAVATIXField(Name = "autoWidth", Type = "Boolean", Default = "false")]
        public bool AutoWidth
        {
            get; set;
        }//按内容自动调整宽度
        [BRAVATIXField(Name = "autoHeight", Type = "Boolean", Default = "false")]
        public bool AutoHeight
        {
            get; set;
        }//自适应高度

        [BRAVATIXField(Name = "maxLineNum", Type = "Integer", Default = "0")]
        public int MaxLineNum
        {
            get; set;
        }// 最大行数

        [BRAVATIXField(Name = "maxCharNum", Type = "Integer", Default = "0")]
        public int MaxCharNum
        {
            get; set;
        }// 最大字符数，一个汉字2个字符

        /// <summary>
        /// Passed to DrawsText as textMode; DrawPdf's fitting treats 0 as a single line and any
        /// other value as wrapped lines.
        /// </summary>
        [BRAVATIXField(Name = "textMode", Type = "Integer", Default = "1")]
        public int TextMode
        {
            get; set;
        } = 1;



        // 从头创建的构造函数
        public ElementText(LabelModel label):base(label, ELEMENTTYPE.TEXT, "", 0, 0, 1, 1, false)
        {
            
        }

        /// <summary>
        /// xspace becomes the word spacing and yspace a line spacing in mode 0.
        /// </summary>
        public ElementText(LabelModel lb, string content, float x, float y, float w, float h, float xspace = 0, float yspace = 0, float scale = 1)
            : base(lb, ELEMENTTYPE.TEXT, content, x, y, w, h, true)
        {
            this.WordSpace = xspace;
            this.LineSpaceMode = 0;
            this.LineSpace = yspace;
        }

        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            // Display builds of elements narrower than 400 use 600 DPI; other builds use the page
            // DPI, or 203 when there is no owning label.
            MCurDpi = buseDisplay && (ElementWidth < 400) ? 600.0f : (m_owner==null? 203.0f:m_owner.PageDpi);
            Clog.D("DrawBmp:" + ID + "->" + MCurDpi.ToString());

            DrawsText dresult = new DrawsText(BkgColor, MCurDpi, ElementWidth, ElementHeight, data)
            {
                familyName = FontName,
                fontBold = FontBold,
                fontItalic = FontItalic,
                fontUnderline = FontUnderline,
                fontHollow = FontHollow,
                useDot = UseDot != 0,
                drawmode = DrawCharMode,
                fontSize = DrawsFont.FindSize(FontSizeStyle, FontSize, FontIndex),
                vertAlignMode = VertAlignMode,
                horzAlignMode = HorzAlignMode,
                textMode = TextMode,
                cellSpace = WordSpace,
                cellScale = WordScale,
                m_lineSpace = LineSpace,
                m_lineSpaceMode = LineSpaceMode,
                m_sectionSpace = SectionSpace,
                m_sectionIndentWord = SectionIndentWord,
                m_sectionLine = SectionLine,
                vertical = Vertical,
                m_adjust = ChkAdjust,
                m_autoHeight = AutoHeight,
                m_autoWidth = AutoWidth,
                m_maxLineNum = MaxLineNum,
                m_maxContentSize = MaxCharNum
            };
            // With UseSvg the element keeps only an SVG string and no bitmap; DrawInLabel tests
            // UseSvg so it does not rebuild because the bitmap is null.
            if (UseSvg)
            {
                SvgStr = dresult.DrawAsSVG(Rotation);
                normalBmp = null;
            }
            else
            {
                dresult.BuildBitmap();
                fontSizeJustified = dresult.fontSize;
                normalBmp = dresult.originBmp;
            }
            return true;
        }

        public override void DrawInLabel(System.Drawing.Graphics g, BuildMode mode, bool bScreen)
        {
            if (isresize || (normalBmp == null && !UseSvg))
            {
                // Before rebuilding, copies font size style, size and index from the first element
                // whose Name or ID equals FollowFont, but only if that element is a text element.
                if (!string.IsNullOrEmpty(FollowFont))
                {
                    foreach (ElementBase element in m_owner.Elements)
                    {
                        if (FollowFont.Equals(element.Name) || FollowFont.Equals(element.ID))
                        {
                            if (element.Type == ELEMENTTYPE.TEXT)
                            {
                                FontSizeStyle = ((ElementText)element).FontSizeStyle;
                                FontSize = ((ElementText)element).FontSize;
                                FontIndex = ((ElementText)element).FontIndex;
                                break;
                            }
                        }
                    }
                }
                RebuildBitmap(false);
            }
            //顺着来，避免跳着执行，导致出现BUG
            if (!string.IsNullOrEmpty(FollowPos))
            {
                // Places this element just below the first element whose Name or ID equals
                // FollowPos, at that element's top plus its rendered height.
                foreach (ElementBase element in m_owner.Elements)
                {
                    if (FollowPos.Equals(element.Name) || FollowPos.Equals(element.ID) )
                    {
                        DispTop = element.DispTop + element.RHeight;
                        break;
                    }
                }
            }

            // sizeChanged is cleared on each draw and set only if the automatic sizing below
            // changes a dimension.
            sizeChanged = false;
            // Automatic sizing applies only when there is a bitmap, a known DPI, no font
            // adjustment and no manual sizing; the bitmap's pixel size is turned back into mm at
            // the DPI it was built with.
            if ((normalBmp != null) && (MCurDpi > 0f) && (ChkAdjust == 0)&&(!ChkManual))
            {
                float newW = (float)UnitConvert.Px2MMByDpi(normalBmp.Width, MCurDpi);
                float newH = (float)UnitConvert.Px2MMByDpi(normalBmp.Height, MCurDpi);
                if (AutoWidth && (ElementWidth != newW))
                {
                    ElementWidth = newW;
                    sizeChanged = true;
                }
                if (AutoHeight && (ElementHeight != newH))
                {
                    ElementHeight = newH;
                    sizeChanged = true;
                }
            }
            base.DrawInLabel(g, mode, bScreen);
        }



        public override void BuildCPCL(BeanPage prtPage, string ptype)
        {
            // Left and top are print pixels divided by 8 before they are written into the command.
            int posLeft = UnitConvert.MM2PrintPX(ElementLeft) / 8;
            int posTop = UnitConvert.MM2PrintPX(ElementTop) / 8;
            // Magnification factor: the print-pixel length of 10 mm divided by 24, rounded up.
            int boldFactor = (UnitConvert.MM2PrintPX(10) + 23) / 24;
             string TextStyle = BeanPage.TEXT;

            // Rotation of 90° selects the TEXT270 style and 270° selects TEXT90; only the 270°
            // case moves the top by the element width.
            switch (NormalRotation())
            {
                default:  //0
                    break;
                case 1: //90
                    TextStyle = BeanPage.TEXT270;
                    break;
                case 2: //180
                    TextStyle = BeanPage.TEXT180;
                    break;
                case 3: //270
                    TextStyle = BeanPage.TEXT90;
                    posTop += UnitConvert.MM2PrintPX(ElementWidth) / 8;
                    break;
            }

            try
            {
                // When scale is above 1 the text is printed magnified and the magnification is
                // reset to 1 afterwards.
                if (scale > 1f)
                {
                    prtPage.SetMag(boldFactor + "", boldFactor + "");
                }
                prtPage.Text(TextStyle, "24", "0", posLeft + "", posTop + "", data);
                if (scale > 1f)
                {
                    prtPage.SetMag("1", "1");
                }
            }
            catch (Exception)
            {
            }
        }

        public override float MinWidth()
        {
            return 6f;
        }

        public override float MinHeight()
        {
            return 2f;
        }

        public override void DrawPdf(iTextSharp.text.pdf.PdfContentByte cb, float pdfPageWidth, float pdfPageHeight, float XOff, float YOff)
        {
            float wout = UnitConvert.MM2Pdf(ElementWidth);
            float hout = UnitConvert.MM2Pdf(ElementHeight);
            float left = UnitConvert.MM2Pdf(ElementLeft) + XOff;
            float top = UnitConvert.MM2Pdf(ElementTop) + YOff;
            // For a vertical element the output width and height trade places.
            if (IsVertical())
            {
                float temp = hout;
                hout = wout;
                wout = temp;
            }

            // y轴翻转
            top = pdfPageHeight - top;

            var fontFile = FontHelper.FindFontFilePath(FontName);
            if (fontFile == null)
            {
                fontFile = "./Asset/Font/font_heiti.TTF";
            }

            // Embeds the font with Identity-H encoding, so characters outside a single-byte code
            // page can be drawn.
            iTextSharp.text.pdf.BaseFont charFont = iTextSharp.text.pdf.BaseFont.CreateFont(fontFile, "Identity-H", true);
            float fontSize = UnitConvert.MM2Pdf(DrawsFont.FindSize(FontSizeStyle, FontSize, FontIndex));

            // The glyph width of the whole string in thousandths of the font size, divided by
            // 1000; multiplying by a font size gives its width in PDF units.
            float ww = charFont.GetWidth(data) / 1000f; // 文字宽度正比例

            // Lowers the font size one unit at a time until the text fits: in mode 0 it must fit
            // on one line within wout; otherwise, e.g. ww = 5 and size 12 give width 60, which
            // over wout = 40 needs 2 lines, and 2 × 12 = 24 fits a height of 30.
            if (ChkAdjust > 0)
            {
                while (true)
                {
                    var charwidth = ww * fontSize;// 实际文字的宽度
                    if (TextMode == 0)
                    {
                        if (charwidth <= wout)
                        {
                            break;
                        }
                    }
                    else
                    {
                        int ncount = (int)Math.Ceiling(charwidth / wout);
                        if (ncount * fontSize <= hout)
                        {
                            break;
                        }
                    }
                    --fontSize;
                }
            }

            // A size under 1 after fitting falls back to 10.
            if (fontSize < 1)
            {
                fontSize = 10;
            }

            if (Vertical)
            {
                int len = data.Length;
                float ch = top;
                float vratio = 1;
                // With HorzAlignMode 4 and a column taller than the box, each character's height
                // is compressed by vratio so the column fits hout.
                if ((fontSize * data.Length) > hout && HorzAlignMode == 4)
                {
                    vratio = hout / (fontSize * data.Length);
                }
                float scale_height = vratio * fontSize;

                cb.BeginText();
                cb.SetFontAndSize(charFont, fontSize);
                cb.SetColorStroke(new iTextSharp.text.BaseColor(0, 0, 0));
                if (FontBold != 0)
                {
                    cb.SetTextRenderingMode(iTextSharp.text.pdf.PdfContentByte.TEXT_RENDER_MODE_FILL_STROKE);
                }
                else
                {
                    cb.SetTextRenderingMode(iTextSharp.text.pdf.PdfContentByte.TEXT_RENDER_MODE_FILL);
                }

                // Vertical text draws one character per step down the column, each with its own
                // text matrix inside a saved and restored graphics state.
                for (int i = 0; i < len; ++i)
                {
                    string dstr = data.Substring(i, 1);
                    // The character "0" is drawn with a different matrix from other characters:
                    // rotated 90°, scaled by 1.15 and 1.6 × vratio, with its own offsets and a
                    // thinner stroke.
                    if (dstr.Equals("0"))
                    {
                        cb.SaveState();
                        cb.SetLineWidth(3.0f);// 字重
                        Matrix m = new Matrix();
                        m.Translate(left + (wout - fontSize) / 2.0f + 0.9f * fontSize, ch - (float)(i + 0.6f) * scale_height - 20);
                        m.Scale(1.15f, vratio * 1.6f);
                        m.Rotate(90);
                        cb.SetTextMatrix(m.Elements[0], m.Elements[1], m.Elements[2], m.Elements[3], m.Elements[4], m.Elements[5]);
                        cb.ShowText(dstr);
                        cb.RestoreState();
                    }
                    else
                    {
                        cb.SaveState();
                        cb.SetLineWidth(6.0f);// 字重
                        Matrix m = new Matrix();
                        // Other characters are centred horizontally by (wout − fontSize) / 2 and
                        // moved down by scale_height per character.
                        m.Translate(left + (wout - fontSize) / 2.0f, ch - (i + 0.8f) * scale_height);
                        m.Scale(1, vratio);
                        m.Rotate(0);
                        cb.SetTextMatrix(m.Elements[0], m.Elements[1], m.Elements[2], m.Elements[3], m.Elements[4], m.Elements[5]);
                        cb.ShowText(dstr);
                        cb.RestoreState();
                    }
                }
                cb.EndText();
            }
            else //横向的
            {
                // Horizontal text reuses the DrawsText layout at 72 DPI, the resolution of PDF
                // points, and draws its computed lines.
                DrawsText dresult = new DrawsText(BkgColor, 72, ElementWidth, ElementHeight, data)
                {
                    familyName = FontName,
                    fontBold = FontBold,
                    fontItalic = FontItalic,
                    fontUnderline = FontUnderline,
                    fontHollow = FontHollow,
                    useDot = UseDot != 0,
                    drawmode = DrawCharMode,
                    fontSize = DrawsFont.FindSize(FontSizeStyle, FontSize, FontIndex),
                    vertAlignMode = VertAlignMode,
                    horzAlignMode = HorzAlignMode,
                    textMode = TextMode,
                    cellSpace = WordSpace,
                    cellScale = WordScale,
                    m_lineSpace = LineSpace,
                    m_lineSpaceMode = LineSpaceMode,
                    m_sectionSpace = SectionSpace,
                    m_sectionIndentWord = SectionIndentWord,
                    m_sectionLine = SectionLine,
                    vertical = Vertical,
                    m_adjust = ChkAdjust,
                    m_autoHeight = AutoHeight,
                    m_autoWidth = AutoWidth,
                    m_maxLineNum = MaxLineNum,
                    m_maxContentSize = MaxCharNum
                };
                // Lays out the text, filling m_lineinfos with each line's position, scaling,
                // spacing and character range, and m_textarr with the characters.
                dresult.DoDrawText(true);

                foreach (DrawsText.LineInfo item in dresult.m_lineinfos)
                {
                    cb.BeginText();
                    cb.SetFontAndSize(charFont, fontSize);
                    cb.SetColorStroke(new iTextSharp.text.BaseColor(0, 0, 0));
                    float nposY = top - item.posY;
                    float nposX = left + item.posX;
                    float linew = 0;
                    if (FontBold != 0)
                    {
                        cb.SetTextRenderingMode(iTextSharp.text.pdf.PdfContentByte.TEXT_RENDER_MODE_FILL_STROKE);
                        // Bold is drawn as fill plus stroke, with a stroke width of the font size
                        // times the line's horizontal scale divided by 24.
                        linew = fontSize * item.horzScale / 24f;// 字重
                    }
                    else
                    {
                        cb.SetTextRenderingMode(iTextSharp.text.pdf.PdfContentByte.TEXT_RENDER_MODE_FILL);
                    }
                    int zl = item.charnum;
                    for (int i = 0; i < zl; i++)
                    {
                        // charstart indexes the line's first character in m_textarr.
                        string ctxt = dresult.m_textarr[i + item.charstart].wstr;

                        cb.SaveState();
                        cb.SetLineWidth(linew);
                        Matrix m = new Matrix();
                        m.Translate(nposX, nposY - fontSize);
                        m.Scale(item.horzScale, item.vertScale);
                        cb.SetTextMatrix(m.Elements[0], m.Elements[1], m.Elements[2], m.Elements[3], m.Elements[4], m.Elements[5]);
                        cb.ShowText(ctxt);
                        cb.RestoreState();
                        // Each character is drawn separately, and x advances by its effective
                        // width plus the line's gap, scaled by horzScale.
                        float charlen = cb.GetEffectiveStringWidth(ctxt, false);
                        nposX += (charlen + item.gapChar) * item.horzScale;
                    }

                    cb.EndText();
                }
            }
        }
    }


}
