/*
 * Generates and formats serial-number strings for barcodes. The *Inc methods step a digit string
 * up or down one unit at a time. Each unit is a ripple carry over the reversed characters, bounded
 * to the lowest vlen positions. SerialInc chooses the method by SerialType and routes Roman and
 * Chinese values through decimal with TransType. NextID supplies defaults and calls SerialInc.
 * CodeLen, CodeC and FormatID pour a value into the placeholder characters of a format mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelriRio.Utils
{
	//条码流水号的增量
	class BRAVATIXSerial
	{
		/// <summary>
		///  自增一个整数串-  10进制
		/// </summary>
		public static string DecimaDigitInc(string value, int vlen, int step)
		{
			// Empty input counts as "0", a step of 0 returns the value unchanged, and a vlen of 0
			// lets carries cross 10 positions.
			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "0";
			if (step == 0)
				return value;

			if (vlen == 0)
				vlen = 10;
			// The string is reversed so index 0 is the least significant digit and the number can
			// grow by appending to the end of the array.
			char[] cx = value.Reverse().ToArray();
			if (step > 0)
			{
				// Each pass adds one unit, so the work grows with step. For example, "0999" with
				// vlen 4 and step 1 turns the three 9s into 0s and the 0 into 1, giving "1000".
				while (step-- > 0)
				{
					int n = 0;
					bool breakx = true;
					// The carry stops at the first digit that does not overflow, or after vlen
					// positions. If all vlen positions overflow the value wraps, so "999" with
					// vlen 3 gives "000".
					for (int i = 0; i < vlen && breakx; i++, n++)
					{
						// When the carry runs past the highest digit, the array is extended with a
						// '0', so "99" with vlen 10 becomes "100".
						if (n >= cx.Length)
						{
							char[] cxx = new char[n + 1];
							for (int c = 0; c < cx.Length; c++)
							{
								cxx[c] = cx[c];
							}
							for (int c = cx.Length; c < n + 1; c++)
							{
								cxx[c] = '0';
							}
							cx = cxx;
						}

						int vc = ((int)cx[n] + 1);
						if (vc > '9')
						{
							cx[n] = '0';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			else
			{
				// Decrement mirrors increment: a digit below '0' becomes '9' and the borrow moves
				// left, extending with '0' as needed. So "0" with vlen 10 and step -1 becomes ten
				// 9s.
				while (step++ < 0)
				{
					bool breakx = true;
					for (int i = 0, n = 0; i < vlen && breakx; n++, i++)
					{
						if (n >= cx.Length)
						{
							cx = (new string(cx) + "0").ToArray();
						}
						int vc = ((int)cx[n] - 1);
						if (vc < '0')
						{
							cx[n] = '9';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			// Reversed back to most-significant-first order.
			return new string(new string(cx).Reverse().ToArray());
		}

		/// <summary>
		/// 二进制整数串
		/// </summary>
		public static string BinaryDigitInc(string value, int vlen, int step)
		{
			// Same ripple-carry scheme as DecimaDigitInc but with the digits '0' and '1', so "011"
			// plus 1 gives "100".
			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "0";
			if (step == 0)
				return value;

			if (vlen == 0)
				vlen = 10;
			char[] cx = value.Reverse().ToArray();
			if (step > 0)
			{
				while (step-- > 0)
				{
					int n = 0;
					bool breakx = true;
					for (int i = 0; i < vlen && breakx; i++, n++)
					{
						if (n >= cx.Length)
						{
							char[] cxx = new char[n + 1];
							for (int c = 0; c < cx.Length; c++)
							{
								cxx[c] = cx[c];
							}
							for (int c = cx.Length; c < n + 1; c++)
							{
								cxx[c] = '0';
							}
							cx = cxx;
						}

						int vc = ((int)cx[n] + 1);
						if (vc > '1')
						{
							cx[n] = '0';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			else
			{
				while (step++ < 0)
				{
					bool breakx = true;
					for (int i = 0, n = 0; i < vlen && breakx; n++, i++)
					{
						if (n >= cx.Length)
						{
							cx = (new string(cx) + "0").ToArray();
						}
						int vc = ((int)cx[n] - 1);
						if (vc < '0')
						{
							cx[n] = '1';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			return new string(new string(cx).Reverse().ToArray());
		}

		/// <summary>
		/// 八进制整数串
		/// </summary>
		public static string OctalInc(string value, int vlen, int step)
		{
			// Same scheme with the digits '0' to '7', so "17" plus 1 gives "20".
			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "0";
			if (step == 0)
				return value;

			if (vlen == 0)
				vlen = 10;
			char[] cx = value.Reverse().ToArray();
			if (step > 0)
			{
				while (step-- > 0)
				{
					int n = 0;
					bool breakx = true;
					for (int i = 0; i < vlen && breakx; i++, n++)
					{
						if (n >= cx.Length)
						{
							char[] cxx = new char[n + 1];
							for (int c = 0; c < cx.Length; c++)
							{
								cxx[c] = cx[c];
							}
							for (int c = cx.Length; c < n + 1; c++)
							{
								cxx[c] = '0';
							}
							cx = cxx;
						}

						int vc = ((int)cx[n] + 1);
						if (vc > '7')
						{
							cx[n] = '0';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			else
			{
				while (step++ < 0)
				{
					bool breakx = true;
					for (int i = 0, n = 0; i < vlen && breakx; n++, i++)
					{
						if (n >= cx.Length)
						{
							cx = (new string(cx) + "0").ToArray();
						}
						int vc = ((int)cx[n] - 1);
						if (vc < '0')
						{
							cx[n] = '7';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			return new string(new string(cx).Reverse().ToArray());
		}

		/// <summary>
		/// x进制整数串
		/// </summary>
		public static string HexadecimalInc(string value, int vlen, int step)
		{
			// Same scheme with the digits 0-9 and upper-case A-F.
			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "0";
			if (step == 0)
				return value;

			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "0";
			if (step == 0)
				return value;

			if (vlen == 0)
				vlen = 10;
			char[] cx = value.Reverse().ToArray();
			if (step > 0)
			{
				while (step-- > 0)
				{
					int n = 0;
					bool breakx = true;
					for (int i = 0; i < vlen && breakx; i++, n++)
					{
						if (n >= cx.Length)
						{
							char[] cxx = new char[n + 1];
							for (int c = 0; c < cx.Length; c++)
							{
								cxx[c] = cx[c];
							}
							for (int c = cx.Length; c < n + 1; c++)
							{
								cxx[c] = '0';
							}
							cx = cxx;
						}

						// The code after '9' is ':', which lies between '9' and 'A', so it is
						// replaced by 'A'. Past 'F' the digit wraps to '0' and carries, so "1F"
						// plus 1 gives "20".
						int vc = ((int)cx[n] + 1);
						if (vc > 'F')
						{
							cx[n] = '0';
						}
						else if (vc > '9' && vc < 'A')
						{
							cx[n] = (char)('A');
							breakx = false;
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			else
			{
				while (step++ < 0)
				{
					bool breakx = true;
					for (int i = 0, n = 0; i < vlen && breakx; n++, i++)
					{
						if (n >= cx.Length)
						{
							cx = (new string(cx) + "0").ToArray();
						}
						// Going down, 'A' minus one gives '@', which is mapped back to '9'. Below
						// '0' the digit wraps to 'F' and borrows.
						int vc = ((int)cx[n] - 1);
						if (vc < '0')
						{
							cx[n] = 'F';
						}
						else if (vc < 'A' && vc > '9')
						{
							cx[n] = (char)('9');
							breakx = false;
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			return new string(new string(cx).Reverse().ToArray());
		}

		/// <summary>
		/// 大写字母序列 A,B,...Z,AA,AB
		/// </summary>
		public static string AlphbetDigitInc(string value, int vlen, int step)
		{
			// The letter sequence starts from "A" instead of "0".
			if (BRAVATIXString.IsNullOrEmpty(value))
				value = "A";
			if (step == 0)
				return value;

			if (vlen == 0)
				vlen = 10;
			char[] cx = value.Reverse().ToArray();
			if (step > 0)
			{
				while (step-- > 0)
				{
					int n = 0;
					bool breakx = true;
					for (int i = 0; i < vlen && breakx; i++, n++)
					{
						if (n >= cx.Length)
						{
							char[] cxx = new char[n + 1];
							for (int c = 0; c < cx.Length; c++)
							{
								cxx[c] = cx[c];
							}
							for (int c = cx.Length; c < n + 1; c++)
							{
								// New positions start one below 'A' so that the carry turns them
								// into 'A'. So "Z" plus 1 gives "AA", and "AZ" plus 1 gives "BA".
								cxx[c] = (char)('A' - 1);
							}
							cx = cxx;
						}

						int
						vc = ((int)cx[n] + 1);
						if (vc > 'Z')
						{
							cx[n] = 'A';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			else
			{
				while (step++ < 0)
				{
					bool breakx = true;
					for (int i = 0, n = 0; i < vlen && breakx; n++, i++)
					{
						if (n >= cx.Length)
						{
							// Going down, a new position is filled with 'Z' and then decremented
							// by the borrow.
							cx = (new string(cx) + "Z").ToArray();
						}
						int vc = ((int)cx[n] - 1);
						if (vc < 'A')
						{
							cx[n] = 'Z';
						}
						else
						{
							cx[n] = (char)vc;
							breakx = false;
						}
					}
				}
			}
			return new string(new string(cx).Reverse().ToArray());
		}

		public static string SerialInc(SerialType type, string value, int vlen, int step)
		{
			// Binary, octal, hexadecimal and letter values are stepped directly; Decimal and any
			// other type fall through to DecimaDigitInc.
			switch (type)
			{
				case SerialType.Binary:
					return BinaryDigitInc(value, vlen, step); // 二进制整数串

				case SerialType.Octal:
					return OctalInc(value, vlen, step);       // 八进制整数串

				case SerialType.Hexadecimal:
					return HexadecimalInc(value, vlen, step); // 十六进制整数串

				case SerialType.Alphabet:
					return AlphbetDigitInc(value, vlen, step); // 大写字母序列 A, B, ..., Z, AA, AB...

				case SerialType.RomanNumerals:
					// Roman values are stepped in decimal: "XIV" becomes "14", then "15", then
					// "XV". Here vlen limits the decimal digits, not the Roman letters.
					return TransType(
						DecimaDigitInc(TransType(value, SerialType.RomanNumerals, SerialType.Decimal), vlen, step),
						SerialType.Decimal, SerialType.RomanNumerals);

				case SerialType.ChineseDigit:
					// Chinese digits are mapped one to one to ASCII digits, stepped, and mapped
					// back, so "一九" plus 1 gives "二〇".
					return TransType(
						DecimaDigitInc(TransType(value, SerialType.ChineseDigit, SerialType.Decimal), vlen, step),
						SerialType.Decimal, SerialType.ChineseDigit);

				default:
					return DecimaDigitInc(value, vlen, step);
			}
		}

	
		/// <summary>
		/// 把字符类型转换为指定的类型
		/// </summary>
		public static string TransType(string code, SerialType ftype, SerialType ttype)
		{
			// Matching types return the input unchanged; for an empty string, every other pair of
			// types returns "".
			if (ftype == ttype)
				return code;

			string ret = "";
			for (int i = 0; i < code.Length; i++)
			{
				int v = 0;
				// For every source type except Roman and Chinese the character code is kept as is.
				// So conversions among Decimal, Binary, Octal, Hexadecimal and Alphabet copy the
				// characters without changing the number base.
				switch (ftype)
				{
					case SerialType.Decimal:
						v = (int)code[i]; break;
					case SerialType.Binary:
						v = (int)code[i]; break;
					case SerialType.Octal:
						v = (int)code[i]; break;
					case SerialType.Hexadecimal:
						v = (int)code[i]; break;
					case SerialType.RomanNumerals:
						// A Roman source is converted as a whole when the first character is
						// reached, and the result is then converted again from Decimal.
						return TransType(Roman2Decimal(code), SerialType.Decimal, ttype);
					case SerialType.Alphabet:
						v = (int)code[i]; break;
					case SerialType.ChineseDigit:
						// ASCII and Chinese digits both map to an ASCII digit through their index
						// modulo 10, so '三' at index 13 gives '3'.
						v = "0123456789〇一二三四五六七八九".IndexOf(code[i]) % 10 + '0'; break;

				}
				switch (ttype)
				{
					case SerialType.Decimal:
						ret += ((char)v).ToString();
						break;
					case SerialType.Binary:
						ret += ((char)v).ToString();
						break;
					case SerialType.Octal:
						ret += ((char)v).ToString();
						break;
					case SerialType.Hexadecimal:
						ret += ((char)v).ToString();
						break;
					case SerialType.RomanNumerals:
						// A Roman target is built from the whole input at once, so code must be a
						// decimal number string that Int32.Parse accepts.
						return new BRAVATIXSerial().Decimal2Roman(code);
					case SerialType.Alphabet:
						ret += ((char)v).ToString();
						break;
					case SerialType.ChineseDigit:
						// Each ASCII digit becomes one Chinese digit through toChinese.
						ret += new BRAVATIXSerial().toChinese(((char)v).ToString());
						break;
				}
			}

			return ret;
		}




		/// <summary>
		/// 自动计算一个数串流水号
		/// </summary>
		public static string NextID(string code, int len = 0, SerialType type = SerialType.Decimal, int step = 1)
		{
			// An empty code starts from ten zeros. A len of 0 keeps carries inside the code's
			// current width, so "9999" plus 1 wraps to "0000".
			if (BRAVATIXString.IsNullOrEmpty(code))//为空时
				code = "0000000000";
			if (len == 0)
				len = code.Length;
			return SerialInc(type, code, len, step); ;
		}

		/// <summary>
		/// 验证格式串
		/// </summary>
		public static int CodeLen(string format)
		{
			// Counts the placeholder characters #, @, $ and ~ anywhere in the format and ignores
			// literal characters. All placeholders must be the same symbol, so "NO-####" gives 4
			// and "#@" gives 0.
			if (BRAVATIXString.IsNullOrEmpty(format))
				return 0;
			char cc = '\0';
			int count = 0;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				switch (c)
				{
					case '#':
					case '@':
					case '$':
					case '~':

						if (cc == '\0')
						{
							cc = c;
							count++;
						}
						else if (c != cc)
						{
							// 不能拥有重复标记的字段

							return 0;
						}
						else
						{
							count++;
						}

						continue;

					default:
						continue;
				}
			}

			return count;
		}

		private static char CodeC(string format)
		{
			// Returns the first placeholder symbol in the format, or a NUL character when there is
			// none.
			if (BRAVATIXString.IsNullOrEmpty(format))
				return '\0';

			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				switch (c)
				{
					case '#':
					case '@':
					case '$':
					case '~':
						return c;

					default:
						continue;
				}
			}

			return '\0';
		}

		public static string FormatID(string format, string val)
		{
			// Places val into the placeholder slots of format. For example, format "NO-###" with
			// val "7" pads the value to "007" and gives "NO-007".
			char c = CodeC(format);
			int codelen = CodeLen(format);
			int flen = format == null ? 0 : format.Length;
			int vlen = val == null ? 0 : val.Length;
			if (flen == 0 && vlen == 0)
			{
				return "";
			}
			// With no format a single ~ is used, so only the last character of val survives: "abc"
			// gives "c". With a format but no value, val becomes "0".
			if (flen == 0)
			{
				if (format == null || format.Length == 0)
				{
					format = "~";
				}
				flen = 1;
				c = CodeC(format);
				codelen = CodeLen(format);
			}
			else if (vlen == 0)
			{
				val = "0";
				vlen = 1;
			}

			if (vlen != codelen)
			{
				// A longer value keeps its rightmost codelen characters, so "12345" in "###" gives
				// "345".
				if (vlen > codelen)
				{
					val = val.Substring(vlen - codelen, codelen);
				}
				else switch (c)
					{
						// '#' pads zeros on the left, '@' pads spaces on the left, and '$' pads
						// spaces on the right.
						case '#':
							while (val.Length < codelen)
							{
								val = "0" + val;
							}
							break;

						case '@':
							while (val.Length < codelen)
							{
								val = " " + val;
							}
							break;

						case '$':
							while (val.Length < codelen)
							{
								val += " ";
							}
							break;

						case '~':
							// With ~ there is no padding: only the first vlen ~ slots are filled
							// and the rest are dropped, so "~~~~" with "ab" gives "ab".
							codelen = vlen;
							break;
					}
			}

			char[] cx = format.ToArray();
			char[] cy = val.ToArray();
			// The result can hold at most 100 characters.
			char[] cr = new char[100];

			int i = 0;
			int n = 0;
			int vi = 0;

			for (i = 0; i < flen; i++)
			{
				char cz = cx[i];
				// Characters other than the placeholder symbol are copied literally; each
				// placeholder takes the next character of val in order.
				if (cz != c)
				{
					cr[n++] = cz;
				}
				else if (cz == '~')
				{
					if (vi < codelen)
						cr[n++] = cy[vi++];
				}
				else
				{
					cr[n++] = cy[vi++];
				}
			}
			return new string(new string(cr, 0, n).ToArray());
		}



		/// <summary>
		///  十进制转罗马数字
		/// </summary>
		public string Decimal2Roman(string val)
		{
			int num = Int32.Parse(val);
			string byWh = ""; // 包含转成的各位罗马数字  

			Dictionary<int, string> DicRomeNumCom = new Dictionary<int, string>()
			{
				{ 1000, "M"  },
				{ 900,  "CM" },
				{ 500,  "D"  },
				{ 400,  "CD" },
				{ 100,  "C"  },
				{ 90,   "XC" },
				{ 50,   "L"  },
				{ 40,   "XL" },
				{ 10,   "X"  },
				{ 9,    "IX" },
				{ 5,    "V"  },
				{ 4,    "IV" },
				{ 1,    "I"  }
			};

			// Takes each value, from 1000 down to 1, as often as it fits, so 1994 gives M, CM, XC,
			// IV, which is "MCMXCIV". Zero or a negative number gives "".
			foreach (var item in DicRomeNumCom)
			{
				while (num >= item.Key)
				{
					byWh += item.Value;
					num -= item.Key;
				}
			}

			return byWh;
		}

		/// <summary>
		///  罗马数字转十进制
		/// </summary>
		private static string Roman2Decimal(string val)
		{
			// 不是罗马数字的字符按 0 计
			string romans = "IVXLCDM";
			int[] values = { 0, 1, 5, 10, 50, 100, 500, 1000 };
			int num = 0;
			// Worked example: "XIV" adds 10, subtracts 1 because V follows, then adds 5, giving
			// "14".
			for (int i = 0; i < val.Length; i++)
			{
				int v = values[romans.IndexOf(val[i]) + 1];
				// 小数在大数左边时减去，如 IV = 5 - 1
				if (i + 1 < val.Length && v < values[romans.IndexOf(val[i + 1]) + 1])
					num -= v;
				else
					num += v;
			}
			return num.ToString();
		}
		/// <summary>
		/// 十转小写中文
		/// </summary>

		public string toChinese(string numval)
		{
			// Each character must be an ASCII digit, used as an offset from '0' into the table, so
			// "205" gives "二〇五".
			var charval = "〇一二三四五六七八九";
			var result = "";
			for (int i = 0; i < numval.Length; i++)
			{
				var v = numval[i];
				result = result + charval[v - '0'];
			}
			return result;
		}

		/// <summary>
		///  十进制数字转大写中文
		/// </summary>
		public string toBigChinese(string numval)
		{
			// Digits map one by one to the first ten characters, with no place units inserted, so
			// "12" gives "壹贰".
			var charval = "零壹贰叁肆伍陆柒捌玖拾佰仟萬亿";
			var result = "";
			for (int i = 0; i < numval.Length; i++)
			{
				var v = numval[i];
				result = result + charval[v - '0'];
			}
			return result;
		}

	}

}
