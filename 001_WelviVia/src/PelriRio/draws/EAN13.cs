/*
 * Renders EAN-13 barcodes as bitmaps with their digits printed under the bars. SetData must run
 * first: it makes the input 13 digits long, keeps any extra leading digits as a prefix, stores the
 * text sizes and reserves width for the left-hand text. GetBitmap then calls Encode, which
 * validates the digits and fills a 95-entry module buffer through AppendData. GetBitmap draws the
 * digits and a bar for every entry that is 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using PelriRio.Utils;

namespace PelriRio.draws
{
    public class EAN13
    {
        private string data; //  当前输入数据，标准数据，不足补0
        private String data_EX; // 国家或地区号以及用户自定义不足13位的自己要额外补齐的数据
        private int _textHeight; // 文字高度
        private int _textWeight; // 文字宽度
        /// <summary>
        /// Pixels reserved left of the bars for the prefix and first digit; this stays zero unless
        /// SetData ran.
        /// </summary>
        private int _ex_width; // 额外符号需要的宽度
        private float cellSpace; // 数字间间隔

        public EAN13() { }

        /// <summary>
        /// Sets only the digits. The prefix stays null, which concatenates as empty text, and all
        /// text sizes stay zero.
        /// </summary>
        public EAN13(String data)
        {
            this.data = data;
        }

        // 设置数据
        public void SetData(String data, String prefix, float fontsize, float cellSpace)
        {
            int len = data.Length;
            // Longer input keeps its last 13 digits and appends the leading surplus to the prefix,
            // so "991234567890123" gives prefix "99" and data "1234567890123".
            if (len > 13)
            { // 超过13位
                prefix += data.Substring(0, len - 13);
                data = data.Substring(len - 13);
            }
            else
            { // 不到13位
                // Shorter input is padded with zeros on the right, so "12345" becomes
                // "1234500000000". The last digit is encoded as given and never computed.
                while (len++ < 13)
                {
                    data += "0"; // 补全
                }
            }
            this.data = data;
            this.data_EX = prefix;
            this.cellSpace = cellSpace;
            _textHeight = (int)fontsize; // 文字高度为字号
            _textWeight = (int)(fontsize / 2); // 文字宽度为高度的一半
            // The reserved width covers the prefix and the first digit, with cellSpace between
            // them. Fontsize 20, prefix "99" and cellSpace 2 give 3 * 10 + 2 * 2 = 34 pixels.
            int len2 = prefix.Length + 1; // 开始符也要显示
            _ex_width = len2 * _textWeight + (int)((len2 - 1) * cellSpace); // 自定义显示要求的宽度
        }

        // 初始化缓冲区
        public byte[] InitBuffer()
        {
            /**
             * 总宽度为： 3 + 42 + 5 + 42 + 3 = 95
             */
            return new byte[3 + 42 + 5 + 42 + 3];
        }

        // 编码数据
        public byte[] Encode()
        {
            // Returns null without throwing when data is missing, is not 13 long or is not all
            // digits; GetBitmap passes that null on.
            if (!IsVaildBarcodeData())
            {
                Clog.V("invalid data length!!");
                return null;
            }
            int dataLen = data.Length;
            int pos = 0;
            byte[] dst = InitBuffer(); // 初始化缓冲区
            int firstDigit = Int32.Parse(data.Substring(0, 1)); // 首个字符
            // The first digit is not drawn as bars; it picks the row of flags that decides how
            // each following digit is encoded.
            byte[] g_or_l = EAN13Constant.FIRST_DIGIT[firstDigit]; // 后面数字的编码规则
            pos += AppendData(EAN13Constant.START_PATTERN, dst, pos, "START CODE"); // 起始符
            for (int i = 1; i < dataLen; i++)
            { // 对剩余12个数据编码
                int end = Int32.Parse(data.Substring(i, 1));
                byte flag = g_or_l[(i - 1)];
                // Flag 0 selects the L pattern, 1 selects the G pattern and any other value
                // selects the R pattern. Each digit fills 7 entries, since the buffer gives 42
                // entries to six digits.
                if (flag == 0)
                { // L Code
                    pos += AppendData(EAN13Constant.L_CODE_PATTERN[end], dst, pos, "L code based number");
                }
                else if (flag == 1)
                {
                    pos += AppendData(EAN13Constant.G_CODE_PATTERN[end], dst, pos, "G code based number");
                }
                else
                {
                    pos += AppendData(EAN13Constant.R_CODE_PATTERN[end], dst, pos, "c code based number");
                }
                // The middle guard goes after the sixth encoded digit, between the two halves of
                // six digits.
                if (i == 6)
                { // 中间符号隔离六个符号
                    pos += AppendData(EAN13Constant.MIDDLE_PATTERN, dst, pos, "MIDDLE CODE");
                }
            }
            pos += AppendData(EAN13Constant.END_PATTERN, dst, pos, "END CODE"); // 结束符
            return dst;
        }

        // 获取bitmap
        public Bitmap GetBitmap(Font font, int width, int height, int bkgColor)
        {
            byte[] dst = Encode(); // 编码后数据
            if (dst == null) return null;

            // The bars get the width left after the reserved text area, but never less than
            // minWidth pixels.
            int def_width = width - _ex_width; // 去除额外符号要求的宽度

            int dstLen = dst.Length;
            // 95 modules plus 3 quiet modules on each side, 101 in all.
            int minWidth = dstLen + 6; // 所需最小宽度

            int finalWidth = Math.Max(def_width, minWidth); // 获取最终宽度
            int len = Math.Max(1, height); // 最终高度
            // tmpWidth is the whole-pixel width of one module. Width 300 with 10 reserved gives
            // finalWidth 290 and tmpWidth 290 / 101 = 2.
            int tmpWidth = finalWidth / minWidth; // 计算单位组成宽度

            // The leftover pixels are split to centre the code. Remain 88 gives left 44, and start
            // 44 + 10 + 6 = 60 is the x of the first module after the reserved text and the left
            // quiet zone.
            int remain = finalWidth - (minWidth * tmpWidth);
            int left = remain / 2;
            int start = left + _ex_width + (3 * tmpWidth);
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb); // 创建bitmap
            Graphics gr = Graphics.FromImage(bitmap);
            // Zero asks for a white background; any other value leaves it transparent.
            if (bkgColor == 0)
            {
                gr.FillRectangle(Brushes.White, 0, 0, width, height); // 默认值为白色背景
            }
            else
            {
                gr.FillRectangle(Brushes.Transparent, 0, 0, width, height); // 默认值为透明背景
            }
            Brush black = new SolidBrush(Color.Black); // bit值为1时的颜色
            Pen p = new Pen(Color.Black); // 笔

            /// 绘制文字
            Clog.V($"条码文字高度={_textHeight}");
            String frontStr = data_EX + data.Substring(0, 1); // 放在条码左边的数字
            // Prefix and first digit are drawn left of the bars, starting at x = left and stepping
            // by text width plus cellSpace. All digits share one baseline, 1.25 text heights above
            // the bottom edge.
            float xx = left;
            float yy = height - _textHeight * 1.25F;
            foreach (char c in frontStr)
            {
                gr.DrawString(c + "", font, Brushes.Black, new PointF(xx, yy));
                xx += _textWeight + cellSpace;
            }
            String aboveStr = data.Substring(1, 6); // 放在条码下方左半部分的数字
            // The text spacing comes from the fontsize given to SetData, not from the font passed
            // here. Digits 2 to 7 are centred within a 43-module span that begins one module after
            // start.
            float frontW = 43 * tmpWidth;
            float aboveW = 6 * _textWeight + 5 * cellSpace;
            float abovex = (frontW - aboveW) / 2f + start + tmpWidth;
            foreach (char c in aboveStr)
            {
                gr.DrawString(c + "", font, Brushes.Black, new PointF(abovex, yy));
                abovex += _textWeight + cellSpace;
            }
            String backStr = data.Substring(7, 6); // 放在条码下方右半部分的数字
            float backW = 6 * _textWeight + 5 * cellSpace;
            // The last six digits use the same centring, shifted to begin 47 modules after start.
            float backx = (frontW - backW) / 2f + start + (47 * tmpWidth);
            foreach (char c in backStr)
            {
                gr.DrawString(c + "", font, Brushes.Black, new PointF(backx, yy));
                backx += _textWeight + cellSpace;
            }

            // 绘制条形码
            int i = 0;
            // j advances one module width per buffer entry, starting at start.
            for (int j = start; i < dstLen; i++, j += tmpWidth)
            {
                if (dst[i] == 1)
                {
                    // Indices 0 and 2, 46 and 48, and 92 and 94 fall in the start, middle and end
                    // guard areas. When they are dark they run the full height, while data bars
                    // stop 1.5 text heights short to leave room for the digits.
                    switch (i)
                    {
                        case 0: // 起始符
                        case 2: // 起始符
                        case 46: // 中间符
                        case 48:// 中间符
                        case 92: // 结束符
                        case 94: // 结束符
                            gr.FillRectangle(black, j, 0, tmpWidth, len);
                            break;
                        default:
                            gr.FillRectangle(black, j, 0, tmpWidth, len - (_textHeight * 3 / 2));
                            break;
                    }
                }
            }
            p.Dispose();
            black.Dispose();
            gr.Dispose();
            return bitmap;
        }



        /**
        * 检查数据是否合法
        * 
        * @return
        */
        public bool IsVaildBarcodeData()
        {
            // Valid data is exactly 13 characters, all ASCII digits. SetData always leaves 13
            // characters, so after it only non-digits can fail.
            if (data == null)
            {
                return false;
            }
            if (data.Length != 13)
            {
                return false;
            }
            return CheckNumber(data);
        }

        /**
         * 检查表示字符的数字是否合法
         * 
         * @param data
         * @return
         */
        private static bool CheckNumber(String data)
        {
            for (int i = 0, len = data.Length; i < len; i++)
            {
                char c = data[i];
                // Only '0' to '9' pass; letters, spaces, signs and non-ASCII digits fail.
                if (c > '9' || c < '0')
                {
                    return false;
                }
            }
            return true;
        }

        /**
         * 将编码模块添加到缓冲区里面
         * 
         * @param src
         * @param dst
         * @param msg
         */
        private int AppendData(byte[] src, byte[] dst, int pos, String msg)
        {
            // Copies src into dst at pos, one byte entry per module, and returns its length so the
            // caller can advance pos. A pattern running past entry 94 makes the copy throw.
            Buffer.BlockCopy(src, 0, dst, pos, src.Length);
            if (msg != null)
            {
                PrintByteArr(msg, src);
            }
            return (src.Length);
        }

        /**
         * 输出编码后的数字数组情况
         * 
         * @param msg
         * @param buff
         */
        private void PrintByteArr(String msg, byte[] buff)
        {
            if (buff != null)
            {
                var sb = new StringBuilder();
                for (int i = 0, len = buff.Length; i < len; i++)
                {
                    byte b = buff[i];
                    sb.Append(b);
                }
            }
        }
    }



}
