/*
 * Looks up the current city name over HTTP from a public IP-location service. It returns "unknown"
 * when the network check fails or when anything in the request or parsing throws.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
namespace PelriRio.Utils
{
    public class BRAVATIXLocation
    {
        public static string GetPosition()
        {
            string error;
            if (!PelriRio.net.BRAVATIXNetUtils.IsNetConnected(out error))
            {
                // The request is skipped when the connectivity check fails; its error text is not
                // used.
                return "unknown";
            }
            try
            {
                //获取当前位置信息
                var request = WebRequest.Create("http://pv.sohu.com/cityjson");
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";
                var response = request.GetResponse();

                //将返回的数据解码(JSON格式)
                string ss;
                // 关闭的顺序不要更改,不然会抛异常：读取器先关，响应后关
                using (response)
                using (var s = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    ss = s.ReadToEnd();
                }

                // 截取服务器返回结果有用部分
                int start = ss.IndexOf('{');
                int end = ss.IndexOf('}');
                ss = ss.Substring(start, end - start + 1);
                
                // 解析地址
                string position = JObject.Parse(ss)["cname"].ToString();
                return position;
            }
            catch (Exception)
            {
                return "unknown";
            }
        }
    }
}
