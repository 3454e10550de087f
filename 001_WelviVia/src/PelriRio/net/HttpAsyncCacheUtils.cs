/*
 * Runs a cached GET through HttpSyncCacheUtils on the calling thread and passes the checked reply
 * to a callback. A transport or server error is shown in a message box and the callback is
 * skipped. Otherwise Cjson.ChkNetRespond decides whether a Cjson reaches the callback. The token
 * variant adds sys_version and token before delegating.
 */
using System.Windows.Forms;
using PelriRio.Utils;

namespace PelriRio.net
{
    public class HttpAsyncCacheUtils : HttpCache
    {
        public delegate void OnHighResonse(Cjson json);

        //
        // 摘要:
        //     Get请求（带缓存）
        //      使用Cjson处理返回
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   pm:
        //     请求参数表
        //
        //   callback:
        //     Cjson回调监听
        public static void RequestByPostCache(string type, string url, BRAVATIXHttpArgs pm, OnHighResonse callback)
        {
            NetEffect ef;
            // type picks the cache group, and a stored reply for this url and argument set is used
            // without any network call.
            string respond = HttpSyncCacheUtils.RequestByGetCache(type, url, pm, out ef);
            if (ef.Error)
            {
                MessageBox.Show(ef.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                Cjson cjson = Cjson.ChkNetRespond(respond, false);
                if (cjson != null)
                {
                    callback?.Invoke(cjson);
                }
            }
        }

        public static void RequestByPostWithTokenCache(string type, string url, BRAVATIXHttpArgs args, OnHighResonse callback)
        {
            if (args == null)
            {
                args = new BRAVATIXHttpArgs();
            }
            // Put writes into the caller's args object, so these two entries stay in it after the
            // call.
            args.Put("sys_version", BRAVATIXApplication.GetInstance().GetSysVersion());
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            RequestByPostCache(type, url, args, callback);
        }
    }
}
