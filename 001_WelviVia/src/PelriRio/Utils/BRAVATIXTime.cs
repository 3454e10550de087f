using System;
using System.Diagnostics;
using System.Globalization;

namespace PelriRio.Utils
{
	/// <summary>
	/// 时间字符串("yyyy-MM-dd HH:mm:ss"，本地时间)与 Unix 时间戳的转换
	/// </summary>
	public static class BRAVATIXTime
	{
		private const string LONGFMT = "yyyy-MM-dd HH:mm:ss";

		public static string GetLongTimeStr()
		{
			return DateTime.Now.ToString(LONGFMT);
		}

		public static string GetShortDateStr()
		{
			return DateTime.Now.ToString("yyyy-MM-dd");
		}

		public static long ToUnixTimeMilliseconds(DateTime time)
		{
			return new DateTimeOffset(time).ToUnixTimeMilliseconds();
		}

		public static long GetCurrentUnixTimeMilliseconds()
		{
			return ToUnixTimeMilliseconds(DateTime.Now);
		}

		/// <summary>
		/// 毫秒计数，用来算时间间隔
		/// </summary>
		public static long SysGetTickCount()
		{
			return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
		}

		/// <summary>
		/// 时间字符串转为秒级时间戳，无法解析时为 "0"
		/// </summary>
		public static string Timestr2Timestamp(this string timestr)
		{
			return (Timestr2Ms(timestr) / 1000).ToString();
		}

		public static string Timestr2TimestampMillion(string timestr)
		{
			return Timestr2Ms(timestr).ToString();
		}

		private static long Timestr2Ms(string timestr)
		{
			if (!DateTime.TryParse(timestr, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime t))
			{
				return 0;
			}
			return ToUnixTimeMilliseconds(t);
		}

		/// <summary>
		/// 毫秒时间戳转为时间字符串
		/// </summary>
		public static string Timestamp2timestr(long ms)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString(LONGFMT);
		}

		public static string Timestamp2timestr(string ms)
		{
			return Timestamp2timestr(BRAVATIXString.ParseStringToLong(ms));
		}

		public static string TimestampSecond2timestr(long sec)
		{
			return Timestamp2timestr(sec * 1000);
		}
	}
}
