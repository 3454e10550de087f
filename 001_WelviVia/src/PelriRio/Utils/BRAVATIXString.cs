using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace PelriRio.Utils
{
	/// <summary>
	/// 字符串工具
	/// </summary>
	public static class BRAVATIXString
	{
		private static long m_lastDigitID;

		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool TooShort(string s)
		{
			return s == null || s.Trim().Length < 2;
		}

		public static bool isSpace(string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}

		/// <summary>
		/// 超过n个字符时截断并加省略号
		/// </summary>
		public static string GetShortStr(this string s, int n)
		{
			if (s == null) return "";
			return s.Length > n ? s.Substring(0, n) + "..." : s;
		}

		/// <summary>
		/// "System.String" 取最后一段 "String"
		/// </summary>
		public static string LastPart(string s)
		{
			if (s == null) return "";
			return s.Substring(s.LastIndexOf('.') + 1);
		}

		public static string GenUID()
		{
			return Guid.NewGuid().ToString("N");
		}

		public static string GenShortUuid()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 16);
		}

		/// <summary>
		/// 前缀加时间数字，同一进程内不重复
		/// </summary>
		public static string GenDigitID(string prefix = "")
		{
			lock (typeof(BRAVATIXString))
			{
				long t = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				if (t <= m_lastDigitID) t = m_lastDigitID + 1;
				m_lastDigitID = t;
				return prefix + t.ToString();
			}
		}

		/// <summary>
		/// 生成 prefix+n 形式、不在names中的名字
		/// </summary>
		public static string MKSingleName(List<string> names, string prefix, int start)
		{
			int n = start;
			while (names != null && names.Contains(prefix + n)) n++;
			return prefix + n;
		}

		public static string FormatID(string format, int idx)
		{
			return BRAVATIXSerial.FormatID(format, idx.ToString());
		}

		public static int Str2Int(string s, int def = 0)
		{
			return int.TryParse(s?.Trim(), out int v) ? v : def;
		}

		public static float Str2Float(string s, float def = 0)
		{
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out float v)) return v;
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
			return def;
		}

		public static int ParseStringToInt(string s)
		{
			return Str2Int(s, 0);
		}

		public static long ParseStringToLong(this string s)
		{
			return long.TryParse(s?.Trim(), out long v) ? v : 0;
		}

		public static double ParseStringToFloat(string s)
		{
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double v)) return v;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
			return 0;
		}

		/// <summary>
		/// 取字符串里的第一段数字，如 "100个" 得 100
		/// </summary>
		public static int GetIntFromString(string s)
		{
			Match m = Regex.Match(s ?? "", @"\d+");
			return m.Success ? Str2Int(m.Value) : 0;
		}

		/// <summary>
		/// 按 "|"(sep为null时) 分隔成列表
		/// </summary>
		public static List<string> StrToListStr(string s, string sep = null)
		{
			if (string.IsNullOrEmpty(s)) return new List<string>();
			return s.Split(new[] { sep ?? "|" }, StringSplitOptions.None).ToList();
		}

		public static List<int> StrToListInt(string s)
		{
			return StrToListStr(s).Where(x => x.Trim() != "").Select(x => Str2Int(x)).ToList();
		}

		public static List<float> StrToListFloat(string s)
		{
			return StrToListStr(s).Where(x => x.Trim() != "").Select(x => Str2Float(x)).ToList();
		}

		public static string ListStrToStr(this List<string> list, string sep)
		{
			return list == null ? "" : string.Join(sep, list);
		}

		public static string ListIntToStr(List<int> list)
		{
			return list == null ? "" : string.Join("|", list);
		}

		public static string ListFloatToStr(List<float> list)
		{
			return list == null ? "" : string.Join("|", list);
		}

		/// <summary>
		/// 每页结果用逗号隔开
		/// </summary>
		public static string ListBoolToStr(List<bool> list)
		{
			return list == null ? "" : string.Join(",", list.Select(b => b.ToString().ToLower()));
		}

		/// <summary>
		/// 按逗号分隔，单引号内的逗号不分，去掉两边空白和引号
		/// </summary>
		public static string[] SplitStrWithQuotaion(string s)
		{
			List<string> ret = new List<string>();
			if (s == null) return ret.ToArray();
			StringBuilder cur = new StringBuilder();
			bool inQuote = false;
			foreach (char c in s)
			{
				if (c == '\'') inQuote = !inQuote;
				if (c == ',' && !inQuote)
				{
					ret.Add(cur.ToString());
					cur.Clear();
				}
				else cur.Append(c);
			}
			ret.Add(cur.ToString());
			return ret.Select(x => x.Trim().Trim('\'')).ToArray();
		}

		/// <summary>
		/// 把文本切成排版用的词。textMode: 0=单行, 1=按字换行, 2=按词换行(字母数字连成一个词，竖排时不连)；
		/// maxChars>0 时最多取这么多个字符；trim 时去掉末尾的空格和换行
		/// </summary>
		public static List<WordInfo> SplitStrToWord(string s, int textMode, bool vertical, int maxChars, bool trim)
		{
			List<WordInfo> ret = new List<WordInfo>();
			if (s == null) return ret;
			if (maxChars > 0 && s.Length > maxChars) s = s.Substring(0, maxChars);
			s = s.Replace("\r\n", "\n").Replace('\r', '\n');
			foreach (char c in s)
			{
				WordType type;
				if (c == '\n') type = WordType.NEWLINE;
				else if (c == ' ' || c == '\t') type = WordType.SPACE;
				else if (c >= 0x2E80) type = WordType.HZ;
				else if (char.IsLetterOrDigit(c)) type = WordType.ALPDIG;
				else type = WordType.SYMBOL;

				WordInfo last = ret.Count > 0 ? ret[ret.Count - 1] : null;
				if (type == WordType.ALPDIG && textMode != 1 && !vertical && last != null && last.type == WordType.ALPDIG)
				{
					last.wstr += c;
				}
				else
				{
					ret.Add(new WordInfo { wstr = c.ToString(), type = type });
				}
			}
			while (trim && ret.Count > 0 && (ret[ret.Count - 1].type == WordType.SPACE || ret[ret.Count - 1].type == WordType.NEWLINE))
			{
				ret.RemoveAt(ret.Count - 1);
			}
			return ret;
		}

		/// <summary>
		/// XML 写成一行(文本中的换行写成字符引用 &amp;#xA;)
		/// </summary>
		public static string Xmldoc2Str(this XmlDocument doc)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
			using (XmlWriter w = XmlWriter.Create(sb, settings))
			{
				doc.Save(w);
			}
			return sb.ToString().Replace("\n", "&#xA;");
		}

		public static string ToBase64(string s)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
		}

		public static string FromBase64(string s)
		{
			return new Base64().Base64StringToString(s);
		}

		/// <summary>
		/// UTF8String 字段按原文保存；换行等字符由 XML 写出时转义
		/// </summary>
		public static string EncodeUTF8(string s)
		{
			return s;
		}

		public static string DecodeUTF8(string s)
		{
			return s;
		}

		public static string UrlEncode(string s, Encoding encoding)
		{
			return HttpUtility.UrlEncode(s, encoding);
		}

		/// <summary>
		/// SQL 文本中的单引号加倍
		/// </summary>
		public static string SqliteEscape(string s)
		{
			return s?.Replace("'", "''");
		}

		public static string GetMD5(string s)
		{
			using (MD5 md5 = MD5.Create())
			{
				return ByteToHexStr(md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? ""))).Replace(" ", "");
			}
		}

		/// <summary>
		/// 字节转为以空格分隔的小写十六进制，如 "aa 01"
		/// </summary>
		public static string ByteToHexStr(byte[] bytes, int offset, int len)
		{
			if (bytes == null) return "";
			len = Math.Min(len, bytes.Length - offset);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < len; i++)
			{
				if (i > 0) sb.Append(' ');
				sb.Append(bytes[offset + i].ToString("x2"));
			}
			return sb.ToString();
		}

		public static string ByteToHexStr(byte[] bytes, int len)
		{
			return ByteToHexStr(bytes, 0, len);
		}

		public static string ByteToHexStr(byte[] bytes)
		{
			return ByteToHexStr(bytes, 0, bytes == null ? 0 : bytes.Length);
		}

		/// <summary>
		/// 十六进制串(可含空白)转字节，格式不对时返回 null
		/// </summary>
		public static byte[] HexStringToBytes(string s)
		{
			string hex = Regex.Replace(s ?? "", @"\s", "");
			if (hex.Length % 2 != 0 || !Regex.IsMatch(hex, "^[0-9a-fA-F]*$")) return null;
			byte[] ret = new byte[hex.Length / 2];
			for (int i = 0; i < ret.Length; i++)
			{
				ret[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return ret;
		}

		public static bool IsValidChineseMobileNumber(string s)
		{
			return Regex.IsMatch(s ?? "", @"^1[3-9]\d{9}$");
		}

		/// <summary>
		/// 账号以字母开始，6个字符以上的字母数字串
		/// </summary>
		public static bool CheckValidAccount(string s)
		{
			return Regex.IsMatch(s ?? "", "^[A-Za-z][A-Za-z0-9]{5,}$");
		}

		/// <summary>
		/// 密码至少6位，含字母和数字
		/// </summary>
		public static bool CheckValidPassword(string s)
		{
			return s != null && s.Length >= 6 && s.Any(char.IsLetter) && s.Any(char.IsDigit);
		}
	}
}
