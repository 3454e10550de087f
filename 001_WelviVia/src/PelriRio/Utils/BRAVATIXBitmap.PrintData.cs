using System.Collections.Generic;
using System.Drawing;

namespace PelriRio.Utils
{
    /// <summary>
    /// Decoders of the printer byte streams back to the page image, the inverse of the T20 and
    /// DPrinter encoders (DeviceT20/DeviceDPrinter.BuildLabelPrintSendData); each also lists the
    /// commands it read.
    /// </summary>
    public partial class BRAVATIXBitmap
    {
        /// <summary>
        /// T20: 17 nL nH sL sH fw m L1 L2 D0..D3, then rows 16 len bytes / 15 n blank / 1A n repeat /
        /// 18 RLE (80|cnt val or cnt lit.., 00), then 0C. A width or height of 0 takes the data's.
        /// </summary>
        public static Bitmap T20DataToBmp(List<byte> data, int w, int h, out List<string> cmds)
        {
            cmds = new List<string>();
            List<byte[]> rows = new List<byte[]>();
            int k = 0;
            while (k + 13 <= data.Count)
            {
                if (data[k] != 0x17) { k++; continue; }
                int n = data[k + 1] | (data[k + 2] << 8), s = data[k + 3] | (data[k + 4] << 8);
                int len = data[k + 9] | (data[k + 10] << 8) | (data[k + 11] << 16) | (data[k + 12] << 24);
                cmds.Add(string.Format("HEAD h={0} skip={1} fw={2} page={3}/{4} len={5}", n, s, data[k + 5], data[k + 8], data[k + 7], len));
                for (int i = 0; i < s; i++) rows.Add(new byte[0]);
                int end = System.Math.Min(data.Count, k + 13 + len);
                for (k += 13; k < end;)
                {
                    byte op = data[k];
                    if (op == 0x16 && k + 1 < end)
                    {
                        int c = data[k + 1];
                        rows.Add(data.GetRange(k + 2, System.Math.Min(c, end - k - 2)).ToArray());
                        cmds.Add("LINE " + c);
                        k += 2 + c;
                    }
                    else if ((op == 0x15 || op == 0x1A) && k + 1 < end)
                    {
                        byte[] row = op == 0x15 || rows.Count == 0 ? new byte[0] : rows[rows.Count - 1];
                        for (int i = 0; i < data[k + 1]; i++) rows.Add(row);
                        cmds.Add((op == 0x15 ? "BLANK " : "SAME ") + data[k + 1]);
                        k += 2;
                    }
                    else if (op == 0x18)
                    {
                        List<byte> row = new List<byte>();
                        for (k++; k < end && data[k] != 0;)
                        {
                            int c = data[k] & 0x7F;
                            if ((data[k] & 0x80) != 0 && k + 1 < end)
                            {
                                for (int i = 0; i < c; i++) row.Add(data[k + 1]);
                                k += 2;
                            }
                            else
                            {
                                row.AddRange(data.GetRange(k + 1, System.Math.Min(c, end - k - 1)));
                                k += 1 + c;
                            }
                        }
                        k++;
                        rows.Add(row.ToArray());
                        cmds.Add("RLE " + row.Count);
                    }
                    else k++;
                }
                if (k < data.Count && data[k] == 0x0C)
                {
                    cmds.Add("END");
                    k++;
                }
            }
            return RowsToBmp(rows, w, h);
        }

        /// <summary>
        /// DPrinter: 1B 40 1F 27 01 30 88, then rows 1B 4A n blank / 1F 2E n repeat /
        /// 1F 2B start len bytes / 1F 2A len bytes, then 0C; 1B 4E n, the trailing blank of
        /// older data, reads as 1B 4A n.
        /// </summary>
        public static Bitmap DPrinterDataToBmp(List<byte> data, out List<string> cmds)
        {
            cmds = new List<string>();
            List<byte[]> rows = new List<byte[]>();
            for (int k = 0; k < data.Count;)
            {
                byte op = data[k];
                byte op2 = k + 1 < data.Count ? data[k + 1] : (byte)0;
                int n = k + 2 < data.Count ? data[k + 2] : 0;
                if (op == 0x1B && op2 == 0x40) { cmds.Add("INIT"); k += 7; }
                else if (op == 0x1B && (op2 == 0x4A || op2 == 0x4E))
                {
                    for (int i = 0; i < n; i++) rows.Add(new byte[0]);
                    cmds.Add("BLANK " + n);
                    k += 3;
                }
                else if (op == 0x1F && op2 == 0x2E)
                {
                    byte[] row = rows.Count == 0 ? new byte[0] : rows[rows.Count - 1];
                    for (int i = 0; i < n; i++) rows.Add(row);
                    cmds.Add("SAME " + n);
                    k += 3;
                }
                else if (op == 0x1F && op2 == 0x2A)
                {
                    rows.Add(data.GetRange(k + 3, System.Math.Min(n, data.Count - k - 3)).ToArray());
                    cmds.Add("LINE " + n);
                    k += 3 + n;
                }
                else if (op == 0x1F && op2 == 0x2B && k + 3 < data.Count)
                {
                    int len = data[k + 3];
                    List<byte> row = new List<byte>(new byte[n]);
                    row.AddRange(data.GetRange(k + 4, System.Math.Min(len, data.Count - k - 4)));
                    rows.Add(row.ToArray());
                    cmds.Add("LINE " + n + "," + len);
                    k += 4 + len;
                }
                else
                {
                    if (op == 0x0C) cmds.Add("END");
                    k++;
                }
            }
            return RowsToBmp(rows, 0, 0);
        }

        //黑白点阵行(高位在左)转为白底黑点位图
        private static Bitmap RowsToBmp(List<byte[]> rows, int w, int h)
        {
            int maxBytes = 1;
            foreach (byte[] r in rows) maxBytes = System.Math.Max(maxBytes, r.Length);
            Bitmap bmp = new Bitmap(w > 0 ? w : maxBytes * 8, h > 0 ? h : System.Math.Max(1, rows.Count));
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
            for (int y = 0; y < rows.Count && y < bmp.Height; y++)
            {
                for (int x = 0; x < rows[y].Length * 8 && x < bmp.Width; x++)
                {
                    if ((rows[y][x / 8] & (0x80 >> (x % 8))) != 0) bmp.SetPixel(x, y, Color.Black);
                }
            }
            return bmp;
        }
    }
}
