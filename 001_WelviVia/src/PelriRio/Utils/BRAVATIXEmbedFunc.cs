using System.Text;

namespace PelriRio.Utils
{
	/// <summary>
	/// 内置公式 "fn:名字": hidename 隐去姓名首字以外的字, hidephone 隐去手机号中间四位; 各值处理后连接
	/// </summary>
	public class BRAVATIXEmbedFunc
	{
		public static string embed(string fn, string[] vals)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string v in vals ?? new string[0])
			{
				sb.Append(Apply(fn, v ?? ""));
			}
			return sb.ToString();
		}

		private static string Apply(string fn, string v)
		{
			switch (fn)
			{
				case "hidename":
					return v.Length <= 1 ? v : v.Substring(0, 1) + new string('*', v.Length - 1);
				case "hidephone":
					return v.Length < 11 ? v : v.Substring(0, v.Length - 8) + "****" + v.Substring(v.Length - 4);
				default:
					return v;
			}
		}
	}
}
