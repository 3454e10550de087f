/*
 * Routes cache reads, writes and clears to delegates that the host program assigns; the class
 * itself stores nothing. SaveCache and GetCache both key entries by BRAVATIXString.GetMD5 of the
 * url. A save and a later query for the same url and type therefore meet on the same key.
 */
using InTheHand.Net;
using System.Windows;
using PelriRio.Utils;

namespace PelriRio.net
{
    /// <summary>
    /// 网络缓存接口
    /// </summary>
    public class HttpCache
    {
        /// <summary>
        /// Handlers receive the already hashed key and, for saves, the Base64 body. type lets a
        /// handler keep separate groups that ClearCache can drop as a whole.
        /// </summary>
        public delegate void OnSaveUrlCache(string type, string url, string respond);
        public delegate string OnQueryUrlCache(string type, string url);
        public delegate void OnClearUrlCache(string type);
        /// <summary>
        /// These static hooks are shared by every subclass. While one is null, its save or clear
        /// does nothing and a query falls back to an empty string.
        /// </summary>
        public static OnSaveUrlCache g_Save;
        public static OnQueryUrlCache g_Query;
        public static OnClearUrlCache g_Clear;

        //
        // 摘要:
        //     缓存指定（指哪些功能的ipc有效）的url的结果
        //
        // 参数:
        //   type:
        //     缓存的类型。例如印信底纹，
        //
        //   url:
        //     请求的url
        //
        //   respond:
        //     请求url的返回结果
        public static void SaveCache(string type, string url, string respond)
        {
            string md5 = BRAVATIXString.GetMD5(url);
            // The body goes through ToBase64 before the hook sees it, while GetCache returns the
            // hook's answer unchanged, so any decoding back is up to the registered handlers.
            string body = BRAVATIXString.ToBase64(respond);
            g_Save?.Invoke(type, md5, body);
        }

        //
        // 摘要:
        //     获取缓存的结果
        //
        // 参数:
        //   type:
        //     请求类型 例如印信底纹，具体需与调用者规定好
        //
        //   url:
        //     请求的url
        //
        // 返回结果:
        //     Url的请求结果
        public static string GetCache(string type, string url)
        {
            string text = BRAVATIXString.GetMD5(url);
            if (g_Query != null)
            {
                return g_Query(type, text);
            }
            // With no query hook this returns an empty string, not null.
            return "";
        }

        //
        // 摘要:
        //     清除某个请求类型的所有缓存
        //
        // 参数:
        //   type:
        //     请求类型
        public static void ClearCache(string type)
        {
            g_Clear?.Invoke(type);
        }
    }
}
