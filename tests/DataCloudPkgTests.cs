using System;
using System.IO;
using System.Linq;
using PelriRio.core;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using WelviVia.db;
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
            int port = CoreNetTests.FreePort();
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

        [Fact]
        public void VersionsAddedListedNewestFirstEditedAndDeleted()
        {
            // as PkgProject's new / save / delete version buttons use them
            var p = new BeanPkgProject { PkgID = "P1" };
            foreach (int n in new[] { 1, 2 })
                new BeanPkgVersion { PID = "P1", Version = n, Mark = "v" + n, bNew = true }.SaveToCloud();
            new BeanPkgVersion { PID = "P2", Version = 1, bNew = true }.SaveToCloud();
            var list = p.LoadListVersion();
            Assert.Equal(new[] { 2, 1 }, list.Select(v => v.Version));
            list[1].Mark = "first";
            list[1].SaveToCloud();
            var back = new BeanPkgVersion { PID = "P1", Version = 1 };
            back.LoadFromCloud();
            Assert.Equal("first", back.Mark);
            list[0].DeleteCloud();
            Assert.Equal(new[] { 1 }, p.LoadListVersion().Select(v => v.Version));
        }

        [Fact]
        public void EntityModelUploadedIsDownloadedByteForByte()
        {
            // an entity as PkgEntities.SaveNewEntity creates it, then its .xlsd as DoUploadModuleForEntity sends it
            string url = WelviVia.gl.BRAVATIXConfig.HttpServerUrl;
            var save = new BRAVATIXHttpArgs();
            foreach (var kv in new[] { ("op", "0"), ("pkgId", "P1"), ("version", "1"), ("entityName", "Box"), ("platform", "1") })
                save.Put(kv.Item1, kv.Item2);
            BeanPkgEntity entity = BeanPkgEntity.FromJson(HttpSyncUtils.RequestJsonByGetWithToken(url + "/pkgentity/save", save).GetJsonObject("data"));
            Assert.Equal("Box", entity.EntityName);
            string xlsd = Path.Combine(dataDir, "box.xlsd");
            byte[] content = new byte[3000];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(xlsd, content);
            var up = new BRAVATIXHttpArgs();
            foreach (var kv in new[] { ("filename", xlsd), ("pkgId", entity.PkgID), ("version", entity.Version.ToString()), ("entityId", entity.EntityId), ("modelId", ""), ("itemId", "") })
                up.Put(kv.Item1, kv.Item2);
            Assert.NotNull(Cjson.ChkNetRespond(HttpSyncUtils.HttpUploadOneFile(url + "/pkgentity/upxlsd", xlsd, "box", up)));
            // OnEditModel sends the edited label under a temporary name: the entity's label is then the edited one
            string edited = Path.Combine(dataDir, "tmp1A2B.xlsd");
            content[0] ^= 0xFF;
            File.WriteAllBytes(edited, content);
            up.Put("filename", edited);
            Assert.NotNull(Cjson.ChkNetRespond(HttpSyncUtils.HttpUploadOneFile(url + "/pkgentity/upxlsd", edited, "tmp1A2B", up)));

            var list = new BRAVATIXHttpArgs();
            list.Put("pkgId", "P1");
            list.Put("version", "1");
            var listed = BeanPkgEntity.FromJson(new Cjson(HttpSyncUtils.RequestJsonByGetWithToken(url + "/pkgentity/list", list).GetArray("data").GetJSONObject(0)));
            Assert.Equal(entity.EntityId, listed.EntityId);
            string back = Path.Combine(dataDir, "back.xlsd");
            Assert.True(HttpSyncUtils.DnldFileFromUrl(back, listed.ModelUrl));
            Assert.Equal(content, File.ReadAllBytes(back));
        }

        static BRAVATIXHttpArgs Args(params (string, object)[] kvs)
        {
            var args = new BRAVATIXHttpArgs();
            foreach (var kv in kvs) args.Put(kv.Item1, kv.Item2);
            return args;
        }

        [Fact]
        public void PackageBuiltInTheCloudInstallsWithItsTableAndLabel()
        {
            string url = WelviVia.gl.BRAVATIXConfig.HttpServerUrl;
            // the project as PkgProjectSelect lists it under 所有友商: type "1", for which PkgEntities loads conditions and models
            new BeanPkgProject { PkgID = "P7", PkgName = "Shop", PartnerID = "g1", CurVersion = 1 }.SaveCurPkgInfoDetail();
            var prj = HttpSyncUtils.RequestJsonByGetWithToken(url + "/pkgproject/list", Args(("userId", ""), ("partner", "全局"))).GetArray("data");
            Assert.Equal("1", new Cjson(prj.GetJSONObject(0)).GetStr("pkgtype"));
            // a schema with two fields as PkgSchemas saves them, an entity with a condition as OnBtnNewEntity, its label as DoUploadModuleForEntity
            HttpSyncUtils.RequestByPost(url + "/pkgschema/save", Args(("op", 0), ("pkgId", "P7"), ("version", 1), ("schemaId", "S1"), ("schemaName", "goods")));
            foreach (var (fld, seq) in new[] { ("name", 1), ("code", 0) })
                HttpSyncUtils.RequestByGetWithToken(url + "/pkgschema/fieldsave", Args(("op", 0), ("pkgId", "P7"), ("version", 1), ("schemaId", "S1"),
                    ("fieldId", "F" + seq), ("fldname", fld), ("fldvalue", ""), ("fldtype", "String"), ("fldtitle", fld), ("fldvalidate", ""), ("fldinput", ""), ("fldseq", seq)));
            var cond = new BeanPkgEntityCondition { Key1 = "size", Value1 = "L" };
            var entity = BeanPkgEntity.FromJson(HttpSyncUtils.RequestJsonByGetWithToken(url + "/pkgentity/save",
                Args(("op", "0"), ("pkgId", "P7"), ("version", 1), ("entityName", "Box"), ("platform", 1), ("conditions", cond + "||"))).GetJsonObject("data"));
            var c = new Cjson(HttpSyncUtils.RequestJsonByGetWithToken(url + "/pkgentity/conditions", Args(("entityId", entity.EntityId))).GetArray("data").GetJSONObject(0));
            Assert.Equal("size=L", c.GetStr("key1") + "=" + c.GetStr("value1"));
            var label = new LabelModel("Box", 40, 30);
            label.Elements.Add(new ElementText(label, "ABC", 2, 2, 30, 6));
            string xlsd = Path.Combine(dataDir, "box.xlsd");
            File.WriteAllLines(xlsd, new[] { "Box", "40|30", label.ToXml(), "" });
            Assert.NotNull(Cjson.ChkNetRespond(HttpSyncUtils.HttpUploadOneFile(url + "/pkgentity/upxlsd", xlsd, "box",
                Args(("filename", xlsd), ("pkgId", "P7"), ("version", 1), ("entityId", entity.EntityId), ("modelId", ""), ("itemId", "")))));

            // installed as PkgChangeAndSet does (script to pkgdb.sql, database built from it), opened as PkgUseViewModel does
            string dir = Path.Combine(dataDir, "pkg");
            Directory.CreateDirectory(dir);
            JSONArray script = new JSONObject(HttpSyncUtils.RequestByGet(url + "/pkguse/pkgconfigsql", Args(("userId", ""), ("pkgId", "P7"), ("version", 1)))).GetJSONArray("data");
            BRAVATIXFile.SaveStringToFile(Path.Combine(dir, "pkgdb.sql"), string.Concat(Enumerable.Range(0, script.Length()).Select(i => script.GetString(i) + "\r\n")));
            YinIDDBPkg.RebuildDB(dir);
            YinIDDBPkg db = YinIDDBPkg.GetInstance(dir);
            Assert.Equal(0, db.QueryRecordNum(db.QueryDataRows("select * from tbltable")[0][0].ToString()));
            Assert.Equal(new[] { "uuid", "code", "name" }, db.QueryDataTable("select * from goods").Columns.Cast<System.Data.DataColumn>().Take(3).Select(col => col.ColumnName));
            var row = db.QueryDataRows("select * from tblentity")[0];
            Assert.Equal("40*30", row["modelsize"]);
            Assert.Equal("ABC", new LabelModel("", 10, 10).LoadFromStr(row["modelcontent"].ToString()).Elements.Single().Content);
        }
    }
}
