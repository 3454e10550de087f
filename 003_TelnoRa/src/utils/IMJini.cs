/*
 * Reads and writes typed settings in an INI file through the Win32 private-profile functions,
 * using one shared instance obtained from GetInstance. Each Get and Put turns its value into text
 * or an integer and ends in one of the Read or Write methods. All of those target the same
 * FileName, so changing FileName redirects every later call. Put methods return the instance so
 * writes can be chained, and each write reaches the file at once.
 */
using System;

using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace utils
{
    public class IMJini
    {
        /// <summary>
        /// Created on the first GetInstance call and reused for the rest of the process.
        /// </summary>
        private static IMJini? m_instance;
        public static string UserID = "userid";

        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int nDefault,
            string lpFileName);

        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            int nSize,
            string lpFileName);

        [DllImport("kernel32.dll")]
        static extern int WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        public static IMJini GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new IMJini();
            }
            return m_instance;
        }

        private string? m_FileName;
        public string? FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        /// <summary>
        /// Private, so instances come only from GetInstance. The default file is Config.ini in the
        /// application's base directory.
        /// </summary>
        private IMJini()
        {
            FileName = AppDomain.CurrentDomain.BaseDirectory + "\\Config.ini";
        }

        /// <summary>
        /// Each Put has already written to the file, so this only returns the instance to close a
        /// chain.
        /// </summary>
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
            // bool.ToString writes True or False, which GetBoolean reads back because
            // Boolean.Parse ignores case.
            WriteString(section, key, val.ToString());
            return this;
        }

        public bool GetBoolean(string section, string key, bool defval)
        {
            // The default is turned into text, so a missing key parses back to defval.
            string def = defval ? "true" : "false";
            return Boolean.Parse(ReadString(section, key, def));
        }

        public Color GetColor(string section, string key, UInt32 defval)
        {
            return Color.FromArgb((int)GetLong(section, key, (long)defval));
        }

        public void PutColor(string section, string key, Color color)
        {
            // Packs the channels as 0xAARRGGBB. For example, A=0xFF, R=0x10, G=0x20, B=0x30 gives
            // 0xFF102030, the layout that Color.FromArgb(int) unpacks in GetColor.
            UInt32 colorint = (UInt32)(color.R << 16 | color.G << 8 | color.B | color.A << 24);
            colorint &= 0xFFFFFFFF;
            PutLong(section, key, colorint);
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
            if (!float.TryParse(ReadString(section, sName, defval.ToString()), out float val))
                val = defval;
            return val;
        }

        public IMJini PutFloat(string v1, string v2, float val)
        {
            WriteString(v1, v2, val.ToString());
            return this;
        }

        public int ReadInt(string section, string name, int def)
        {
            return GetPrivateProfileInt(section, name, def, m_FileName);
        }

        public long ReadLong(string section, string name, long def)
        {
            return long.TryParse(ReadString(section, name, def.ToString()), out long val) ? val : def;
        }

        public string ReadString(string section, string name, string def)
        {
            // Values longer than 2047 characters come back cut off, because the 2048 buffer also
            // holds the terminating null.
            StringBuilder lpbuf = new StringBuilder(2048);
            GetPrivateProfileString(section, name, def, lpbuf, 2048, m_FileName);
            return lpbuf.ToString();
        }

        public void WriteInt(string section, string name, int Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }

        public void WriteLong(string section, string name, long Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }

        public void WriteString(string section, string name, string strVal)
        {
            WritePrivateProfileString(section, name, strVal, m_FileName);
        }

        public void DeleteSection(string section)
        {
            // A null key makes WritePrivateProfileString remove the whole section with all its
            // keys.
            WritePrivateProfileString(section, null, null, m_FileName);
        }

        public void DeleteAllSection()
        {
            // With a null section the read returns the section names; the first one is removed
            // each pass until none are left.
            StringBuilder names = new StringBuilder(2048);
            string? last = null;
            while (GetPrivateProfileString(null, null, "", names, 2048, m_FileName) > 0)
            {
                string name = names.ToString();
                if (name == last || WritePrivateProfileString(name, null, null, m_FileName) == 0)
                    break;
                last = name;
            }
            WritePrivateProfileString(null, null, null, m_FileName);
        }

        public string IniReadValue(string section, string name)
        {
            // Unlike ReadString, this returns an empty string for a missing key and keeps at most
            // 255 characters.
            StringBuilder temp = new StringBuilder(256);
            GetPrivateProfileString(section, name, "", temp, 256, m_FileName);
            return temp.ToString();
        }

        public void IniWriteValue(string section, string name, string value)
        {
            WritePrivateProfileString(section, name, value, m_FileName);
        }
    }
}
