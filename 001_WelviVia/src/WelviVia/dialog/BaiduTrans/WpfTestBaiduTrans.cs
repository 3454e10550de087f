/*
 * Sends the text of VRichTextBoxA to the Baidu translation web API as an HTTP GET and writes the
 * translated lines, or an error message, into VRichTextBoxB. The two click handlers run the same
 * steps and differ only in direction: Chinese to English, or English to Chinese. Each request is
 * signed with EncryptString, which takes the lowercase hex MD5 of app id, source text, a random
 * salt and the secret key. The JSON reply is mapped onto PostResult and TranslateContent. The
 * window keeps no state between calls other than the two credential fields.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;

namespace WelviVia.dialog.BaiduTrans
{
    class TestBaiduTrans
    {
        public TestBaiduTrans()
        {
            
        }
    }
    /// <summary>
    /// WpfTestBaiduTrans.xaml 的交互逻辑
    /// </summary>
    public partial class WpfTestBaiduTrans : Window
    {
        /// <summary>
        /// 百度翻译APIkey
        /// </summary>
        readonly string appId = "你的id";
        /// <summary>
        /// 百度翻译key
        /// </summary>
        readonly string secretKey = "你的秘钥";
        public WpfTestBaiduTrans()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The request runs synchronously on the UI thread, so the window stops responding until a
        /// reply arrives or the 6000 ms timeout passes.
        /// </summary>
        private void OnTransC2EClick(object sender, RoutedEventArgs e)
        {
            //获取翻译前文本框的值
            System.Windows.Documents.TextRange T1 = new System.Windows.Documents.TextRange(VRichTextBoxA.Document.ContentStart, VRichTextBoxA.Document.ContentEnd);
            // Paragraph breaks in the flow document come through as line breaks, so multi-line
            // input is sent and signed as one string.
            string TSrc = T1.Text;
            string TFrom = "zh";        //TSrc的原始语言
            string TTo = "en";          //TSrc翻译成什么语言
            Random RdObj = new Random();
            // Next(100000) gives 0 to 99999, so the salt is one to five decimal digits, and the
            // same salt string must go into both the signature and the query.
            string TSalt = RdObj.Next(100000).ToString();
            // The signature covers the raw text, not the URL-encoded form used in the query; for
            // app id A, text hi, salt 42 and key K it hashes the string Ahi42K.
            string TSign = EncryptString(appId + TSrc + TSalt + secretKey);
            //创建WebRequest.
            var request = System.Net.WebRequest.Create(
                                                        "http://api.fanyi.baidu.com/api/trans/vip/translate?" + "q=" + HttpUtility.UrlEncode(TSrc)
                                                         + "&from=" + TFrom + "&to=" + TTo + "&appid=" + appId + "&salt=" + TSalt + "&sign=" + TSign) as HttpWebRequest;
            // 发起请求，翻译注意注意方法无需更改为POST
            request.Method = "GET";
            // UTF-8转换
            request.ContentType = "text/html;charset=UTF-8";
            request.UserAgent = null;
            // 请求超时时间
            request.Timeout = 6000;
            // 获取服务器的响应。  
            System.IO.Stream s;
            try
            {
                // GetResponse throws WebException on timeouts, connection failures and HTTP error
                // statuses, and the catch shows that message in place of a translation.
                s = (request.GetResponse() as HttpWebResponse).GetResponseStream();
            }
            catch (WebException ex)
            {
                VRichTextBoxB.Document.Blocks.Clear();
                this.VRichTextBoxB.AppendText(ex.Message);
                return;
            }
            // The body is decoded as UTF-8 whatever the response headers declare.
            System.IO.StreamReader readStream = new System.IO.StreamReader(s, Encoding.GetEncoding("utf-8"));
            string retString = readStream.ReadToEnd();
            // 关闭流
            readStream.Close();
            s.Close();
            Console.WriteLine(retString);
            Console.ReadLine();
            // The output box is cleared only after a reply has been read, so it then shows just
            // the new result or the service's error text.
            VRichTextBoxB.Document.Blocks.Clear();
            //通过JsonConvert.DeserializeObject方法将请求信息返回的JSON格式字符串转换为实例对象
            PostResult TR = JsonConvert.DeserializeObject<PostResult>(retString);
            //将翻译后的结果显示在文本框内
            if (TR.Error_code == null)
            {
                // A successful reply carries no error_code, so Error_code stays null; each entry
                // of Trans_result becomes one output line, and the lines are joined with \n.
                this.VRichTextBoxB.AppendText(string.Join("\n", TR.Trans_result.Select(r => r.Dst)));
                return;
            }
            // When the service reports an error code, its message is shown instead of any
            // translation.
            this.VRichTextBoxB.AppendText(TR.Error_msg);
        }
        /// <summary>
        /// 百度翻译api文档提供的MD5加密方法
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <returns>返回已加密的字符串</returns>
        public static string EncryptString(string str)
        {
            // The hash is 16 bytes, and the loop below writes each byte as two lowercase hex
            // digits through x2, giving a 32-character string; for example 0x0A becomes 0a and
            // 0xFF becomes ff.
            MD5 md5 = MD5.Create();

            // 将字符串转换成字节数组  
            byte[] byteOld = Encoding.UTF8.GetBytes(str);

            // 调用加密方法  
            byte[] byteNew = md5.ComputeHash(byteOld);

            // 将加密结果转换为字符串  
            StringBuilder sb = new StringBuilder();
            foreach (byte b in byteNew)
            {
                // 将字节转换成16进制表示的字符串，  
                sb.Append(b.ToString("x2"));
            }

            // 返回加密的字符串  
            return sb.ToString();
        }

        /// <summary>
        /// Runs the same steps as OnTransC2EClick with from and to swapped, so a change to the
        /// request or reply handling in one handler should be mirrored in the other.
        /// </summary>
        private void OnTransE2CClick(object sender, RoutedEventArgs e)
        {
            //获取翻译前文本框的值
            System.Windows.Documents.TextRange T1 = new System.Windows.Documents.TextRange(VRichTextBoxA.Document.ContentStart, VRichTextBoxA.Document.ContentEnd);
            string TSrc = T1.Text;
            // Swapping these two codes is the only difference from the Chinese-to-English handler.
            string TFrom = "en";        //TSrc的原始语言
            string TTo = "zh";          //TSrc翻译成什么语言
            Random RdObj = new Random();
            string TSalt = RdObj.Next(100000).ToString();
            string TSign = EncryptString(appId + TSrc + TSalt + secretKey);
            //创建WebRequest.
            var request = System.Net.WebRequest.Create(
                                                        "http://api.fanyi.baidu.com/api/trans/vip/translate?" + "q=" + HttpUtility.UrlEncode(TSrc)
                                                         + "&from=" + TFrom + "&to=" + TTo + "&appid=" + appId + "&salt=" + TSalt + "&sign=" + TSign) as HttpWebRequest;
            // 发起请求，翻译注意注意方法无需更改为POST
            request.Method = "GET";
            // UTF-8转换
            request.ContentType = "text/html;charset=UTF-8";
            request.UserAgent = null;
            // 请求超时时间
            request.Timeout = 6000;
            // 获取服务器的响应。  
            System.IO.Stream s;
            try
            {
                s = (request.GetResponse() as HttpWebResponse).GetResponseStream();
            }
            catch (WebException ex)
            {
                VRichTextBoxB.Document.Blocks.Clear();
                this.VRichTextBoxB.AppendText(ex.Message);
                return;
            }
            System.IO.StreamReader readStream = new System.IO.StreamReader(s, Encoding.GetEncoding("utf-8"));
            string retString = readStream.ReadToEnd();
            // 关闭流
            readStream.Close();
            s.Close();
            Console.WriteLine(retString);
            Console.ReadLine();
            VRichTextBoxB.Document.Blocks.Clear();
            //通过JsonConvert.DeserializeObject方法将请求信息返回的JSON格式字符串转换为实例对象
            PostResult TR = JsonConvert.DeserializeObject<PostResult>(retString);
            //将翻译后的结果显示在文本框内
            if (TR.Error_code == null)
            {
                this.VRichTextBoxB.AppendText(string.Join("\n", TR.Trans_result.Select(r => r.Dst)));
                return;
            }
            this.VRichTextBoxB.AppendText(TR.Error_msg);
        }
    }

    
    /// <summary>
    /// 翻译接口的返回
    /// </summary>
    public class PostResult
    {
        /// <summary>
        /// Newtonsoft.Json matches JSON names to properties without regard to case, so error_code,
        /// error_msg and trans_result in the reply fill these three.
        /// </summary>
        public string Error_code { get; set; }
        public string Error_msg { get; set; }
        /// <summary>
        /// Holds one entry per translated segment, each with its source and translated text; it is
        /// read only when Error_code is null.
        /// </summary>
        public System.Collections.Generic.List<TranslateContent> Trans_result { get; set; }
    }

    /// <summary>
    /// 翻译后的结果
    /// </summary>
    public class TranslateContent
    {
        /// <summary>
        /// 翻译前
        /// </summary>
        public string Src { get; set; }
        /// <summary>
        /// 翻译后
        /// </summary>
        public string Dst { get; set; }
    }
    public class bTranslate : System.Windows.Forms.Form
    {
        public bTranslate()
        {

        }
    }
}
