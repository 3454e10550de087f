using System;
using System.IO;
using PelriRio.net;
using PelriRio.Utils;
using Xunit;

namespace Tests
{
    /// <summary>The client's HTTP classes against the cloud-server stand-in (stubs/CloudServer) hosted on a loopback port.</summary>
    public class CloudServerTests : IDisposable
    {
        readonly CloudServer.Server server = new CloudServer.Server();
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "cloudserver-" + Guid.NewGuid().ToString("N"));
        readonly string url;

        public CloudServerTests()
        {
            int port = CoreNetTests.FreePort();
            server.Start(port, dataDir);
            url = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dataDir, true);
        }

        /// <summary>SMS code, register and login as WpfUserRegister and WpfLogin send them; answers the token or null.</summary>
        string Login(string pswd)
        {
            string code = new Cjson(HttpSyncUtils.RequestByGet(url + "/user/sms?phone=86|13800000000", System.Text.Encoding.UTF8, out _)).GetStr("msg");
            var reg = new BRAVATIXHttpArgs();
            foreach (var kv in new[] { ("account", "demo"), ("passwd", "pw 1+"), ("uname", "Demo"), ("address", ""), ("email", ""), ("u_phone", "86|13800000000"), ("u_code", code) })
                reg.Put(kv.Item1, kv.Item2);
            Cjson.ChkNetRespond(HttpSyncUtils.RequestByGet(url + "/user/register", reg));
            var login = Cjson.ChkNetRespond(HttpSyncUtils.RequestByGet(url + "/user/login?type=1&account=demo&pswd=" + Uri.EscapeDataString(pswd) + "&signinDev=m1&version=1", System.Text.Encoding.UTF8, out _));
            return login?.GetJsonObject("data").GetStr("token");
        }

        [Fact]
        public void LoginWithWrongPasswordIsRefused()
        {
            Assert.Null(Login("pw 1"));
            Assert.False(string.IsNullOrEmpty(Login("pw 1+")));
        }

        [Fact]
        public void SavedSchemaIsListedAndReadBack()
        {
            var save = new BRAVATIXHttpArgs();
            foreach (var kv in new[] { ("op", "0"), ("pkgId", "p1"), ("version", "1"), ("schemaId", "s1"), ("schemaName", "Goods"), ("title", "Goods list") })
                save.Put(kv.Item1, kv.Item2);
            Cjson saved = null, listed = null, got = null;
            HttpAsyncUtils.RequestByPost(url + "/pkgschema/save", save, js => saved = js);
            var list = new BRAVATIXHttpArgs();
            list.Put("pkgId", "p1");
            list.Put("version", "1");
            HttpAsyncUtils.RequestByPost(url + "/pkgschema/list", list, js => listed = js);
            var get = new BRAVATIXHttpArgs();
            get.Put("schemaId", "s1");
            HttpAsyncUtils.RequestByPost(url + "/pkgschema/get", get, js => got = js);

            Assert.NotNull(saved);
            Assert.Equal(1, listed.GetArray("data").Length());
            Assert.Equal("Goods", new Cjson(listed.GetArray("data").GetJSONObject(0)).GetStr("schemaname"));
            Assert.Equal("Goods list", got.GetJsonObject("data").GetStr("title"));
        }

        [Fact]
        public void NamesWithReservedCharactersArriveWholeInQueryAndForm()
        {
            foreach (var (id, name, post) in new[] { ("s1", "Salt & pepper", false), ("s2", "1+1=2 at 50%", true) })
            {
                var save = new BRAVATIXHttpArgs();
                foreach (var kv in new[] { ("op", "0"), ("pkgId", "p1"), ("version", "1"), ("schemaId", id), ("schemaName", name) })
                    save.Put(kv.Item1, kv.Item2);
                if (post) HttpSyncUtils.RequestByPost(url + "/pkgschema/save", save);
                else HttpSyncUtils.RequestByGet(url + "/pkgschema/save", save);
                var get = new BRAVATIXHttpArgs();
                get.Put("schemaId", id);
                Assert.Equal(name, Cjson.ChkNetRespond(HttpSyncUtils.RequestByGet(url + "/pkgschema/get", get)).GetJsonObject("data").GetStr("schemaName"));
            }
        }

        [Fact]
        public void UploadedLabelIsListedAndDownloadedByteForByte()
        {
            string token = Login("pw 1+");
            string src = Path.Combine(dataDir, "label.xlsd"), dst = Path.Combine(dataDir, "down.xlsd");
            var bytes = new byte[70000];
            new Random(5).NextBytes(bytes);
            File.WriteAllBytes(src, bytes);
            var up = new BRAVATIXHttpArgs();
            foreach (var kv in new[] { ("userid", token), ("modelId", "m1"), ("fileName", "Label one"), ("spotid", "spot") })
                up.Put(kv.Item1, kv.Item2);
            Assert.Equal("0", new Cjson(HttpSyncUtils.HttpUploadOneFile(url + "/file/up", src, "XXX|m1|YYYY", up)).GetStr("status"));
            Assert.Equal("-2", new Cjson(HttpSyncUtils.HttpUploadOneFile(url + "/file/up", src, "XXX|m1|YYYY", up)).GetStr("status"));

            var list = new BRAVATIXHttpArgs();
            list.Put("userId", token);
            list.Put("spotId", "spot");
            list.Put("date", "2000-01-01 00:00:00");
            var listed = new Cjson(HttpSyncUtils.RequestByPost(url + "/file/listnew", list));
            var item = new Cjson(new PelriRio.json.JSONArray(listed.GetStr("data")).GetJSONObject(0));
            Assert.Equal("Label one", item.GetStr("fileName"));
            Assert.Equal(BRAVATIXFile.GetMD5HashFromFile(src), item.GetStr("md5"));

            Assert.True(HttpSyncUtils.DnldFileFromUrl(dst, url + "/file/down?userId=" + token + "&fileId=m1"));
            Assert.Equal(bytes, File.ReadAllBytes(dst));
            Assert.False(HttpSyncUtils.DnldFileFromUrl(dst, url + "/file/down?userId=&fileId=m1"));
        }
    }
}
