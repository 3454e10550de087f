using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PelriRio.net;
using PelriRio.Utils;
using WelviVia.pkg;
using Xunit;

namespace Tests
{
    public class DataCloudPkgTests : IDisposable
    {
        readonly CloudServer.Server server = new CloudServer.Server();
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "cloudserver-" + Guid.NewGuid().ToString("N"));
        readonly string oldUrl = WelviVia.gl.BRAVATIXConfig.HttpServerUrl;

        public DataCloudPkgTests()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server.Start(port, dataDir);
            WelviVia.gl.BRAVATIXConfig.HttpServerUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dataDir, true);
            WelviVia.gl.BRAVATIXConfig.HttpServerUrl = oldUrl;
        }

        [Fact]
        public void ProjectSavedReadBackEditedAndDeleted()
        {
            var p = new BeanPkgProject { PkgID = "P" + Guid.NewGuid().ToString("N"), PkgName = "Demo", PartnerID = "g1", Mark = "m", LastVersion = 2 };
            Assert.True(p.SaveCurPkgInfoDetail());
            BeanPkgProject shown = null;
            var back = new BeanPkgProject { PkgID = p.PkgID, MOnFreshStatus = b => shown = b };
            back.LoadDetailFromCloud();
            Assert.Same(back, shown);
            Assert.Equal("Demo", back.PkgName);
            Assert.Equal(2, back.LastVersion);
            p.PkgName = "Demo2";
            p.SaveCurPkgInfoDetail();
            back.LoadDetailFromCloud();
            Assert.Equal("Demo2", back.PkgName);
            Assert.True(p.DeletePkg());
            shown = null;
            back.LoadDetailFromCloud();
            Assert.Null(shown);
        }
    }
}
