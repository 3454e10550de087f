using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PelriRio.net;
using PelriRio.Utils;
using Xunit;

namespace Tests
{
    public class CoreNetTests
    {
        [Theory]
        [InlineData("{\"code\":\"10000\",\"data\":{}}", true)]
        [InlineData("{\"code\":\"OK\"}", true)]
        [InlineData("{\"code\":10000}", true)]
        [InlineData("{\"code\":\"500\",\"msg\":\"no\"}", false)]
        [InlineData("<html>", false)]
        public void ChkNetRespondAcceptsOnlySuccessCodes(string respond, bool ok)
        {
            Assert.Equal(ok, Cjson.ChkNetRespond(respond) != null);
        }

        [Fact]
        public void CjsonGettersAnswerDefaultsInsteadOfThrowing()
        {
            var js = new Cjson("{\"name\":null,\"n\":\"x\",\"k\":7}");
            Assert.Equal("", js.GetStr("name"));
            Assert.Equal("", js.GetStr("absent"));
            Assert.Equal(0, js.GetInt("n"));
            Assert.Equal(7, js.GetInt("k"));
            Assert.Null(js.GetArray("absent"));
            Assert.Equal("", new Cjson("not json").GetStr("code"));
        }

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void GetWithArgsAndFormPostReachTheServer()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/api";
            var server = new HttpListener();
            server.Prefixes.Add(url + "/");
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = server.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.Query + " " + body);
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                var args = new BRAVATIXHttpArgs();
                args.Put("id", 12);
                args.Put("name", "ab");
                Assert.Equal("GET ?id=12&name=ab ", HttpSyncUtils.RequestByGet(url + "/list", args));
                Assert.Equal("POST  &id=12&name=ab", HttpSyncUtils.RequestByPost(url + "/save", args));
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void RequestsAnswerEmptyWhenServerIsDown()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/api";
            var args = new BRAVATIXHttpArgs();
            args.Put("id", 1);
            Assert.Equal("", HttpSyncUtils.RequestByGet(url, args, out NetEffect ef));
            Assert.True(ef.Error);
            Assert.Equal("", HttpSyncUtils.RequestByPost(url, args));
        }
    }
}
