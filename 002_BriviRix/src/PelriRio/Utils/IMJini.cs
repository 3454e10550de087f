/*
 * Keeps program settings in Config.ini beside the executing assembly through the Win32 private
 * profile functions in kernel32. One shared instance comes from GetInstance, and every read or
 * write goes straight to the file named by FileName. Numbers, booleans and colors are all stored
 * as text, and the Put methods return the instance so calls can be chained.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PelriRio.json;

namespace PelriRio.Utils
{
    /// <summary>
    ///     配置文件管理
    /// </summary>
    public class IMJini
    {
        /// <summary>
        /// Created on first use by GetInstance and kept for the life of the process.
        /// </summary>
        private static IMJini m_instance;

        private string m_FileName;

        private IMJini()
        {
            // Uses the directory of the assembly that contains this class, not the current working
            // directory.
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            FileName = exeDir + Path.DirectorySeparatorChar + "\\" + "Config.ini";
        }

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault,
            string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
            StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString,
            string lpFileName);


        public static IMJini GetInstance()
        {
            if (m_instance == null) m_instance = new IMJini();
            return m_instance;
        }

        #region 公共的方法

        /// <summary>
        ///     获取或设置 INI 文件名
        /// </summary>
        public string FileName
        {
            get => m_FileName;
            set => m_FileName = value;
        }

        /// <summary>
        /// Each Put call already writes to the file, so this only returns the instance to end a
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
            // Stored as 'True' or 'False', the text that bool gives when turned into a string.
            WriteString(section, key, val + "");
            return this;
        }

        public Boolean GetBoolean(string section, string key, Boolean defval)
        {
            string def = defval ? "true" : "false";
            // bool.Parse ignores case, so both the stored 'True' and the 'true' default parse; any
            // other stored text makes it throw FormatException.
            return bool.Parse(ReadString(section, key, def));
        }

        public System.Drawing.Color GetColor(string section, String key, uint defval)
        {
            // The stored value is cast to int without a range check, which keeps its 32 bits, so
            // FromArgb gets the same ARGB layout that PutColor wrote.
            return System.Drawing.Color.FromArgb((int) GetLong(section, key, (int) defval));
        }

        public void PutColor(string section, String key, System.Drawing.Color color)
        {
            // Packs alpha, red, green and blue from the high byte to the low byte: A=0xFF, R=0x12,
            // G=0x34, B=0x56 gives 0xFF123456, stored as 4279383126.
            var colorval = (((uint) color.R << 16) | ((uint) color.G << 8) | ((uint) color.B) | ((uint) color.A << 24)) &
                           0xffffffffL;
            PutLong(section, key, colorval);
        }

        public static string UserID = "userid";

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

        #endregion

        #region API类

        /// <summary>
        ///     获取INI文件里指定的值 类型为Int
        /// </summary>
        public int ReadInt(string section, string name, int def)
        {
            // GetPrivateProfileInt returns def when the key is missing.
            return GetPrivateProfileInt(section, name, def, m_FileName);
        }

        /// <summary>
        ///     获取INI文件里指定的值 类型为Long
        /// </summary>
        public long ReadLong(string section, string name, long def)
        {
            // Reads the value as text and parses it, so non-numeric text makes long.Parse throw
            // FormatException; a missing key yields def.
            return long.Parse(ReadString(section, name, def.ToString()));
        }

        /// <summary>
        ///     获取INI文件里指定的值 类型为String
        /// </summary>
        public string ReadString(string section, string name, string def)
        {
            // Values longer than the 2040-character buffer come back truncated.
            var temp = new StringBuilder(255 * 8);
            GetPrivateProfileString(section, name, def, temp, 255 * 8, m_FileName);
            return temp.ToString();
        }

        /// <summary>
        ///     写INI文件 整数型*
        /// </summary>
        public void WriteInt(string section, string name, int Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }
        public void WriteLong(string section, string name, long Ival)
        {
            WritePrivateProfileString(section, name, Ival.ToString(), m_FileName);
        }

        /// <summary>
        ///     写INI文件 字符串型
        /// </summary>
        public void WriteString(string section, string name, string strVal)
        {
            WritePrivateProfileString(section, name, strVal, m_FileName);
        }

        /// <summary>
        ///     删除一个小节
        /// </summary>
        public void DeleteSection(string section)
        {
            // A null key makes WritePrivateProfileString remove the whole section along with all
            // its keys.
            WritePrivateProfileString(section, null, null, m_FileName);
        }

        /// <summary>
        ///     删除所有小节
        /// </summary>
        public void DeleteAllSection()
        {
            // With a null section the read returns the section names; the first one is removed
            // each pass until none are left.
            StringBuilder names = new StringBuilder(2048);
            string last = null;
            while (GetPrivateProfileString(null, null, "", names, 2048, m_FileName) > 0)
            {
                string name = names.ToString();
                if (name == last || WritePrivateProfileString(name, null, null, m_FileName) == 0)
                    break;
                last = name;
            }
            WritePrivateProfileString(null, null, null, m_FileName);
        }

        /// <summary>
        ///     从Ini文件中,将制定的Section名称(field)中的Key名称(key)所对应的值(Value),读出
        /// </summary>
        /// <param name="section" />
        /// <param name="name" />
        /// <returns></returns>
        public string IniReadValue(string section, string name)
        {
            // Unlike ReadString, uses a 256-character buffer and an empty default.
            var temp = new StringBuilder(256);
            GetPrivateProfileString(section, name, "", temp, 256, m_FileName);
            return temp.ToString();
        }

        /// <summary>
        ///     写INI文件
        /// </summary>
        /// <param name="section">配置节名称</param>
        /// <param name="name">键</param>
        /// <param name="value">值</param>
        public void IniWriteValue(string section, string name, string value)
        {
            WritePrivateProfileString(section, name, value, m_FileName);
        }

        #endregion
    }
}
