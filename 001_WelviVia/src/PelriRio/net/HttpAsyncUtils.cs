/*
 * Sends an uncached GET through HttpSyncUtils on the calling thread and hands the result to a
 * callback as a Cjson. A failed request shows its NetEffect message in a message box, and the
 * callback is then never called. A successful body goes through Cjson.ChkNetRespond, and only a
 * non-null result reaches the callback. RequestByPostWithToken fills in sys_version and token and
 * then takes the same path.
 */
using System.Windows.Forms;
using PelriRio.Utils;


namespace PelriRio.net
{
    public class HttpAsyncUtils
    {
        public delegate void OnHighResonse(Cjson json);
        //
        // 摘要:
        //     Get请求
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
        public static void RequestByPost(string url, BRAVATIXHttpArgs pm, OnHighResonse callback)
        {
            string respond = HttpSyncUtils.RequestByGet(url, pm, out var ef);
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


        //
        // 摘要:
        //     带版本号和token发送请求，使用Cjson回调返回
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   args:
        //     请求参数
        //
        //   callback:
        //     Cjson回调监听
        public static void RequestByPostWithToken(string url, BRAVATIXHttpArgs args, OnHighResonse callback)
        {
            if (args == null)
            {
                args = new BRAVATIXHttpArgs();
            }
            // The caller's args object is changed in place; a null args is first replaced with a
            // fresh one.
            args.Put("sys_version", BRAVATIXApplication.GetInstance().GetSysVersion());
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            RequestByPost(url, args, callback);
        }

    }

}
