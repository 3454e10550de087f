/*
 * Renders a text string into a bitmap or an SVG string. It splits the text into words, lays them
 * out into lines, aligns them and draws them with GDI+. DoDrawText picks a working canvas, fills
 * m_lineinfos and the measured size through JustifyFontSize or CalcTextSize, then shifts lines for
 * vertical alignment. It then hands the lines to DoDrawsText, which draws each word and sizes the
 * final bitmap. Layout state lives in shared fields (m_textarr, m_lineinfos, m_realWidth,
 * m_realHeight, m_paint, m_path), so splitting must come before layout and layout before drawing.
 * DrawAsSVG reuses the layout pass through bOnlyPrepare and emits one text element per line.
 */
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace PelriRio.draws
{
    internal partial class DrawsText : DrawsFont
    {
        /// <summary>
        /// Working canvas limits in pixels; with auto width or height, layout runs against these
        /// sizes and the bitmap is later cut down to the measured text.
        /// </summary>
        private static int MAXPERMITWIDTH = 6000;
        private static int MAXPERMITHEIGHT = 2000;
        private static int MAXPERMITLINENUM = 1000;
        /// <summary>
        /// Floor in print pixels for the converted font size; a size that converts to 5 px is
        /// raised to 8 before layout.
        /// </summary>
        private static int MINPERMITFONTSIZE = 8;
        /// <summary>
        /// 0 selects single-line layout (one LineInfo from GetSingleLineData); any other value
        /// wraps the words into several lines in CalcTextSize and DoDrawsText.
        /// </summary>
        public int textMode;
        /// <summary>
        /// When true, DrawCharacter hands every character to DrawVertical, and GetOneLineData
        /// counts rotatable characters by their height instead of their width.
        /// </summary>
        public bool vertical;
        public int m_maxContentSize;       //最大字符数
        public int m_maxLineNum;           //最大行数 (小于1时，表示不限制行数)
        public bool m_autoWidth;            //宽度会根据文字内容自动计算, m_width无效
        public bool m_autoHeight;           //根据文本实际绘制高度, 可能改变m_height的值
        public int m_adjust;            //0:不调整, 1:自动缩小文字尺寸, 2:自动拉伸文字以便充满宽度, 用于横版，充满高度, 用于竖版
        public int m_lineSpaceMode;     //1.2 行间距模式: 0, 1, 2, 3, 4
        public float m_lineSpace;       //1.4 行间距(单位mm)
        public float m_sectionSpace;    //1.5 段间距(单位mm)
        public float m_sectionIndentWord;   //1.6 段落首行缩进(单位 字)
        public int m_sectionLine;       //1.7 段落最大行数(为0时, 表示不限制)
        public int vertAlignMode;       //垂直格式化方式: 1=垂直居中，2=垂直对齐，3=行间对齐

        /// <summary>
        /// Filled by the layout pass; each entry holds the position, word range and spacing of one
        /// line. Being readonly, it is cleared rather than replaced between passes.
        /// </summary>
        public readonly List<LineInfo> m_lineinfos = new List<LineInfo>();
        /// <summary>
        /// Word list from SplitStrToWord; LineInfo.charstart and charnum index into it.
        /// </summary>
        public List<Utils.WordInfo> m_textarr;

        /// <summary>
        /// Measured text extent in pixels from layout. When m_autoHeight is off, DoDrawsText
        /// overwrites m_realHeight with the final bitmap height.
        /// </summary>
        public float m_realHeight;
        public float m_realWidth;
        /// <summary>
        /// Line height from GetTextHeight, used as the vertical step between drawn lines and for
        /// centering characters in DrawVertical.
        /// </summary>
        public float m_wzHeight;
        /// <summary>
        /// Baseline offset added to every draw position; DoDrawText sets it to 0 before drawing.
        /// </summary>
        public float m_baseAscent;
        /// <summary>
        /// Working canvas size: starts at the requested size or the maximum, then is clamped to the
        /// measured text in DoDrawText.
        /// </summary>
        public int m_hpWidth;
        public int m_hpHeight;

        /// <summary>
        /// Holds the current Graphics and font. It is created on a scratch bitmap for measuring and
        /// later rebound to the output bitmap, keeping its font.
        /// </summary>
        private TextPaint m_paint;
        /// <summary>
        /// Exists only when fontHollow is nonzero; glyph outlines from all lines are collected here
        /// and stroked once at the end of DoDrawsText.
        /// </summary>
        private GraphicsPath m_path;
        /// <summary>
        /// Passed through to SplitStrToWord in DoDrawText.
        /// </summary>
        public bool m_trim = true;

        /// <summary>
        /// Only stores the text; measuring and drawing happen later in BuildBitmap or DrawAsSVG.
        /// </summary>
        public DrawsText(int bkgColor, float dpi, float width, float height, string data) : base(bkgColor, dpi, width, height)
        {
            m_data = data;
        }

        public override void BuildBitmap()
        {
            // originBmp is cleared first, so if DoDrawText throws (the exception is swallowed) or
            // returns null, no earlier image remains.
            originBmp = null;
            try
            {
                originBmp = DoDrawText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With bOnlyPrepare true, the method stops after layout and vertical alignment and returns
        /// the scratch bitmap; DrawAsSVG uses this to get m_lineinfos without drawing.
        /// </summary>
        public Bitmap DoDrawText(bool bOnlyPrepare = false)
        {
            // Null or empty text becomes "" so the splitter always receives a string.
            if (Utils.BRAVATIXString.IsNullOrEmpty(m_data))
            {
                m_data = "";
            }

            //字符串切分为字符数组
            m_textarr = Utils.BRAVATIXString.SplitStrToWord(m_data, textMode, vertical, m_maxContentSize, m_trim);

            //字体大小
            var fsize = Utils.UnitConvert.MM2PrintPX(fontSize);
            if (fsize < MINPERMITFONTSIZE)
            {
                fsize = MINPERMITFONTSIZE;
            }

            //如果无限宽，则先按照6000宽进行绘图和计算，然后再把背景位图缩小来节省空间
            m_hpWidth = (int)(m_autoWidth ? MAXPERMITWIDTH : m_width);
            // The maximum height is also used when m_height is 0 or negative; for example, m_width
            // 300 with m_height 0 and no auto flags gives a 300x2000 canvas.
            m_hpHeight = (int)(m_autoHeight || m_height <= 0 ? MAXPERMITHEIGHT : m_height);

            // A fixed width of 0 or less without auto width yields no bitmap.
            if (m_hpWidth <= 0 || m_hpHeight <= 0) return null;

            // Remembers the canvas size before clamping; DoDrawsText compares the final size with
            // it to decide whether to copy into a new bitmap.
            int orginW = m_hpWidth;
            int orginH = m_hpHeight;

            // The 100x100 bitmap only supplies a Graphics for measuring, because the real output
            // size is not known until layout is done.
            Bitmap drawPreBmp = new Bitmap(100, 100);
            if (drawPreBmp == null)
            {
                return null;
            }

            Graphics g = Graphics.FromImage(drawPreBmp);

            //准备字体
            m_paint = new TextPaint(g, drawmode);
            // CalcTextSize later replaces this font with MakeFont(fontSize), so wrapping is
            // measured at the converted pixel size.
            m_paint.SetFont(LoadFont(1));

            //准备路径, 仅当笔画是空心时用 
            if (fontHollow != 0)
            {
                m_path = new GraphicsPath();
            }

            //汉字的间距,单位像素
            var tSpace = Utils.UnitConvert.MM2PrintPX(cellSpace);

            //计算出所有的行信息和总宽高
            if (m_adjust > 0 && !m_autoWidth && !m_autoHeight && horzAlignMode != 4)
            {
                // Fitting to the box runs only when width and height are both fixed and horizontal
                // mode isn't 4; otherwise layout runs once at the requested size.
                JustifyFontSize(m_width, m_height, fsize, tSpace);
            }
            else
            {
                // The returned line count is not needed; the results are in m_lineinfos,
                // m_realWidth and m_realHeight.
                _ = CalcTextSize(m_hpWidth, m_hpHeight, fsize, tSpace, textMode);
            }

            // Shrinks an oversized canvas: text wider than requested keeps its measured width,
            // rounded up and capped by the canvas; otherwise the requested width is used. With
            // auto width and m_width 200, a text of 350.4 gives 351 and a text of 120 gives 200.
            if (m_hpWidth > m_width)
            {
                if (m_realWidth > m_width)
                {
                    m_hpWidth = (int)Math.Ceiling(Math.Min(m_hpWidth, m_realWidth));
                }
                else
                {
                    m_hpWidth = (int)m_width;
                }
            }
            // Same clamping for height, with m_realHeight against m_height.
            if (m_hpHeight > m_height)
            {
                if (m_realHeight > m_height)
                {
                    m_hpHeight = (int)Math.Ceiling(Math.Min(m_hpHeight, m_realHeight));
                }
                else
                {
                    m_hpHeight = (int)m_height;
                }
            }

            // Taken from the final font in m_paint, since fitting may have changed it; DoDrawsText
            // uses it as the per-line advance.
            m_wzHeight = GetTextHeight(m_paint, textMode);

            //纵向对齐
            if (m_hpHeight > m_realHeight)
            {
                // Applied only when the canvas is taller than the text. Mode 1 shifts all lines by
                // half the free space and mode 2 by all of it. Mode 3 moves line l by l*dy, so the
                // first line stays and the last reaches the bottom.
                switch (vertAlignMode)
                {
                    case 1:
                        var top = (m_hpHeight - m_realHeight) / 2;
                        for (var l = 0; l < m_lineinfos.Count; l++)
                        {
                            var li = m_lineinfos[l];
                            li.posY += top;
                        }
                        break;
                    case 2:
                        var b = m_hpHeight - m_realHeight;
                        for (var l = 0; l < m_lineinfos.Count; l++)
                        {
                            var li = m_lineinfos[l];
                            li.posY += b;
                        }
                        break;
                    case 3:
                        if (m_lineinfos.Count >= 2)
                        {
                            // Example: canvas 100, text 70, four lines gives dy 10, so the lines
                            // move by 0, 10, 20 and 30.
                            var dy = (m_hpHeight - m_realHeight) / (m_lineinfos.Count - 1);
                            for (var l = 1; l < m_lineinfos.Count; l++)
                            {
                                var li = m_lineinfos[l];
                                li.posY += l * dy;
                            }
                        }
                        break;
                }
            }

            m_baseAscent = 0;

            //如果仅需要计算行，则直接返回
            if (bOnlyPrepare) return drawPreBmp;

            //计算位图的宽高
            int hpWidth, hpHeight;
            // The bitmap never exceeds the maximum sizes even if the measured text does; anything
            // beyond is clipped.
            hpWidth = Math.Min(m_hpWidth, MAXPERMITWIDTH);
            hpHeight = Math.Min(m_hpHeight, MAXPERMITHEIGHT);

            //在预留的绘图空间内绘制字符, 使用最佳参数一次性生成位图
            Bitmap srcBmp = new Bitmap(hpWidth, hpHeight);

            if (srcBmp == null) return null;
            // The scratch Graphics and bitmap are disposed only after the output bitmap exists;
            // m_paint is then rebound to it with its font unchanged.
            g.Dispose();
            drawPreBmp.Dispose();
            g = Graphics.FromImage(srcBmp);
            // Only bkgColor 0 gets a white fill; any other value leaves the new bitmap uncleared.
            if (bkgColor == 0)
            {
                g.Clear(Color.White);
            }
            m_paint.ChangeGraphics(g, drawmode);


            // The original canvas size goes along so DoDrawsText can decide whether the result
            // needs copying to a bitmap of a different size.
            var result = DoDrawsText(srcBmp, orginW, orginH, m_hpWidth, m_hpHeight, m_wzHeight, m_baseAscent);
            g.Dispose();
            return result;
        }


        /// <summary>
        /// Draws every laid-out line into img, strokes the hollow outlines, then fixes the final
        /// size. When the size changes, img is disposed and a new bitmap is returned, so callers
        /// must use only the return value.
        /// </summary>
        private Bitmap DoDrawsText(Bitmap img, int width, int height, int hpWidth, int hpHeight, float wzHeight, float baseAscent)
        {
            float top = 0;

            // Multi-line branch: each line draws only its first realnum words, so trailing spaces
            // and a closing NEWLINE word counted in charnum are skipped.
            if (textMode != 0)
            {
                var j = 0;

                for (int i = 0; i < m_lineinfos.Count; i++)
                {
                    var li = m_lineinfos[i];
                    var index = li.charstart;
                    var linenum = li.realnum;
                    var left = li.posX;
                    top = li.posY;

                    System.Drawing.Drawing2D.GraphicsState gState = null;

                    // Scaled lines replace the transform with a pure scale, so the line's
                    // positions are scaled too; the saved state is restored after the line.
                    if (li.horzScale != 1 || li.vertScale != 1)
                    {
                        gState = m_paint.g.Save();
                        m_paint.g.ResetTransform();
                        m_paint.g.ScaleTransform(li.horzScale, li.vertScale);
                    }

                    for (int k = 0; k < linenum; k++)
                    {
                        var wInfo = m_textarr[index + k];

                        switch (wInfo.type)
                        {
                            case Utils.WordType.HZ:
                                // Every case advances left by the drawn width plus gapChar, which
                                // is the base gap or the stretched gap from alignment mode 3.
                                left += DrawCharacter((TextPaint)m_paint, wInfo.wstr[0], left, top, baseAscent, wzHeight) + li.gapChar;
                                break;

                            case Utils.WordType.NEWLINE:
                                continue;

                            case Utils.WordType.SPACE:
                                // A space advances half the width of the reference glyph, the same
                                // width GetOneLineData used when fitting it.
                                left += (GetTextWidth(m_paint) / 2) + li.gapChar;
                                continue;

                            case Utils.WordType.ALPDIG:
                                // Alphanumeric runs are drawn as one string: outlines go into the
                                // shared path in hollow mode, otherwise the run is filled in
                                // black.
                                if (fontHollow != 0)
                                {
                                    m_path.AddString(wInfo.wstr, m_paint.font.FontFamily, (int)m_paint.font.Style, m_paint.font.Size,
                                                new PointF(left, top + baseAscent), new StringFormat());
                                }
                                else
                                {
                                    m_paint.g.DrawString(wInfo.wstr, m_paint.font, Brushes.Black, new PointF(left, top + baseAscent),
                                        StringFormat.GenericTypographic);
                                }

                                left += m_paint.MeasureText(wInfo.wstr) + li.gapChar;
                                continue;

                            case Utils.WordType.SYMBOL:
                                left += DrawCharacter(m_paint, wInfo.wstr[0], left, top, baseAscent, wzHeight) + li.gapChar;
                                continue;

                            default:
                                continue;
                        }
                    }
                    if (li.horzScale != 1 || li.vertScale != 1)
                    {
                        m_paint.g.Restore(gState);
                    }
                    j++;
                    top += wzHeight;

                    // With m_maxLineNum 3 and five laid-out lines, only the first three are drawn,
                    // while m_realHeight still reflects all five.
                    if (m_maxLineNum > 0 && j >= m_maxLineNum)
                    {
                        break;
                    }
                }
            }
            else // 竖版
            {
                // Single-line branch: draws the first LineInfo over all its charnum words from
                // index 0, and applies the scale on top of the current transform without resetting
                // it.
                var li = m_lineinfos[0];
                var left = li.posX;
                top = li.posY;

                System.Drawing.Drawing2D.GraphicsState gState = null;
                if (li.horzScale != 1 || li.vertScale != 1)
                {
                    gState = m_paint.g.Save();
                    m_paint.g.ScaleTransform(li.horzScale, li.vertScale);
                }

                for (int index = 0; index < li.charnum; index++)
                {
                    var wInfo = m_textarr[index];

                    // Line breaks take no space in a single line and are skipped.
                    if (wInfo.type == Utils.WordType.NEWLINE)
                        continue;

                    switch (wInfo.type)
                    {
                        case Utils.WordType.HZ:
                        case Utils.WordType.SYMBOL:
                            left += DrawCharacter(m_paint, wInfo.wstr[0], left, top, baseAscent, wzHeight) + li.gapChar;
                            break;
                        case Utils.WordType.ALPDIG:

                            if (fontHollow != 0)
                            {
                                m_path.AddString(wInfo.wstr, m_paint.font.FontFamily, (int)m_paint.font.Style, m_paint.font.Size,
                                                new PointF(left, top + baseAscent), new StringFormat());
                            }
                            else
                            {
                                m_paint.g.DrawString(wInfo.wstr, m_paint.font, Brushes.Black, new PointF(left, top + baseAscent),
                                    StringFormat.GenericTypographic);
                            }
                            left += m_paint.MeasureText(wInfo.wstr) + li.gapChar;
                            break;
                        case Utils.WordType.SPACE:
                            left += (GetTextWidth(m_paint) / 2) + li.gapChar;
                            continue;
                        default:
                            continue;
                    }
                }
                if (li.horzScale != 1 || li.vertScale != 1)
                {
                    m_paint.g.Restore(gState);
                }
                top += wzHeight;
            }

            // With auto height the height becomes the measured text height rounded up; otherwise
            // m_realHeight reports the bitmap height.
            if (m_autoHeight)
            {
                hpHeight = (int)Math.Ceiling(m_realHeight);
            }
            else
            {
                m_realHeight = hpHeight;
            }

            // Hollow outlines gathered from all lines are stroked once with a one-pixel black pen.
            if (fontHollow != 0)
            {
                m_paint.g.DrawPath(new Pen(Color.Black), m_path);
            }

            if (m_autoWidth)
            {
                hpWidth = (int)Math.Ceiling(m_realWidth);
            }

            // Keeps both sizes at least 1 so the Bitmap constructor gets valid values; empty text
            // with auto width measures 0 and becomes 1.
            if (hpWidth <= 1)
            {
                hpWidth = 1;
            }
            if (hpHeight <= 1)
            {
                hpHeight = 1;
            }

            // If the final size differs from the original canvas, the top-left region is copied
            // into a bitmap of the final size; a 6000-wide auto-width canvas with 351 px of text
            // ends as a 351-wide bitmap.
            if (width != hpWidth || height != hpHeight)
            {
                Bitmap newimg = new Bitmap(hpWidth, hpHeight);
                if (newimg != null)
                {
                    Graphics g = Graphics.FromImage(newimg);
                    g.DrawImage(img, 0, 0);
                    g.Dispose();
                    img.Dispose();
                    img = newimg;
                }
            }
            return img;
        }

        /// <summary>
        /// 绘制单个文字, 返回绘制宽度
        /// </summary>
        /// <param name="paint"></param>
        /// <param name="A"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="baseAscent"></param>
        /// <param name="wzHeight"></param>
        /// <returns></returns>
        private float DrawCharacter(TextPaint paint, char A, float left, float top, float baseAscent, float wzHeight)
        {
            float Result;

            // Vertical text is drawn entirely by DrawVertical, which returns its own advance.
            if (vertical)
            {
                return DrawVertical(paint, A, left, top, baseAscent, wzHeight);
            }

            var txt = A.ToString();
            // Small line heights with useDot set use bitmap glyphs of size 16 (height up to 20) or
            // 24. The advance is fixed: half width for codes below 128, so 'A' at height 18
            // advances 8.
            if (useDot && wzHeight <= 26)
            {
                Bitmap cbmp;
                int wzWidth;

                if (wzHeight <= 20)
                {
                    cbmp = Utils.FontHelper.DrawStringWithDotFont(txt, 16);

                    m_paint.g.DrawImage(cbmp, left, top);
                    wzWidth = A < 128 ? 8 : 16;
                }
                else
                {
                    cbmp = Utils.FontHelper.DrawStringWithDotFont(txt, 24);
                    m_paint.g.DrawImage(cbmp, left, top);
                    wzWidth = A < 128 ? 12 : 24;
                }
                Result = wzWidth;
            }
            else
            {
                // The advance is measured first; in hollow mode the outline is added to the shared
                // path, otherwise the glyph is filled directly.
                Result = m_paint.MeasureText(txt);

                if (fontHollow != 0)
                {
                    m_path.AddString(txt, m_paint.font.FontFamily, (int)m_paint.font.Style, m_paint.font.Size, new PointF(left, top),
                        StringFormat.GenericTypographic);
                }
                else
                {
                    m_paint.g.DrawString(txt, m_paint.font, Brushes.Black, left, top, StringFormat.GenericTypographic);
                }
            }
            return Result;
        }

        /// <summary>
        /// Renders one character into its own bitmap, rotates it when CanVertical allows, centers
        /// it within the line height and draws it at left. The returned value is the space it takes
        /// along the line.
        /// </summary>
        private float DrawVertical(TextPaint paint, char A, float left, float top, float baseAscent, float wzHeight)
        {
            Bitmap cbmp;

            string txt = A.ToString();
            if (useDot && wzHeight <= 26)
            {
                cbmp = Utils.FontHelper.DrawStringWithDotFont(txt, wzHeight <= 20 ? 16 : 24);
            }
            else
            {
                // The temporary bitmap is at least 10x10 so very small measurements still yield a
                // valid bitmap.
                int w1 = (int)paint.MeasureText(txt);
                int h1 = (int)GetTextHeight(m_paint, txt);

                if (w1 < 10) w1 = 10;
                if (h1 < 10) h1 = 10;

                cbmp = new Bitmap(w1, h1);
                Graphics g = Graphics.FromImage(cbmp);

                if (fontHollow != 0)
                {
                    GraphicsPath path = new GraphicsPath();
                    path.AddString(txt, paint.font.FontFamily, (int)paint.font.Style, paint.font.Size, new PointF(0, 0),
                        new StringFormat());
                    using (Pen pen = new Pen(Color.Black))
                    {
                        g.DrawPath(pen, path);
                    }
                    path.Dispose();
                }
                else
                {
                    g.DrawString(txt, paint.font, Brushes.Black, 0, 0, StringFormat.GenericTypographic);
                    // For rotatable characters with a font size over 500, the glyph is drawn
                    // twelve more times, shifted down by 60, 55, … 5 pixels.
                    if (CanVertical(txt[0]) && paint.font.Size > 500)
                    {
                        for (var yy = -60; yy < 0; yy += 5)
                        {
                            StringFormat format = StringFormat.GenericTypographic;
                            g.DrawString(txt, paint.font, Brushes.Black, 0, -yy, format);
                        }
                    }
                }
                g.Dispose();
            }

            int cw;
            // Rotatable glyphs are turned with BmpRotate and centered vertically in the line; the
            // advance is the rotated bitmap's width.
            if (CanVertical(A))
            {
                cbmp = Utils.BRAVATIXBitmap.BmpRotate(cbmp, 3);

                cw = cbmp.Width;
                var ch = cbmp.Height;
                top = top + (wzHeight - ch) / 2;
            }
            else if (txt.Equals("〇"))
            {
                // 〇 is centered using the X of the point CalcRealWidthHeight returns, and advances
                // by the width of the reference glyph.
                var p = Utils.FontHelper.CalcRealWidthHeight(ref cbmp);

                float tw = (int)paint.MeasureText("国");

                top = top + (wzHeight - p.X) / 2;
                cw = (int)tw;
            }
            else if (txt.Equals("0"))
            {
                // 0 is rescaled to 0.6 and 1.1 times the reference width, then centered. With tw
                // 40 the targets are 24 and 44, left moves by 8, and the advance is 40.
                Point p = Utils.FontHelper.CalcRealWidthHeight(ref cbmp);

                int tmpW = p.X;
                int tmpH = p.Y;

                float tw = (int)paint.MeasureText("国");

                float scaleW = tw * 1.1f;
                float scaleH = tw * 0.6f;

                cbmp = Utils.BRAVATIXBitmap.ToScaleCenter(cbmp, scaleH / tmpW, scaleW / tmpH);
                top = top + (wzHeight - cbmp.Height) / 2;
                left += (int)((tw - scaleH) * 0.5f);
                cw = (int)tw;
            }
            else
            {
                // Remaining non-rotatable characters (brackets, braces, other digits) are drawn
                // upright, centered in the line height, and advance by their bitmap width.
                var h1 = cbmp.Height;

                top = top + (wzHeight - h1) / 2;
                cw = cbmp.Width;
            }

            paint.g.DrawImage(cbmp, left, top + baseAscent);
            cbmp.Dispose();

            return cw;
        }

        /// <summary>
        /// Lays out m_textarr at the given font size into m_lineinfos, sets m_realWidth and
        /// m_realHeight, and returns the line count. In single-line mode with m_adjust 1 and text
        /// wider than maxwidth, it returns 2 right after adding the line.
        /// </summary>
        private int CalcTextSize(float maxwidth, float maxheight, float fontSize, float textDistance, int textMode)
        {
            m_lineinfos.Clear();
            m_realHeight = 0;
            m_realWidth = 0;
            int lineNum = 0;

            // Every measurement in GetOneLineData goes through m_paint, so the font for this size
            // must be set first.
            m_paint.SetFont(MakeFont(fontSize));

            float wzHeight = GetTextHeight(m_paint, textMode);
            // Width of the reference glyph, used as one character for the indent
            // (m_sectionIndentWord * gapMm) and for the italic allowance.
            float gapMm = GetTextWidth(m_paint);

            //行距额外数 (rowSpaceMode = 0~3 时为 wzHeight 的比例; = 4 时为热敏打印分辨率的个数, 绝对单位)
            int sSpace = (int)CalcRowSpace(wzHeight, m_lineSpaceMode, m_lineSpace);
            // Gap used after a hard break or a full section: the row space plus m_sectionSpace
            // converted from mm, or just the row space when that is 0.
            var ssSpace = (m_sectionSpace != 0) ? sSpace + Utils.UnitConvert.MM2PrintPX(m_sectionSpace) : sSpace;
            var rowDistance = sSpace;
            bool bHeader = true;
            int sLine = 1;
            float iIndent = m_sectionIndentWord * gapMm;

            if (textMode == 0)
            {
                // The whole text forms one line. With fixed height and mode 4, the line is
                // stretched to the box: wzHeight 25 in a 50-high box gives vertScale 2.
                LineInfo li = GetSingleLineData(0, (int)maxwidth, textDistance, horzAlignMode);
                li.posY = 0;
                if (m_autoHeight || horzAlignMode != 4)
                {
                    m_realHeight = wzHeight;
                }
                else
                {
                    m_realHeight = maxheight;
                    li.vertScale = maxheight / (wzHeight);
                }
                m_realWidth = li.linewidth;

                m_lineinfos.Add(li);
                if (m_adjust == 1 && m_realWidth > maxwidth)
                {
                    return 2;
                }
                lineNum++;
            }
            else
            {
                int pos = 0;
                // Each pass consumes li.charnum words, which is at least one while words remain,
                // so the loop always advances.
                while (pos < m_textarr.Count)
                {
                    var li = GetOneLineData(pos, maxwidth, gapMm, textDistance,
                        horzAlignMode, iIndent, bHeader);

                    li.posY = m_realHeight;
                    pos += li.charnum;
                    m_realHeight += wzHeight;

                    // Spacing is added only between lines, never after the last. A hard break adds
                    // section space and gives the next line the first-line indent. With
                    // m_sectionLine 3, lines one and two are followed by rowDistance and line
                    // three by ssSpace, then the count restarts.
                    if (pos < m_textarr.Count)
                    {
                        if (li.hardline)
                        {
                            m_realHeight += ssSpace;
                            bHeader = true;
                            sLine = 1;
                        }
                        else
                        {
                            if (m_sectionLine > 0 && sLine >= m_sectionLine)
                            {
                                m_realHeight += ssSpace;
                                sLine = 1;
                            }
                            else
                            {
                                m_realHeight += rowDistance;
                                sLine++;
                            }
                            bHeader = false;
                        }
                    }
                    if (li.linewidth > m_realWidth)
                    {
                        m_realWidth = li.linewidth;
                    }
                    m_lineinfos.Add(li);
                    lineNum++;
                }

                // Mode 3 spreads the free height: with maxheight 200, m_realHeight 140 and four
                // lines, dy is 20, the lines shift by 0, 20, 40 and 60, and m_realHeight becomes
                // 200.
                if (vertAlignMode == 3 && lineNum > 1 && maxheight > m_realHeight)
                {
                    //计算行间对齐行距
                    float dy = (maxheight - m_realHeight) / (lineNum - 1), offset = 0;
                    for (int i = 0; i < lineNum; i++)
                    {
                        LineInfo li = m_lineinfos[i];
                        li.posY += offset;
                        offset += dy;
                    }
                    m_realHeight = maxheight;
                }

            }
            return lineNum;
        }

        /// <summary>
        /// Fits words greedily from start until the next one would pass width. The result counts
        /// the words consumed (trailing spaces and a closing NEWLINE included), realnum as the
        /// count up to the last non-space word, and posX from the indent and alignment.
        /// </summary>
        private LineInfo GetOneLineData(int start, float width, float wzWidth,
            float wzDistance, int horzAlignMode, float indent,
            bool bHeader)
        {
            var li = new LineInfo();
            // Horizontal italic text reserves 3/15 of a character width at the line end; wzWidth
            // 30 reserves 6.
            var italicAdd = (vertical || fontItalic == 0) ? 0 : wzWidth * 3f / 15f;
            var spacing = wzDistance;
            var charnum = 0;
            float tw = 0;
            int realnum = 0;
            float actualwidth = 0;
            float indentx = 0;
            // A positive indent applies to the first line of a paragraph; a negative one applies,
            // as a positive offset, to every other line, so -40 starts those lines at 40.
            if (indent != 0)
            {
                if (indent > 0 && bHeader)
                {
                    indentx = indent;
                }
                if (indent < 0 && !bHeader)
                {
                    indentx = -indent;
                }
            }
            bool newline = true;
            for (int i = start; i < m_textarr.Count; i++)
            {
                // A NEWLINE word is consumed into charnum but not realnum, marks a hard break and
                // ends the line.
                if (m_textarr[i].type == Utils.WordType.NEWLINE)
                {
                    charnum++;
                    li.hardline = true;
                    break;
                }
                var s = m_textarr[i].wstr;
                float awidth;
                // Vertical rotatable characters occupy their height along the line; in horizontal
                // text a space counts as half a reference width.
                if (vertical)
                {
                    if (CanVertical(s[0]))
                    {
                        awidth = GetTextHeight(m_paint, 0);
                    }
                    else
                    {
                        awidth = m_paint.MeasureText(s);
                    }
                }
                else
                {
                    if (' ' == s[0])
                    {
                        awidth = GetTextWidth(m_paint) / 2;
                    }
                    else
                    {
                        awidth = m_paint.MeasureText(s);
                    }
                }
                // cellScale widens every word except in mode 4; the same value is stored as
                // horzScale for drawing.
                if (horzAlignMode != 4)
                {
                    awidth *= cellScale;
                }
                // The realnum > 0 check always accepts at least the first non-space word even if
                // it overflows. actualwidth leaves out trailing spaces.
                if ((realnum > 0) && (indentx + actualwidth + spacing + awidth + italicAdd) > width)
                {
                    newline = false;
                    break;
                }
                if (charnum == 0)
                {
                    tw = awidth;
                }
                else
                {
                    tw += spacing + awidth;
                }
                charnum++;
                if (!Utils.BRAVATIXString.isSpace(s))
                {
                    realnum = charnum;
                    actualwidth = tw;
                }
            }
            actualwidth += italicAdd;
            // Alignment applies only to lines narrower than the width without auto width. Width
            // 300, text 240 and no indent gives posX 30 in mode 1 and 60 in mode 2. In mode 3 with
            // five words the gap grows by 15, but only for lines that ended by wrapping.
            if (((actualwidth + indentx) < width) && !m_autoWidth)
            {
                switch (horzAlignMode)
                {
                    case 0:
                        break;
                    case 1:
                        {
                            indentx += ((width - actualwidth - indentx) / 2);

                            break;
                        }
                    case 2:
                        {
                            indentx += width - actualwidth - indentx;

                            break;
                        }
                    case 3:
                        {
                            if (!newline && realnum > 1)
                            {
                                spacing = wzDistance +
                                    ((width - actualwidth - indentx) / (realnum - 1));
                            }
                            break;
                        }
                }
            }
            li.posX = indentx;
            li.charstart = start;
            li.charnum = charnum;
            li.gapChar = spacing;
            li.horzScale = cellScale;
            li.vertScale = 1f;
            li.realnum = realnum;
            // linewidth includes the indent or alignment offset but not extra gap from mode 3.
            li.linewidth = indentx + actualwidth;
            return li;
        }

        /// <summary>
        /// Mode 0 uses the reference glyph's height cut to an integer; other modes use its width.
        /// Vertical italic adds a quarter, so 40 becomes 50.
        /// </summary>
        private float GetTextHeight(TextPaint paint, int TextMode)
        {
            if (paint.font == null)
            {
                return 0;
            }

            float result;
            if (TextMode == 0)
            {
                SizeF s = paint.g.MeasureString("国", paint.font, 0, StringFormat.GenericTypographic);
                result = (int)s.Height;
            }
            else
            {
                result = paint.font.Height;
                result = paint.g.MeasureString("国", paint.font, 0, StringFormat.GenericTypographic).Width;
            }
            //加斜体刚好
            if (vertical && (fontItalic != 0))
            {
                result += result / 4;
            }
            return result;
        }

        private float GetAscent(TextPaint paint)
        {
            // Scales the family's regular cell ascent by measured height over em height; ascent
            // 1800, em 2048 and height 40 give about 35.2.
            var size = paint.g.MeasureString("国", paint.font, 0, StringFormat.GenericTypographic);
            var fmly = paint.font.FontFamily;
            float ascent = fmly.GetCellAscent(FontStyle.Regular);
            float emHeight = fmly.GetEmHeight(FontStyle.Regular);
            float result = ascent * size.Height / emHeight;
            return result;
        }

        /// <summary>
        /// True for every character except 〇, parentheses, braces and ASCII digits; those take the
        /// upright branches in DrawVertical.
        /// </summary>
        private bool CanVertical(char a)
        {
            if (a != '〇' && a != '(' && a != ')' && a != '{' && a != '}' && !(a >= '0' && a <= '9'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Height of the given string itself, used to size the per-character bitmap in
        /// DrawVertical.
        /// </summary>
        private float GetTextHeight(TextPaint paint, string text)
        {
            if (paint.font == null)
            {
                return 0f;
            }

            Font font = paint.font;
            SizeF sf = paint.g.MeasureString(text, font, 0, StringFormat.GenericTypographic);
            return sf.Height;
        }

        /// <summary>
        /// Width of the reference glyph, treated as one full character for spaces, indents and
        /// single-line height.
        /// </summary>
        private float GetTextWidth(TextPaint paint)
        {
            return paint.MeasureText("国");
        }

        /// <summary>
        /// Mode 0 adds nothing, modes 1 to 3 a fraction of the row height, mode 4 an absolute mm
        /// value converted to pixels, and any other value 0. A row height of 30 gives 6 in mode 1
        /// and 15 in mode 2.
        /// </summary>
        private float CalcRowSpace(float rowHeight, int rowSpaceMode, float textRowSpace)
        {
            float result = 0;
            switch (rowSpaceMode)
            {
                case 0:
                    result = 0;
                    break;
                case 1:
                    result = rowHeight * 0.2f;
                    break;
                case 2:
                    result = rowHeight * 0.5f;
                    break;
                case 3:
                    result = rowHeight * 1;
                    break;
                case 4:
                    result = Utils.UnitConvert.MM2PrintPX(textRowSpace);
                    break;
            }
            return result;
        }

        /// <summary>
        /// One laid-out line: top-left position in pixels, the word range consumed, how many of
        /// those words are drawn, whether it ended at a line break, its scales, its gap between
        /// words and its total width.
        /// </summary>
        public class LineInfo
        {
            public float posX;
            public float posY;
            public int charstart;
            public int charnum;
            public bool hardline;
            public float horzScale;
            public float vertScale;
            public float gapChar;
            public int realnum;
            public float linewidth;
        }

        /// <summary>
        /// Pairs a Graphics with the font used to measure and draw; ChangeGraphics switches the
        /// Graphics while the font stays.
        /// </summary>
        class TextPaint
        {
            public Graphics g;
            public Font font;

            public TextPaint(Graphics g, int drawmode)
            {
                ChangeGraphics(g, drawmode);
            }

            public void ChangeGraphics(Graphics g, int drawmode)
            {
                this.g = g;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // For print or kept anti-aliasing, drawmode is cast directly to TextRenderingHint;
                // otherwise both shapes and text use plain anti-aliasing.
                if (ForPrint || DrawsConfig.G_KeepAntiAlias)
                {
                    g.SmoothingMode = SmoothingMode.Default;
                    g.TextRenderingHint = (TextRenderingHint)drawmode;
                }
                else
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                }
            }

            public float MeasureText(string wstr)
            {
                if (font == null)
                    return 0;

                // A lone space measures near zero under GenericTypographic, which leaves out
                // trailing whitespace, so it is measured as "0" instead.
                if (" ".Equals(wstr))
                    wstr = "0";

                return g.MeasureString(wstr, font, 0, StringFormat.GenericTypographic).Width;
            }

            public void SetFont(Font font)
            {
                this.font = font;
            }
        }

        /// <summary>
        /// Valid after DoDrawText or DrawAsSVG has run layout.
        /// </summary>
        public float GetRealWidth()
        {
            return m_realWidth;
        }

        public float GetRealHeight()
        {
            return m_realHeight;
        }

        /// <summary>
        /// Runs layout only, then builds an SVG sized m_width by m_height with a background
        /// rectangle and one text element per line. Each element joins that line's first realnum
        /// words. A nonzero Rotation turns the document in 90-degree steps about its center.
        /// </summary>
        public string DrawAsSVG(int Rotation)
        {
            DoDrawText(true);

            float fsize = Utils.UnitConvert.MM2PrintPX(fontSize);


            SvgDocument svgDoc = new SvgDocument();
            svgDoc.Width = m_width;
            svgDoc.Height = m_height;

            try
            {
                SvgRectangle levelGroup = new SvgRectangle
                {
                    X = 0,
                    Y = 0,
                    Width = m_width,
                    Height = m_height
                };

                // Nonzero colors are read as a packed ARGB value by Color.FromArgb.
                Color bkgcolor = bkgColor == 0 ? Color.White : Color.FromArgb(bkgColor);

                levelGroup.Fill = new SvgColourServer(bkgcolor);

                svgDoc.Children.Add(levelGroup);
                string strSVG = svgDoc.GetXML();
            }
            catch
            {
            }



            for (int i = 0; i < m_lineinfos.Count; i++)
            {
                var li = m_lineinfos[i];
                var index = li.charstart;
                var charnum = li.realnum;
                var posX = li.posX;
                var posY = li.posY;

                // Lines starting below the document height end the loop, so no later line is
                // emitted.
                if (posY > m_height)
                {
                    break;
                }

                var txt = "";

                for (int k = 0; k < charnum; k++)
                {
                    var wInfo = m_textarr[index + k];

                    txt += wInfo.wstr;

                }

                SvgText text = new SvgText
                {
                    Text = txt,
                    FontSize = fsize,
                    FontFamily =familyName
                };

                if (fontBold != 0)
                {
                    text.FontWeight = SvgFontWeight.Bold;
                }
                text.FontStyle = (fontItalic != 0) ? SvgFontStyle.Italic : SvgFontStyle.Normal;

                text.X.Add(posX);
                // SVG places text by its baseline, so the line's top is moved down by the font
                // size.
                text.Y.Add(posY + fsize);

                svgDoc.Children.Add(text);
            }

            // Rotation 1 rotates by 90 degrees about (m_width/2, m_height/2); Rotation 0 adds no
            // transform.
            var angel = Rotation * 90;

            if (Math.Abs(angel) > 0.0001)
            {
                var rotateCx = m_width / 2.0f;
                var rotateCy = m_height / 2.0f;

                svgDoc.Transforms = new Svg.Transforms.SvgTransformCollection
                {
                    new Svg.Transforms.SvgRotate(angel, rotateCx, rotateCy)
                };
            }

            var svg = svgDoc.GetXML();
            return svg;
        }
    }
}
