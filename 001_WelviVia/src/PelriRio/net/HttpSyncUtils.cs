/*
 * Sends plain, uncached HTTP requests and wraps their replies for the rest of the program. GET
 * calls append arguments to the url through BuildUrl and read the body with a two-second timeout.
 * POST calls send the arguments as a form-encoded body. Failures are caught and reported through a
 * NetEffect out parameter, which higher layers turn into a toast, a message box or a null Cjson.
 * The token variants write sys_version and token into the caller's argument object before sending,
 * and download and upload helpers build their requests directly.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using PelriRio.dialog;
using PelriRio.json;
using PelriRio.Utils;


namespace PelriRio.net
{
    /// <summary>
    /// Every member except DoRequest is static, so the class is normally used without an instance.
    /// </summary>
    public class HttpSyncUtils
    {
        /// <summary>
        /// UTF-8, used by overloads that take no encoding argument.
        /// </summary>
        private static readonly Encoding DEFAULTENCODE = Encoding.UTF8;

        /// <summary>
        /// RequestByGetWithToken returns null after a failure and has already shown its toast. That
        /// null is still passed to ChkNetRespond, whose exceptions become a toast and a null
        /// result.
        /// </summary>
        public static Cjson RequestJsonByGetWithToken(string url, BRAVATIXHttpArgs args)
        {
            string respond = RequestByGetWithToken(url, args);

            try
            {
                return Cjson.ChkNetRespond(respond, false);
            }
            catch (Exception ex)
            {
                BRAVATIXToast.Show(ex.Message, 2);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw body, or null when the request failed. Only the localised
        /// T_UNABLETOACCESSCLOUD text is shown, never the NetEffect detail.
        /// </summary>
        public static string RequestByGetWithToken(string url, BRAVATIXHttpArgs args)
        {
            // Writing into args changes the caller's object, so the two added entries remain if it
            // is reused; a null args gets a fresh instance.
            if (args == null)
            {
                args = new BRAVATIXHttpArgs();
            }
            args.Put("sys_version", BRAVATIXApplication.GetInstance().GetSysVersion());
            args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
            string respond = RequestByGet(url, args, out var effect);
            // RequestByGet always creates a NetEffect, so only Error decides this branch. Unlike
            // the cached variant, any reply that arrives is returned, whatever its code field
            // says.
            if (effect != null && effect.Error)
            {
                BRAVATIXToast.Show(Clang.Get("T_UNABLETOACCESSCLOUD"), 2);
                return null;
            }
            return respond;
        }

        //
        // 摘要:
        //     Get请求,默认UTF8编码
        //
        // 参数:
        //   url:
        //     请求连接
        //
        // 返回结果:
        //     返回数据
        public static string RequestByGet(string url, BRAVATIXHttpArgs pm)
        {
            // The NetEffect is dropped here; on failure the caller only sees an empty body.
            url = BuildUrl(url, pm);
            return RequestByGet(url, DEFAULTENCODE, out var ef);
        }

        //
        // 摘要:
        //     Get请求,指定编码，指定返回的错误类
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   pm:
        //     请求参数
        //
        //   nef:
        //     返回的错误类 out nec 方式返回
        //
        // 返回结果:
        //     请求结果
        public static string RequestByGet(string url, BRAVATIXHttpArgs pm, out NetEffect nef)
        {
            // Encoding is fixed to UTF-8, matching DEFAULTENCODE.
            url = BuildUrl(url, pm);
            return RequestByGet(url, Encoding.UTF8, out nef);
        }

        //
        // 摘要:
        //     Get请求,指定编码，指定返回的错误类
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   enCode:
        //     编码
        //
        //   ef:
        //     返回的错误类 out nec 方式返回
        //
        // 返回结果:
        //     请求结果
        public static string RequestByGet(string url, Encoding enCode, out NetEffect ef)
        {
            // body stays empty unless the whole reply was read, so any failure returns an empty
            // string with ef.Error and ef.Message set.
            string body = "";
            ef = new NetEffect();
            try
            {
                WebRequest webRequest = WebRequest.Create(url);
                // Timeout is 2000 milliseconds. A slower server raises a WebException that the
                // catch below records.
                webRequest.Timeout = 2000;
                using (WebResponse response = webRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        body = new StreamReader(stream, enCode).ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                ef.Error = true;
                ef.Message = ex.Message;
            }
            return body;
        }

        

        /// <summary>
        /// Returns the "data" object of a reply whose code passes Cjson.IsOK, and null otherwise. A
        /// network failure always opens a WpfMsgBox with the exception message. A rejected code
        /// opens one with the server's msg only when title is non-empty.
        /// </summary>
        public static Cjson RequestJsonByGet(string title, string url, BRAVATIXHttpArgs args = null)
        {
            // With null args the url is used as given, so a caller may pass a url that already
            // carries its query string.
            if (args != null)
            {
                url = BuildUrl(url, args);
            }
            string respond = RequestByGet(url, Encoding.UTF8, out var ef);
            if (ef.Error)
            {
                WpfMsgBox.Show(ef.Message, title);
                return null;
            }
            // The body is parsed outside any try, so an exception from Cjson here propagates to
            // the caller.
            Cjson cjson = new Cjson(respond);
            string error = cjson.GetStr("code");
            string msg = cjson.GetStr("msg");
            if (!Cjson.IsOK(error))
            {
                if (!BRAVATIXString.IsNullOrEmpty(title))
                {
                    WpfMsgBox.Show(msg, title);
                }
                return null;
            }
            // Only the data member is returned; code and msg are not part of the result.
            return cjson.GetJsonObject("data");
        }

        private static string BuildUrl(string url, BRAVATIXHttpArgs pm)
        {
            if (pm != null)
            {
                if (!url.Contains("?"))
                {
                    url += "?";
                }
                // tag is true only while the url ends in "?"; after the first pair it is false,
                // and every further pair gets "&".
                bool tag = url.EndsWith("?");
                foreach (string name in pm.m_args.Keys)
                {
                    if (!tag)
                    {
                        url += "&";
                    }
                    // Values are escaped with Uri.EscapeDataString, so a space becomes %20 and "&"
                    // becomes %26. Null values are sent as empty, and keys are not escaped.
                    url = url + name + "=" + Uri.EscapeDataString(pm.m_args[name]?.ToString() ?? "");
                    tag = false;
                }
            }
            return url;
        }

        //
        // 摘要:
        //     发送Post请求，使用Cjson返回
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   args:
        //     请求参数
        //
        //   bSilent:
        //     是否静默执行
        //
        // 返回结果:
        //     Cjson
        public static Cjson RequestJsonByPost(string url, BRAVATIXHttpArgs args, bool bSilent = false)
        {
            // On network failure the message is toasted unless bSilent is set, and null is
            // returned without looking at the body.
            string respond = RequestByPost(url, args, DEFAULTENCODE, out var ef);
            if (ef != null && ef.Error)
            {
                if (!bSilent)
                {
                    BRAVATIXToast.Show(ef.Message, 2);
                }
                return null;
            }
            try
            {
                // bSilent also goes to ChkNetRespond. Any exception it throws is toasted when not
                // silent and becomes null.
                return Cjson.ChkNetRespond(respond, bSilent);
            }
            catch (Exception ex2)
            {
                if (!bSilent)
                {
                    BRAVATIXToast.Show(ex2.Message, 2);
                }
                return null;
            }
        }

        //
        // 参数:
        //   paramUrl:
        //     请求连接
        //
        //   parm:
        //     请求参数
        //
        // 返回结果:
        //     请求结果
        public static string RequestByPost(string paramUrl, BRAVATIXHttpArgs parm)
        {
            // Uses UTF-8 and discards the NetEffect, so a failed POST shows up only as an empty
            // string.
            return RequestByPost(paramUrl, parm, DEFAULTENCODE, out var _);
        }

        //
        // 摘要:
        //     Post请求
        //
        // 参数:
        //   url:
        //     请求连接
        //
        //   parm:
        //     请求参数
        //
        //   enCode:
        //     编码
        //
        //   ef:
        //     返回的错误类对象
        //
        // 返回结果:
        //     返回结果
        public static string RequestByPost(string url, BRAVATIXHttpArgs parm, Encoding enCode, out NetEffect ef)
        {
            // Builds the form body with each pair preceded by "&", so a=1 and b=2 give "&a=1&b=2".
            // A null parm sends an empty body, and a null value is sent as an empty string.
            string text = "";
            if (parm != null)
            {
                foreach (string key in parm.m_args.Keys)
                {
                    text = text + "&" + key + "=" + Uri.EscapeDataString(parm.m_args.Get(key)?.ToString() ?? "");
                }
            }
            // enCode turns the text into bytes here and also decodes the reply.
            byte[] bytes = enCode.GetBytes(text);
            return RequestByPost(url, bytes, enCode, out ef);
        }

        //
        // 摘要:
        //     Post请求
        //
        // 参数:
        //   url:
        //     请求链接
        //
        //   postData:
        //     字节数组
        //
        //   enCode:
        //     编码
        //
        //   ef:
        //     返回的错误类对象输出参数
        //
        // 返回结果:
        //     响应结果（失败返回 ""）
        public static string RequestByPost(string url, byte[] postData, Encoding enCode, out NetEffect ef)
        {
            // Returns the decoded reply on HTTP 200 and an empty string on any exception, with ef
            // carrying the message.
            ef = new NetEffect();
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                // ContentLength has to be set before GetRequestStream is called. It is the byte
                // count of postData, not a character count.
                httpWebRequest.ContentLength = postData.Length;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }
                using HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // Error statuses normally make GetResponse throw. Any non-200 status that does not
                // is raised here so it ends in the same catch.
                if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new ApplicationException(string.Format("POST failed. Received HTTP {0}", httpWebResponse.StatusCode));
                }
                using Stream stream2 = httpWebResponse.GetResponseStream();
                // Unlike the cached POST, nothing is stored.
                return new StreamReader(stream2, enCode).ReadToEnd();
            }
            catch (Exception ex)
            {
                ef.Error = true;
                ef.Message = ex.Message;
            }
            return "";
        }

        //
        // 摘要:
        //     zip下载
        //
        // 参数:
        //   FileName:
        //     保存到文件所在的路径
        //
        //   Url:
        //     请求路径
        public static bool DnldFileFromUrl(string FileName, string Url)
        {
            // Returns true only when a reply whose Content-Type does not start with "text/" has
            // been saved. A text reply, a timeout after 10 seconds or any other exception gives
            // false, and exceptions are logged with the url.
            bool result = false;
            try
            {
                WebRequest webRequest = WebRequest.Create(Url);
                webRequest.Timeout = 10000;
                using WebResponse response = webRequest.GetResponse();
                response.GetResponseStream();
                if (!response.ContentType.ToLower().StartsWith("text/"))
                {
                    result = SaveBinaryFile(response, FileName);
                }
                // Abort runs after the body has been copied out.
                webRequest.Abort();
            }
            catch (Exception ex)
            {
                Clog.V("DN" + Url + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Writes the response body to FileName in 1024-byte chunks. On failure the message is
        /// logged and false is returned.
        /// </summary>
        private static bool SaveBinaryFile(WebResponse response, string FileName)
        {
            bool result = true;
            byte[] buffer = new byte[1024];
            try
            {
                // The old file is removed before the new one is created, so after a failed copy
                // the path may hold a partial file or none.
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                using Stream stream = File.Create(FileName);
                using Stream responseStream = response.GetResponseStream();
                int count;
                do
                {
                    // The loop ends when Read returns 0, which signals end of stream; each chunk
                    // is written using its actual count.
                    count = responseStream.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        stream.Write(buffer, 0, count);
                    }
                }
                while (count > 0);
                stream.Close();
                responseStream.Close();
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                result = false;
            }
            return result;
        }

        //
        // 摘要:
        //     文件上传
        //
        // 参数:
        //   url:
        //     url
        //
        //   fname:
        //     上传文件名
        //
        //   data:
        //     请求参数
        public static string HttpUploadFile(string url, string fname, NameValueCollection data)
        {
            return HttpUploadFile(url, fname, data, DEFAULTENCODE);
        }

        //
        // 摘要:
        //     文件上传
        //
        // 参数:
        //   url:
        //     url
        //
        //   fname:
        //     上传文件名
        //
        //   data:
        //     请求参数
        //
        //   encoding:
        //     编码
        public static string HttpUploadFile(string url, string fname, NameValueCollection data, Encoding encoding)
        {
            // A single path is sent as a one-element array, so its field name is "file0".
            return HttpUploadFile(url, new string[1] { fname }, data, encoding);
        }

        //
        // 摘要:
        //     多文件上传
        //
        // 参数:
        //   url:
        //     URL
        //
        //   fname:
        //     上传文件名
        //
        //   data:
        //     请求参数
        public static string HttpUploadFile(string url, string[] fnames, NameValueCollection data)
        {
            return HttpUploadFile(url, fnames, data, DEFAULTENCODE);
        }

        //
        // 摘要:
        //     文件上传
        //
        // 参数:
        //   url:
        //     url
        //
        //   fname:
        //     上传文件名
        //
        //   data:
        //     请求参数
        //
        //   encoding:
        //     编码
        public static string HttpUploadFile(string url, string[] fnames, NameValueCollection data, Encoding encoding)
        {
            // The boundary is dashes followed by the current tick count in hex. bytes opens each
            // part, and bytes2, with its trailing "--", closes the whole body.
            string s = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] bytes = Encoding.ASCII.GetBytes("\r\n--" + s + "\r\n");
            byte[] bytes2 = Encoding.ASCII.GetBytes("\r\n--" + s + "--\r\n");
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + s;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            // DefaultCredentials offers the current Windows user's credentials if the server
            // challenges.
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                string format = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                if (data != null)
                {
                    // Each field becomes a part holding a Content-Disposition header, a blank line
                    // and the value. A key with several values gets them comma-joined by the
                    // NameValueCollection indexer.
                    foreach (string key in data.Keys)
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        string s2 = string.Format(format, key, data[key]);
                        byte[] bytes3 = encoding.GetBytes(s2);
                        stream.Write(bytes3, 0, bytes3.Length);
                    }
                }
                string format2 = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                byte[] array = new byte[4096];
                int count = 0;
                // File parts follow the fields in array order as file0, file1 and so on. Each gets
                // the bare file name from Path.GetFileName and an application/octet-stream type,
                // and contents are copied in 4 KB blocks.
                for (int i = 0; i < fnames.Length; i++)
                {
                    stream.Write(bytes, 0, bytes.Length);
                    string s3 = string.Format(format2, "file" + i.ToString(), Path.GetFileName(fnames[i]));
                    byte[] bytes4 = encoding.GetBytes(s3);
                    stream.Write(bytes4, 0, bytes4.Length);
                    // An unreadable path throws out of the method, since there is no catch around
                    // the copy.
                    using (FileStream fileStream = new FileStream(fnames[i], FileMode.Open, FileAccess.Read))
                    {
                        while ((count = fileStream.Read(array, 0, array.Length)) != 0)
                        {
                            stream.Write(array, 0, count);
                        }
                    }
                }
                // The closing delimiter is written last, just before the request stream is
                // disposed.
                stream.Write(bytes2, 0, bytes2.Length);
            }
            using StreamReader streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream());
            // The reply is read with StreamReader's default UTF-8, not encoding, and errors from
            // GetResponse reach the caller.
            return streamReader.ReadToEnd();
        }

        //
        // 摘要:
        //     单文件上传
        //
        // 参数:
        //   url:
        //     请求url
        //
        //   fname:
        //     路径
        //
        //   savename:
        //     保存文件名称
        //
        //   pm:
        //     请求参数
        public static string HttpUploadOneFile(string url, string fname, string savename, BRAVATIXHttpArgs pm)
        {
            return HttpUploadOneFile(url, fname, savename, pm, Encoding.UTF8);
        }

        //
        // 摘要:
        //     单文件上传
        //
        // 参数:
        //   url:
        //     请求url
        //
        //   fname:
        //     路径
        //
        //   savename:
        //     保存文件名称
        //
        //   encoding:
        //     编码
        public static string HttpUploadOneFile(string url, string fname, string savename, BRAVATIXHttpArgs pm, Encoding encoding)
        {
            // Sends pm as form fields and one file under the field name "file". The server sees
            // savename as the filename, while fname is only the local path read from disk.
            string s = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] bytes = Encoding.ASCII.GetBytes("\r\n--" + s + "\r\n");
            byte[] bytes2 = Encoding.ASCII.GetBytes("\r\n--" + s + "--\r\n");
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + s;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                string format = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                if (pm != null)
                {
                    foreach (string key in pm.m_args.Keys)
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        string s2 = string.Format(format, key, pm.m_args[key]);
                        byte[] bytes3 = encoding.GetBytes(s2);
                        stream.Write(bytes3, 0, bytes3.Length);
                    }
                }
                string format2 = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                byte[] array = new byte[4096];
                                int count = 0;
                stream.Write(bytes, 0, bytes.Length);
                string s3 = string.Format(format2, "file", savename);
                byte[] bytes4 = encoding.GetBytes(s3);
                stream.Write(bytes4, 0, bytes4.Length);
                // If the file cannot be opened or read, the warning is logged and a fixed text is
                // returned at once. In that case the closing delimiter is not written and no
                // response is requested.
                try
                {
                    using (FileStream fileStream = new FileStream(fname, FileMode.Open, FileAccess.Read))
                    {
                        while ((count = fileStream.Read(array, 0, array.Length)) != 0)
                        {
                            stream.Write(array, 0, count);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Clog.W("上传文件2:", ex.Message);
                    return "上传文件找不到";
                }
                stream.Write(bytes2, 0, bytes2.Length);
            }
            // A WebException while getting or reading the reply is logged and yields an empty
            // string; other exceptions propagate.
            try
            {
                using StreamReader streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream());
                return streamReader.ReadToEnd();
            }
            catch (WebException ex2)
            {
                Clog.V("上传文件" + ex2.Message);
                return "";
            }
        }

        /// <summary>
        /// Instance wrapper around the static GET. The result is the body, or an empty string after
        /// a failure, with no error detail.
        /// </summary>
        public string DoRequest(string url, BRAVATIXHttpArgs pm)
        {
            string text = RequestByGet(url, pm);
            return text;
        }

        //
        // 摘要:
        //     从响应结果转换成Json对象，success 才返回，
        //     ef 不为null 且 ef.Error<对象>， || obj.Get("status")!=1
        //     返回 null，否则返回具体的对象
        //
        // 参数:
        //   result:
        //     响应结果
        //
        //   ef:
        //     网络信息类
        //
        // 返回结果:
        //     返回json对象
        public static JSONObject ChkJson(string result, NetEffect ef)
        {
            // Yields the parsed object only when ef has no error and the "status" field equals
            // "1". For example, {"status":"1"} is returned, while {"status":"0"} or a set ef.Error
            // give null.
            if (ef != null && ef.Error)
            {
                return null;
            }
            try
            {
                JSONObject jSONObject = new JSONObject(result);
                // The empty catch swallows any exception from parsing or reading status, so such
                // input also gives null.
                if (jSONObject.GetString("status").Equals("1"))
                {
                    return jSONObject;
                }
            }
            catch
            {

            }
            return null;
        }


    }
}
