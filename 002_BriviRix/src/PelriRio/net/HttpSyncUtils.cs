/*
 * Sends HTTP GET, form POST and multipart upload requests and downloads files, all synchronously
 * through WebRequest. Parameters from BRAVATIXHttpArgs become a query string in BuildUrl or a form
 * body, and the short overloads fill in UTF-8 and drop the error record. The core GET and POST
 * methods never throw: they return an empty string and report failure through a NetEffect. The
 * JSON wrappers then let Cjson accept a reply only when its code is a success value, and give null
 * otherwise. The upload methods, by contrast, let most exceptions reach the caller.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using PelriRio.json;
using PelriRio.Utils;

namespace PelriRio.net
{
    public class HttpSyncUtils
    {
        /// <summary>
        /// Encoding used by every overload that takes none, both for request bodies and for reading
        /// replies.
        /// </summary>
        private static readonly Encoding DEFAULTENCODE = Encoding.UTF8;

        /// <summary>
        /// Returns null on a network failure and also when the reply lacks a success code; a null
        /// reply is parsed by Cjson as an empty object, so it fails the code check too.
        /// </summary>
        public static Cjson RequestJsonByGetWithToken(string url, BRAVATIXHttpArgs args)
        {
            var respond = RequestByGetWithToken(url, args);
            // Any exception raised while checking the reply becomes null, so callers only ever
            // test for null.
            try
            {
                return Cjson.ChkNetRespond(respond, false);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static string RequestByGetWithToken(string url, BRAVATIXHttpArgs args)
        {
            if (args == null)
            {
                args = new BRAVATIXHttpArgs();
            }
            NetEffect nef;
            var result = RequestByGet(url, args, out nef);
            // Unlike the plain GET overloads, a failure gives null rather than an empty string, so
            // callers can tell an empty body from an error.
            if (nef != null && nef.Error)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Discards the error record, so a failed request and an empty body both come back as an
        /// empty string.
        /// </summary>
        public static string RequestByGet(string url, BRAVATIXHttpArgs pm)
        {
            url = BuildUrl(url, pm);
            NetEffect ef;
            var result = RequestByGet(url, DEFAULTENCODE, out ef);
            return result;
        }

        public static string RequestByGet(string url, BRAVATIXHttpArgs pm, out NetEffect nef)
        {
            url = BuildUrl(url, pm);
            var result = RequestByGet(url, Encoding.UTF8, out nef);
            return result;
        }
       
        /// <summary>
        /// Core GET: ef is always a new non-null record, the body is read whole with enCode, and
        /// any failure, including a timeout, sets ef.Error and leaves the result empty.
        /// </summary>
        public static string RequestByGet(string url, Encoding enCode, out NetEffect ef)
        {
            var respond = "";

            ef = new NetEffect();

            try
            {
                var wq = WebRequest.Create(url);
                // Two-second limit, in milliseconds, on waiting for the response; a slower server
                // counts as a failure.
                wq.Timeout = 2000;


                using (var webres = wq.GetResponse())
                {
                    using (var stream = webres.GetResponseStream())
                    {
                        respond = new StreamReader(stream, enCode).ReadToEnd();
                    }
                }
            }
            catch (Exception exc)
            {
                ef.Error = true;
                ef.Message = exc.Message;
            }
          

            return respond;
        }

        /// <summary>
        /// Accepts the reply only when its 'code' passes Cjson.IsOK and then returns just its
        /// 'data' object wrapped in a new Cjson; a network failure or any other code gives null.
        /// </summary>
        public static Cjson RequestJsonByGet(string title, string url, BRAVATIXHttpArgs args = null)
        {
            if (args != null)
            {
                url = BuildUrl(url, args);
            }


            var respond = RequestByGet(url, Encoding.UTF8, out NetEffect nef);
            if (nef.Error)
            {
                return null;
            }

            var jr = new Cjson(respond);
            var code = jr.GetStr("code");
            var msg = jr.GetStr("msg");

            if (!Cjson.IsOK(code))
            {
                return null;
            }

            var json = jr.GetJsonObject("data");
            return json;
        }

        private static string BuildUrl(string url, BRAVATIXHttpArgs pm)
        {
            if (pm != null)
            {
                if (!url.Contains("?"))
                {
                    url += "?";
                }

                // True when nothing follows '?', so the first pair needs no '&'; once a pair is
                // added it stays false.
                var isEmptyUrl = url.EndsWith("?");

                foreach (var key in pm.m_args.Keys)
                {
                    if (!isEmptyUrl)
                    {
                        url += "&";
                    }
                    url += key + "=" + Uri.EscapeDataString(pm.m_args[key]?.ToString() ?? "");
                    isEmptyUrl = false;
                }
            }

            return url;
        }

        /// <summary>
        /// POST counterpart of RequestJsonByGetWithToken: null on a network failure, on a reply
        /// without a success code, or on any exception while checking it; otherwise the whole
        /// reply, not just 'data'.
        /// </summary>
        public static Cjson RequestJsonByPost(string url, BRAVATIXHttpArgs args, bool bSilent = false)
        {
            var respond = RequestByPost(url, args, DEFAULTENCODE, out NetEffect nef);

            if (nef != null && nef.Error)
            {
                return null;
            }

            try
            {
                return Cjson.ChkNetRespond(respond, bSilent);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static string RequestByPost(string paramUrl, BRAVATIXHttpArgs parm)
        {
            NetEffect nef;
            return RequestByPost(paramUrl, parm, DEFAULTENCODE, out nef);
        }

        /// <summary>
        /// Every pair, including the first, is prefixed with '&amp;', so {a:1,b:2} gives
        /// '&amp;a=1&amp;b=2', which is then turned into bytes with enCode.
        /// </summary>
        public static string RequestByPost(string url, BRAVATIXHttpArgs parm, Encoding enCode, out NetEffect ef)
        {
            var postParam = "";
            foreach (var key in parm.m_args.Keys)
            {
                postParam = postParam + "&" + key + "=" + Uri.EscapeDataString(parm.m_args.Get(key).ToString());
            }
            var sr = enCode.GetBytes(postParam);

            return RequestByPost(url, sr, enCode, out ef);
        }

        /// <summary>
        /// Core POST: like the core GET it never throws, returns an empty string on any failure and
        /// records the exception message in ef; it sets no timeout of its own.
        /// </summary>
        public static string RequestByPost(string url, byte[] postData, Encoding enCode, out NetEffect ef)
        {
            ef = new NetEffect();

            try
            {
                //创建Http请求
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST"; //设置传输方法为post，和网页的FORM提交方法一样
                // ContentLength has to be set before GetRequestStream is called, because
                // HttpWebRequest rejects it once the body is being sent.
                httpRequest.ContentLength = postData.Length; //POST的内容长度
                httpRequest.ContentType = "application/x-www-form-urlencoded"; 
                //以流的方式写入bytes：
                using (var newStream = httpRequest.GetRequestStream())
                {
                    newStream.Write(postData, 0, postData.Length);
                }

                //获得response对象：
                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // GetResponse already throws for error statuses; this check also treats any
                    // status other than 200, such as 204, as a failure that is caught below.
                    if (httpResponse.StatusCode != HttpStatusCode.OK) //表示正常返回
                        throw new ApplicationException(
                            string.Format("POST failed. Received HTTP {0}", httpResponse.StatusCode));

                    //读出返回流：
                    using (var responseStream = httpResponse.GetResponseStream())
                    {
                        //将流读到字符串中：
                        return new StreamReader(responseStream, enCode).ReadToEnd();
                    }
                }
            }
            catch (Exception exc)
            {
                ef.Error = true;
                ef.Message = exc.Message;
            }

            return "";
        }

        /// <summary>
        /// Downloads Url into FileName with a ten-second timeout. Returns true only when the
        /// content type does not start with 'text/' and SaveBinaryFile succeeds; a text reply, a
        /// missing content type or any request error leaves the result false.
        /// </summary>
        public static bool DnldFileFromUrl(string FileName, string Url)
        {
            var result = false;
            try
            {
                var myr = WebRequest.Create(Url);
                myr.Timeout = 10000;
                var response = myr.GetResponse();
                var input = response.GetResponseStream();
                if (!response.ContentType.ToLower().StartsWith("text/"))
                    result = SaveBinaryFile(response, FileName);
                // Ends the request whether or not the body was read, as in the text case.
                myr.Abort();
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Deletes any existing file, then copies the body in 1 KB chunks until Read returns 0. Any
        /// I/O error gives false, and because the old file is deleted first, a failure after that
        /// point leaves no previous copy.
        /// </summary>
        private static bool SaveBinaryFile(WebResponse response, string FileName)
        {
            var Value = true;
            var buffer = new byte[1024];
            try
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);
                using (var outStream = File.Create(FileName))
                using (var inStream = response.GetResponseStream())
                {
                    int l;
                    do
                    {
                        l = inStream.Read(buffer, 0, buffer.Length);
                        if (l > 0)
                            outStream.Write(buffer, 0, l);
                    } while (l > 0);

                    outStream.Close();
                    inStream.Close();
                }
            }
            catch (Exception)
            {
                Value = false;
            }

            return Value;
        }


        /// <summary>
        ///     HttpUploadFile(上传文件请求) multipart/form-data
        /// </summary>
        public static string HttpUploadFile(string url, string fname, NameValueCollection data)
        {
            return HttpUploadFile(url, fname, data, DEFAULTENCODE);
        }

        public static string HttpUploadFile(string url, string fname, NameValueCollection data, Encoding encoding)
        {
            return HttpUploadFile(url, new[] {fname}, data, encoding);
        }

        public static string HttpUploadFile(string url, string[] fnames, NameValueCollection data)
        {
            return HttpUploadFile(url, fnames, data, DEFAULTENCODE);
        }


        /// <summary>
        /// Writes a multipart/form-data body by hand: each text field from data, then each file as
        /// part 'file0', 'file1' and so on, sent under its bare file name, so 'C:\a\x.jpg' becomes
        /// x.jpg under 'file0'. Nothing here catches exceptions, so a missing file or an HTTP error
        /// reaches the caller.
        /// </summary>
        public static string HttpUploadFile(string url, string[] fnames, NameValueCollection data, Encoding encoding)
        {
            // Boundary taken from the current tick count in hex; it is used unchanged for every
            // delimiter of this request.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Each delimiter starts with CRLF, which ends the previous part's content; before the
            // first part it only adds an empty preamble line. The closing delimiter carries the
            // trailing '--' that ends the body.
            var beginboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            var endboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            //Http request head settings  Http请求头设置
            var wqUpload = (HttpWebRequest) WebRequest.Create(url);
            wqUpload.ContentType = "multipart/form-data; boundary=" + boundary;
            wqUpload.Method = "POST";
            wqUpload.KeepAlive = true;
            wqUpload.Credentials = CredentialCache.DefaultCredentials;

            using (var rs = wqUpload.GetRequestStream())
            {
                //A section of data parameter 数据参数段
                var pData = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                if (data != null)
                {
                    foreach (string key in data.Keys)
                    {
                        rs.Write(beginboundary, 0, beginboundary.Length);
                        var formitem = string.Format(pData, key, data[key]);
                        var formitembytes = encoding.GetBytes(formitem);
                        rs.Write(formitembytes, 0, formitembytes.Length);
                    }
                }

                var pFileHeader =
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                //header Streaming form data 头流数据格式
                var buffer = new byte[4096];
                var bytesRead = 0;
                for (var i = 0; i < fnames.Length; i++)
                {
                    rs.Write(beginboundary, 0, beginboundary.Length);
                    var header = string.Format(pFileHeader, "file" + i, Path.GetFileName(fnames[i]));
                    var headerbytes = encoding.GetBytes(header);
                    rs.Write(headerbytes, 0, headerbytes.Length);
                    using (var fileStream = new FileStream(fnames[i], FileMode.Open, FileAccess.Read))
                    {
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                            rs.Write(buffer, 0, bytesRead);
                    }
                }

                // div end mark 分割结束标记
                rs.Write(endboundary, 0, endboundary.Length);
            }

            //response 响应
            var wrespon = wqUpload.GetResponse();
            // The reply is read with StreamReader's default encoding; the encoding parameter
            // applies only to the parts written.
            using (var sr = new StreamReader(wrespon.GetResponseStream()))
            {
                return sr.ReadToEnd();
            }
        }

        public static string HttpUploadOneFile(string url, string fname, string savename, BRAVATIXHttpArgs pm)
        {
            return HttpUploadOneFile(url, fname, savename, pm, Encoding.UTF8);
        }

        /// <summary>
        /// Sends one file as part 'file' under savename instead of its local name, after the fields
        /// from pm. A file that cannot be opened returns a fixed error text before GetResponse is
        /// called, a WebException on the reply gives an empty string, and other exceptions still
        /// reach the caller.
        /// </summary>
        public static string HttpUploadOneFile(string url, string fname, string savename, BRAVATIXHttpArgs pm,
            Encoding encoding)
        {
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            var beginboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            var endboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            //Http request head settings  Http请求头设置
            var wqUpload = (HttpWebRequest) WebRequest.Create(url);
            wqUpload.ContentType = "multipart/form-data; boundary=" + boundary;
            wqUpload.Method = "POST";
            wqUpload.KeepAlive = true;
            wqUpload.Credentials = CredentialCache.DefaultCredentials;

            using (var rs = wqUpload.GetRequestStream())
            {
                //A section of data parameter 数据参数段
                var pData = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                if (pm != null)
                {
                    foreach (var key in pm.m_args.Keys)
                    {
                        rs.Write(beginboundary, 0, beginboundary.Length);
                        var formitem = string.Format(pData, key, pm.m_args[key]);
                        var formitembytes = encoding.GetBytes(formitem);
                        rs.Write(formitembytes, 0, formitembytes.Length);
                    }
                }

                var pFileHeader =
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                //header Streaming form data 头流数据格式
                var buffer = new byte[4096];
                var bytesRead = 0;

                rs.Write(beginboundary, 0, beginboundary.Length);
                var header = string.Format(pFileHeader, "file", savename);
                var headerbytes = encoding.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);
                try
                {
                    using (var fileStream = new FileStream(fname, FileMode.Open, FileAccess.Read))
                    {
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0) rs.Write(buffer, 0, bytesRead);
                    }
                }
                catch (Exception e)
                {
                    return "上传文件找不到";
                }

                // div end mark 分割结束标记
                rs.Write(endboundary, 0, endboundary.Length);
            }

            try
            {
                //response 响应
                var wrespon = wqUpload.GetResponse();
                using (var sr = new StreamReader(wrespon.GetResponseStream()))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                return "";
            }
        }

        /// <summary>
        /// The only instance member: a plain GET with pm that returns an empty string on failure.
        /// </summary>
        public string DoRequest(string url, BRAVATIXHttpArgs pm)
        {
            var respond = RequestByGet(url, pm);
            return respond;
        }

        /// <summary>
        /// Uses a different success rule from Cjson.IsOK: the reply must parse and its 'status'
        /// must be the text '1'. An error in ef, a parse failure or any other status gives null.
        /// </summary>
        public static JSONObject ChkJson(string result, NetEffect ef)
        {
            if (ef != null && ef.Error) return null;
            try
            {
                var js = new JSONObject(result);
                if (js.GetString("status") == "1")
                    return js;
            }
            catch
            {
            }

            return null;
        }
        /// <summary>
        /// Error record filled by the core GET and POST methods; Message holds the caught
        /// exception's message.
        /// </summary>
        public class NetEffect
        {
            public bool Error { get; set; }
            public string ErrorCode { get; set; }
            public string Message { get; set; }

        }
    }
}
