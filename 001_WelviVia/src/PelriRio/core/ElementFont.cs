/*
 * Element base that carries font settings, each stored under a BRAVATIXField name, and some
 * readable under a second name as well. The static helpers map a size in millimetres or points to
 * an entry of DrawsFont.fontSIZEs by scanning from the start for the first entry whose value does
 * not exceed the given size, so the result depends on the table's order. changeFontSizMode
 * converts FontSize or FontIndex when switching the size unit between points (0), millimetres (1)
 * and named size (2). GetFontStyleName turns the bold and italic flags into a display name.
 */
using System.Printing;
using System.Windows;
using System.Windows.Forms;
using PelriRio.draws;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class ElementFont : ElementBase
    {
        [BRAVATIXField(Name ="familyName", Type = "String", Default ="font_heiti")]
        public string FontName { get; set; } = "font_heiti";
        [BRAVATIXField(Name = "useSize", Type = "Integer", Default = "0")]
        public int FontSizeStyle { get; set; }
        [BRAVATIXField(Name = "fontSize", Type = "Float", Default ="10")]
        public float FontSize { get; set; } = 10;
        [BRAVATIXField(Name = "fontIndex", Type = "Integer", Default = "17")]
        public int FontIndex { get; set; } = 17;
        /// <summary>
        /// Read from "fontBold" or "fontBlod"; GetFontStyleName treats only 1 as set.
        /// </summary>
        [BRAVATIXField(Name = "fontBold", Name2 = "fontBlod", Type = "Integer", Default = "0")]
        public int FontBold { get; set; }
        [BRAVATIXField(Name = "fontItalic", Type = "Integer", Default = "0")]
        public int FontItalic { get; set; }
        [BRAVATIXField(Name = "fontUnderline", Type = "Integer", Default = "0")]
        public int FontUnderline { get; set; }
        [BRAVATIXField(Name = "fontHollow", Type = "Integer", Default = "0")]
        public int FontHollow { get; set; }
        [BRAVATIXField(Name = "useDot", Type = "Integer", Default = "0")]
        public int UseDot { get; set; }
        [BRAVATIXField(Name = "drawmode", Type = "Integer", Default ="1")]
        public int DrawCharMode { get; set; } = 1;
        [BRAVATIXField(Name = "horzAlignMode", Name2 = "textAlignMode", Type = "Integer", Default = "0")]
        public int HorzAlignMode { get; set; }
        /// <summary>
        /// Also read under "fontWidthScale"; the default scale is 1.
        /// </summary>
        [BRAVATIXField(Name = "cellScale", Name2 = "fontWidthScale", Type = "Float", Default = "1")]
        public float WordScale { get; set; } = 1;
        [BRAVATIXField(Name = "cellSpace", Name2 = "textCellSpace", Type = "Float", Default ="0")]
        public float WordSpace { get; set; }
        [BRAVATIXField(Name ="chkAdjust", Type = "Integer")]
        public int ChkAdjust { get; set; }
        [BRAVATIXField(Name ="chkManual", Type = "Boolean", Default ="false")]
        public bool ChkManual { get; set; }

        /// <summary>
        /// Returns the tip of the first table entry whose mmm is at most fontsize, or "未知" when
        /// fontsize is smaller than every entry.
        /// </summary>
        public static string GetFontSizeNameBySize(float fontsize)
        {
            for(int i = 0; i < DrawsFont.fontSIZEs.Length; i++)
            {
                if(DrawsFont.fontSIZEs[i].mmm <= fontsize)
                {
                    return DrawsFont.fontSIZEs[i].tip;
                }
            }
            return "未知";
        }

        /// <summary>
        /// Falls back to 0 when nothing matches, which looks the same as a match on the first
        /// entry.
        /// </summary>
        public static int GetFontSizeIdx(float fontsize)
        {
            for (int i = 0; i < DrawsFont.fontSIZEs.Length; i++)
            {
                if (DrawsFont.fontSIZEs[i].mmm <= fontsize)
                {
                    return i;
                }
            }
            return 0;
        }
        /// <summary>
        /// Same scan as GetFontSizeNameBySize, but compares point sizes (paud) rather than
        /// millimetres.
        /// </summary>
        public static string getFontSizeNameByPaund(float fontpound)
        {
            for (int i = 0; i < DrawsFont.fontSIZEs.Length; i++)
            {
                if (DrawsFont.fontSIZEs[i].paud <= fontpound)
                {
                    return DrawsFont.fontSIZEs[i].tip;
                }
            }
            return "未知";
        }

        /// <summary>
        /// The point-size version of GetFontSizeIdx, also falling back to 0.
        /// </summary>
        public static int getFontPoundIdx(float fontpound)
        {
            for (int i = 0; i < DrawsFont.fontSIZEs.Length; i++)
            {
                if (DrawsFont.fontSIZEs[i].paud <= fontpound)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Clamps the index before reading, so −3 gives entry 0 and any index past the end gives
        /// the last entry.
        /// </summary>
        internal static float getFontSizeByIndex(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= DrawsFont.fontSIZEs.Length)
            {
                index = DrawsFont.fontSIZEs.Length - 1;
            }
            return DrawsFont.fontSIZEs[index].mmm;
        }
        /// <summary>
        /// Sixteen numeric point sizes followed by sixteen named Chinese sizes.
        /// </summary>
        public static string[] fontSizesWindowList = new string[]{
                            "8", "9", "10", "11", "12", "14", "16", "18", "20",
                             "22", "24", "26", "28", "36", "48", "72",
                              "初号", "小初", "一号", "小一", "二号", "小二", "三号", "小三", "四号", "小四", "五号", "小五", "六号", "小六", "七号", "八号"
                        };

        /// <summary>
        /// Returns false and changes nothing when the mode is already current. Each conversion
        /// reads the old FontSizeStyle, so that field is updated last. Leaving named-size mode
        /// reads fontSIZEs[FontIndex], so FontIndex must be a valid index. Switching to 2 sets
        /// FontIndex but leaves FontSize as it was. Any other newMode value is stored without
        /// converting anything.
        /// </summary>
        public bool changeFontSizMode(int newMode)
        {
            if(newMode == FontSizeStyle)
            {
                return false;
            }
            switch (newMode)
            {
                /*  0-磅    1-毫米  2-字号 */
                case 0:
                    FontSize = FontSizeStyle == 1 ? DrawsFont.FontMM2Paud(FontSize) : DrawsFont.fontSIZEs[FontIndex].paud;
                    break;
                case 1:
                    FontSize = FontSizeStyle == 0 ? DrawsFont.FontPaud2MM(FontSize) : DrawsFont.fontSIZEs[FontIndex].mmm;
                    break;
                case 2:
                    FontIndex = FontSizeStyle == 0 ? DrawsFont.FindIndexByPaud(FontSize) : DrawsFont.FindIndexByMMM(FontSize);
                    break;
            }
            FontSizeStyle = newMode;
            return true;
        }

        public ElementFont(LabelModel lb, ELEMENTTYPE type, string content, float x, float y, float w, float h, bool hasName)
            : base(lb, type, content, x, y, w, h, hasName)
        {
        }

        /// <summary>
        /// Only the value 1 counts as set; any other value is treated as off.
        /// </summary>
        public string GetFontStyleName()
        {
            string fontStyle = "常规";
            if (this.FontBold == 1 && this.FontItalic == 1) {
                fontStyle = "粗斜体";
            }
            else if (this.FontBold == 1 && this.FontItalic == 0)
            {
                fontStyle = "粗体";
            }
            else if (this.FontBold == 0 && this.FontItalic == 1)
            {
                fontStyle = "斜体";
            }
            return fontStyle;
        }

    }
}
