/*
 * Reads and writes Config.ini in the application home through the Win32 private-profile functions,
 * as one shared instance from GetInstance. Typed getters and setters sit on ReadString and
 * WriteString and their int and long counterparts. Setters return the instance so calls can chain,
 * and Commit only returns it, since each write goes straight to the file. Values are stored as
 * text, so booleans, floats, longs and colors round-trip through their string forms.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PelriRio.Utils
{
    public class IMJini : Object
    {
        private static IMJini m_instance;

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern int GetPrivateProfileInt(
                string lpAppName, // points to section name
                string lpKeyName, // points to key name
                int nDefault, // return value if key name is not found
                string lpFileName // initialization file name
                );

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
               string lpAppName, // points to section name
               string lpKeyName, // points to key name
               string lpDefault, // points to default string
               StringBuilder lpReturnedString, // points to destination buffer
               int nSize, // size of destination buffer
               string lpFileName // points to initialization file name
               );

        /// <summary>
        /// SetLastError = true is what makes Marshal.GetLastWin32Error in WriteString report this
        /// call's error code.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", SetLastError = true)]
        private static extern int WritePrivateProfileString(
                  string lpAppName, // pointer to section name
                  string lpKeyName, // pointer to key name
                  string lpString, // pointer to string to add
                  string lpFileName // pointer to initialization filename
                  );

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        public static IMJini GetInstance()
        {
            // The first call builds the instance, which reads the home folder from
            // BRAVATIXApplication at that moment; a later home change is not picked up unless
            // FileName is set.
            if (m_instance == null)
            {
                m_instance = new IMJini();
            }
            return m_instance;
        }

        private string m_FileName;

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public static string UserID = "userid";

        private IMJini()
        {
            // The file path is fixed here as home + "\Config.ini".
            FileName = BRAVATIXApplication.GetInstance().GetHome() + "\\Config.ini";
        }

        public IMJini Commit()
        {
            return this;
        }

        public IMJini PutString(string section, string key, string val)
        {
            WriteString(section, key, val);
            return this;
        }

        public string GetString(string section, string key, string defval)
        {
            return ReadString(section, key, defval);
        }

        public IMJini PutBoolean(string section, string key, bool val)
        {
            WriteString(section, key, val.ToString());
            return this;
        }

        public bool GetBoolean(string section, string key, bool defval)
        {
            // The default becomes "true" or "false" and is passed as the INI default, so a missing
            // key parses back to defval. TryParse ignores case, so "True" from PutBoolean reads as
            // true, and any other text falls back to defval.
            string v = "false";
            if (defval)
            {
                v = "true";
            }
            bool ret;
            if (!System.Boolean.TryParse(ReadString(section, key, v), out ret))
            {
                ret = defval;
            }
            return ret;
        }

        public System.Drawing.Color GetColor(string section, string key, uint defval)
        {
            // E.g. opaque red is stored by PutColor as 4294901760; casting that long to int gives
            // -65536, whose bits 0xFFFF0000 are the same ARGB value, so the color round-trips.
            return Color.FromArgb((int)GetLong(section, key, (int)defval));
        }

        public void PutColor(string section, string key, System.Drawing.Color color)
        {
            // Packs alpha into bits 24–31, red 16–23, green 8–15 and blue 0–7, e.g. A=255, R=255
            // gives 0xFFFF0000.
            uint ucolor = (uint)color.R << 16 | (uint)color.G << 8 | (uint)color.B | (uint)color.A << 24;
            ucolor = (ucolor & 0xffffffff);
            PutLong(section, key, ucolor);
        }

        public int GetInt(string section, string sName, int defval)
        {
            return ReadInt(section, sName, defval);
        }

        public IMJini PutInt(string v1, string v2, int val)
        {
            WriteInt(v1, v2, val);
            return this;
        }

        public long GetLong(string section, string sName, long defval = 0)
        {
            return ReadLong(section, sName, defval);
        }

        public IMJini PutLong(string v1, string v2, long val)
        {
            WriteLong(v1, v2, val);
            return this;
        }


        public float GetFloat(string section, string sName, float defval)
        {
            // The default is formatted with the current culture and parsed by
            // BRAVATIXString.Str2Float, with defval as its fallback; PutFloat also writes with the
            // current culture.
            string tmp = ReadString(section, sName, defval.ToString());
            float ret = BRAVATIXString.Str2Float(tmp, defval);
            return ret;
        }

        public IMJini PutFloat(string v1, string v2, float val)
        {
            WriteString(v1, v2, val.ToString());
            return this;
        }

        /**
       * 读整型数据
       * 
       * @param section
       *            键
       * @param name
       *            名字
       * @param def
       *            默认值
       * @return 整型值
       */
        public int ReadInt(string section, string name, int def)
        {
            // Returns def when the key or file is missing.
            int v = GetPrivateProfileInt(section, name, def, m_FileName);
            return v;
        }

        /**
        * 读长整型数据
        * 
        * @param section
        *            键
        * @param name
        *            名字
        * @param def
        *            默认值
        * @return 长整型值
        */
        public long ReadLong(string section, string name, long def)
        {
            string val = ReadString(section, name, def.ToString());
            // Parse throws FormatException when the stored text is not a whole number, e.g.
            // "12.5"; def is not used as a fallback then.
            return System.Int64.Parse(val);
        }

        /**
         * 读字符串数据
         * 
         * @param section
         *            键
         * @param name
         *            名字
         * @param def
         *            默认值
         * @return 字符串值
         */
        public string ReadString(string section, string name, string def)
        {
            // Values longer than the 2048-character buffer are truncated to fit.
            StringBuilder itemValue = new StringBuilder(2048);
            GetPrivateProfileString(section, name, def, itemValue, 2048, m_FileName);
            return itemValue.ToString();
        }


        /**
         * 写整型
         * 
         * @param section
         *            键
         * @param name
         *            名字
         * @param Ival
         *            数值
         */
        public void WriteInt(string section, string name, int Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }
        /**
         * 写长整型
         * 
         * @param section
         *            键
         * @param name
         *            名字
         * @param Ival
         *            数值
         */
        public void WriteLong(string section, string name, long Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }

        /**
         * 写字符串
         * 
         * @param section
         *            键
         * @param name
         *            名字
         * @param strVal
         *            数值
         */
        public void WriteString(string section, string name, string strVal)
        {
            // Only this writer checks the result: a zero return is logged with the Win32 error
            // code, and nothing is thrown.
            if (WritePrivateProfileString(section, name, strVal, m_FileName) == 0)
            {
                Clog.V("写INI失败:" + m_FileName + "," + section + "," + name + "," + strVal + ":" + Marshal.GetLastWin32Error());
            }
        }

        /**
        * 删除一个数据段
        * 
        * @param section
        *            数据段
        */
        public void DeleteSection(string section)
        {
            // A null key removes the whole section along with all its keys.
            WritePrivateProfileString(section, null, null, m_FileName);
        }

        /**
        * 清除当前文件里的所有key和value
        */
        public void DeleteAllSection()
        {
            WritePrivateProfileString(null, null, null, m_FileName);
            // The file's contents are then replaced with empty text, so every section is gone.
            if (File.Exists(m_FileName))
            {
                File.WriteAllText(m_FileName, string.Empty);
            }
        }
        public string IniReadValue(string section, string name)
        {
            // The buffer is 256 characters and the default is "", so a missing key and an empty
            // value both read as "".
            StringBuilder itemValue = new StringBuilder(256);
            GetPrivateProfileString(section, name, "", itemValue, 256, m_FileName);
            return itemValue.ToString();
        }


        public void IniWriteValue(string section, string name, string value)
        {
            // Unlike WriteString, a failed write here is not checked or logged.
            WritePrivateProfileString(section, name, value, m_FileName);
        }


    }
}
