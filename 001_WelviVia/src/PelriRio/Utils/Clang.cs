/*
 * Get routes text through the optional g_GetStrByLang callback and returns it unchanged when none
 * is set; Trans always returns its input.
 */
namespace PelriRio.Utils
{
	/// <summary>
	/// 按当前语言获取文本
	/// </summary>
	public class Clang
	{
		public delegate string OnLangGet(string name);
		public static OnLangGet g_GetStrByLang;

		public static string Get(string v)
		{
			if (g_GetStrByLang == null)
				return v;
			else
				return g_GetStrByLang(v);

		}

		public static string Trans(string v)
		{
			return v;
		}
	}

}
