using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace PelriRio.Bean
{
    /// <summary>
    /// 一页打印数据：页面位图，以及CPCL/RFID指令（每条一行编码后的字节）
    /// </summary>
    public class BeanPage
    {
        public const string TEXT = "TEXT";
        public const string TEXT90 = "TEXT90";
        public const string TEXT180 = "TEXT180";
        public const string TEXT270 = "TEXT270";
        public const string BARCODE = "BARCODE";
        public const string code128 = "128";

        public Bitmap m_bmp;
        public List<byte[]> m_cmds = new List<byte[]>();
        public bool useCPCL;
        public int pageNo;      //页号,从1开始
        public int RecordIdx;   //该页对应的数据记录号

        private void AddCmd(string line)
        {
            m_cmds.Add(Encoding.Default.GetBytes(line + "\r\n"));
        }

        // ! offset 200 200 height qty
        public void PrintAreaSize(string offset, string hRes, string vRes, string height, string qty)
        {
            AddCmd("! " + offset + " " + hRes + " " + vRes + " " + height + " " + qty);
        }

        public void Form()
        {
            AddCmd("FORM");
        }

        public void Print(int n)
        {
            AddCmd("PRINT");
        }

        public void Text(string cmd, string font, string size, string x, string y, string data)
        {
            AddCmd(cmd + " " + font + " " + size + " " + x + " " + y + " " + data);
        }

        public void SetMag(string w, string h)
        {
            AddCmd("SETMAG " + w + " " + h);
        }

        public void Barcode(string cmd, string type, string width, string ratio, string height, string x, string y, bool underText, string font, string size, string offset, string data)
        {
            if (underText)
            {
                AddCmd("BARCODE-TEXT " + font + " " + size + " " + offset);
            }
            AddCmd(cmd + " " + type + " " + width + " " + ratio + " " + height + " " + x + " " + y + " " + data);
            if (underText)
            {
                AddCmd("BARCODE-TEXT OFF");
            }
        }

        public void PrintQR(string cmd, string x, string y, string m, string u, string data)
        {
            AddCmd(cmd + " QR " + x + " " + y + " M " + m + " U " + u);
            AddCmd("MA," + data);
            AddCmd("ENDQR");
        }
    }
}
