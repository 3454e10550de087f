/*
 * Describes a text element's font, turns it into a GDI+ Font, and converts between points and
 * millimetres. The fontSIZEs table pairs each point size with its millimetre height and a label,
 * ordered from largest to smallest, and the index lookups depend on that order. LoadFont converts
 * fontSize to print pixels and passes it to MakeFont, which resolves the family through GetFont
 * and then applies bold, italic and underline.
 */
using System;
using System.Drawing;

namespace PelriRio.draws
{
    public class DrawsFont : DrawsBase
    {

        public static float[] fontSizeList =
            {8, 9, 10, 11, 12, 14, 16, 18,  20,22,  24, 26,  28, 36, 48, 72 , 42, 36, 26, 24, 22, 18, 16, 15,  14, 12, 10.5f, 9, 7.5f, 6.5f, 5.5f, 5, 4.3f, 3.5f,2.8f };
        /// <summary>
        /// Millimetres per point (1/72 inch), so 12 pt is about 4.234 mm.
        /// </summary>
        private static readonly float V_PAUD2MM = (float)Math.Round(0.3528f, 5);

        public class FS
        {
            public float paud;
            public float mmm;
            public string tip;
            public FS(float p, float m,string t)
            {
                this.paud = p;
                this.mmm = m;
                this.tip = t;
            }
        }
        public static FS[] fontSIZEs = new FS[]{
            new FS(128,45.158f, "128磅"),
            new FS(100,35.28f, "100磅"),
            new FS(84,29.635f, "84磅"),
            new FS(72,25.401f, "特大号"),
            new FS(63,22.223f, "大特号"),
            new FS(54,19.051f, "特号"),
            new FS(42,14.761f, "初号"),
            new FS(36,12.7f, "小初号"),
            new FS(31.5f,11.113f, "大一号"),
            new FS(26,9.173f, "一号"),
            new FS(24,8.467f, "小一号"),
            new FS(22,7.762f, "二号"),
            new FS(18,6.35f, "小二号"),
            new FS(16,5.645f, "三号"),
            new FS(15,5.292f, "小三号"),
            new FS(14,4.939f, "四号"),
            new FS(12,4.234f, "小四号"),
            new FS(10.5f,3.704f, "五号"),
            new FS(9,3.175f, "小五号"),
            new FS(8,2.822f, "大六号"),
            new FS(7.5f,2.646f, "六号"),
            new FS(7,2.47f, "中六号"),
            new FS(6.5f,2.293f, "小六号"),
            new FS(6,2.116f, "大七号"),
            new FS(5.5f,1.94f, "七号"),
            new FS(5,1.764f, "八号"),
            new FS(4.3f,1.5f, "小八号"),
            new FS(3.5f,1.25f, "九号"),
            new FS(2.8f,1f,"十号")
        };

        public int fontBold = 0;
        public int fontItalic = 0;
        public int fontUnderline = 0;
        public int fontHollow = 0;
        public string familyName = "黑体";
        public float fontSize = 10;
        public float cellScale = 1;
        public bool useDot;

        public int drawmode;
        public int horzAlignMode = 0;     // 0:没有对齐 1:左对齐 2:居中对齐 3:右对齐 4:两端对齐 5:分散对齐

        public float cellSpace = 0;
        public Color fontColor = Color.Black;

        public DrawsFont(int bkgColor, float dpi, float width, float height) : base(bkgColor, dpi, width, height)
        {

        }

        /// <summary>
        /// Returns the first, and so largest, entry whose point size is at most size + 0.5, so 11
        /// gives index 17 (10.5 pt). A size of 127.5 or more gives 0, and a size below 2.3 falls
        /// back to the last entry.
        /// </summary>
        public static int FindIndexByPaud(float size)
        {
            for (int i = 0; i < fontSIZEs.Length; i++)
            {
                if (fontSIZEs[i].paud <= (size + 0.5f))
                {
                    return i;
                }
            }
            return fontSIZEs.Length - 1;
        }
        /// <summary>
        /// Same search on the millimetre column, with the margin also in millimetres, so 4.0 gives
        /// index 16 (4.234 mm).
        /// </summary>
        public static int FindIndexByMMM(float size)
        {
            for (int i = 0; i < fontSIZEs.Length; i++)
            {
                if (fontSIZEs[i].mmm <= (size + 0.5f))
                {
                    return i;
                }
            }
            return fontSIZEs.Length - 1;
        }
        
        /// <summary>
        /// useSize 0 reads fontSize as points and converts it, and 1 takes it as millimetres. Any
        /// other value ignores fontSize and reads the table at fontIndex, which must be in range.
        /// </summary>
        public static float FindSize(int useSize, float fontSize, int fontIndex)
        {
            switch(useSize)
            {
                case 0:
                    return fontSize * V_PAUD2MM;
                case 1:
                    return fontSize;
                default:
                    return fontSIZEs[fontIndex].mmm;
            }
        }

        /// <summary>
        /// Rounds to a tenth of a point: 5 mm gives 141.72 tenths, which rounds to 142, so 14.2 pt.
        /// </summary>
        public static float FontMM2Paud(float mm)
        {
            return (float)Math.Round(mm * 10 / V_PAUD2MM) / 10.0f;
        }
        /// <summary>
        /// Rounds to a thousandth of a millimetre: 12 pt gives 4233.6, which rounds to 4234, so
        /// 4.234 mm.
        /// </summary>
        public static float FontPaud2MM(float paud)
        {
            return (float) Math.Round(paud * V_PAUD2MM * 1000) / 1000.0f;
        }

        /// <summary>
        /// A non-positive result falls back to 10 pixels. The caller must dispose the returned
        /// Font.
        /// </summary>
        public Font LoadFont(float fScale = 1)
        {
            float ft = Utils.UnitConvert.MM2PrintPX(fontSize) * fScale;
            if(ft <= 0)
                ft = 10;
            return MakeFont(ft);
        }

        public Font MakeFont(float fsize)
        {
            Font DrawsFont;
            DrawsFont = GetFont(familyName, fsize);
            FontStyle fs = FontStyle.Regular;
            if (fontItalic == 1)
                fs |= FontStyle.Italic;
            if (fontUnderline == 1)
                fs |= FontStyle.Underline;
            if (fontBold == 1)
                fs |= FontStyle.Bold;

            // A styled copy replaces the base font, which is disposed, so only one Font is
            // returned. Each flag applies only when it equals 1.
            if (fs != FontStyle.Regular)
            {
                Font baseFont = DrawsFont;
                DrawsFont = new Font(baseFont, fs);
                baseFont.Dispose();
            }

            return DrawsFont;
        }

        /// <summary>
        /// A family found by FindPrivateFontFamily takes precedence over an installed font of the
        /// same name. Both are sized in pixels, which matches the size LoadFont computes.
        /// </summary>
        private Font GetFont(string fname, float fsize)
        {
            Font ft = null;

            FontFamily ff = PelriRio.Utils.FontHelper.FindPrivateFontFamily(fname);

            if (ff != null)
            {
                ft = new Font(ff, fsize, GraphicsUnit.Pixel);
                return ft;
            }
            if (ft == null)
                ft = new Font(fname, fsize, GraphicsUnit.Pixel);
          
            return ft;
        }
    }
}
