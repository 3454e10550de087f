using System;
using System.Data;
using System.IO;
using System.Threading;
using PelriRio.Utils;
using WelviVia.db;
using WelviVia.gl;
using WelviVia.syncdata;
using Xunit;

namespace Tests
{
    /// <summary>Edit history and one background sync node (the asset check) on the main database.</summary>
    [Collection("MainDb")]
    public class ShellSyncTests
    {
        [Fact]
        public void HistoryListsTheLastOpenedLabelFirst()
        {
            // what opening a label file records (MainViewModel.DoOpenLocalModelWithPath)
            DBHistory.ClearHist();
            var his = new DBHistory();
            his.Save("/labels/a.xlsd");
            Thread.Sleep(20);
            his.Save("/labels/b.xlsd");
            Thread.Sleep(20);
            his.Save("/labels/a.xlsd");

            DataRowCollection rows = his.GetList("0");
            Assert.Equal(2, rows.Count);
            Assert.Equal("/labels/a.xlsd", rows[0]["HistPath"]);
            Assert.Equal("/labels/b.xlsd", rows[1]["HistPath"]);
        }

        [Fact]
        public void AssetNodeRecordsTheCloudTimesAndItsCheckTime()
        {
            string data = Path.Combine(Path.GetTempPath(), "shellsync-" + Guid.NewGuid().ToString("N"));
            string seed = Path.Combine(data, "seed");
            Directory.CreateDirectory(seed);
            File.WriteAllText(Path.Combine(seed, "fonts.json"), "[]");
            long fontTime = new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(seed, "fonts.json"))).ToUnixTimeMilliseconds();

            int port = CoreNetTests.FreePort();
            var server = new CloudServer.Server();
            server.Start(port, Path.Combine(data, "db"), seed);
            try
            {
                BRAVATIXConfig.HttpServerUrl = "http://127.0.0.1:" + port;
                IMJini.GetInstance().PutLong("SYNC", "font_update", 0).Commit();
                var db = YinIDDBMain.GetInstance();
                db.ExecSQL("delete from tblrecordsync where syncname='assetcheck'");

                // as ThreadSyncData registers and runs a node
                var node = new Sync_Node(new Sync_Asset(BRAVATIXApplication.GetInstance()), 12 * 3600, 100, "资源", true);
                Assert.Equal("", node.msync.GetLastChecktime());
                node.msync.SyncPrepare();
                node.msync.DnldQuery();
                node.msync.DnldQuerySelf();
                node.msync.SyncFinish();

                Assert.Equal(fontTime, IMJini.GetInstance().GetLong("SYNC", "font_update", 0));
                string kept = db.ExecuteScalar("select lastcheck from tblrecordsync where syncname='assetcheck'");
                Assert.False(string.IsNullOrEmpty(kept));
                // the next start reads the time back, so the node waits its 12 hours
                var again = new Sync_Node(new Sync_Asset(BRAVATIXApplication.GetInstance()), 12 * 3600, 100, "资源", true);
                Assert.Equal(kept, again.msync.GetLastChecktime());
            }
            finally
            {
                server.Stop();
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void MyLabelKeepsANameAndPathWithAnApostrophe()
        {
            // as LabelFile.SaveLabelToFileAndDB records a saved label in My labels
            KMDBMain_Model.DBSaveModelInfo("", "apostrophe", "", "Bob's label", "40×30", 0, "", "/labels/Bob's label.xlsd", "");
            BeanModel saved = KMDBMain_Model.GetModelInfoById("apostrophe");
            KMDBMain_Model.DeleteLabel("apostrophe");

            Assert.Equal("Bob's label", saved.GetLabelName());
            Assert.Equal("/labels/Bob's label.xlsd", saved.getFilePath());
        }

        [Fact]
        public void LabelDeletedInTheCloudLeavesMyLabels()
        {
            string data = Path.Combine(Path.GetTempPath(), "shellsync-" + Guid.NewGuid().ToString("N"));
            string uid = Guid.NewGuid().ToString("N");
            // the stand-in's store: a signed-in user, and a label of theirs the cloud marks deleted (flag 0); no client call deletes one;
            // also a label whose file cannot be fetched yet
            Directory.CreateDirectory(Path.Combine(data, "db", "db"));
            File.WriteAllText(Path.Combine(data, "db", "db", "tokens.json"), "[{\"token\":\"t" + uid + "\",\"uid\":\"" + uid + "\"}]");
            File.WriteAllText(Path.Combine(data, "db", "db", "files.json"), "[{\"owner\":\"" + uid + "\",\"fileId\":\"gone\",\"fileName\":\"a\",\"kind\":\"model\",\"updTime\":\"2026-01-01 00:00:00\",\"md5\":\"\",\"flag\":0},"
                + "{\"owner\":\"" + uid + "\",\"fileId\":\"late\",\"fileName\":\"c\",\"kind\":\"model\",\"updTime\":\"2026-01-01 00:00:00\",\"md5\":\"\",\"flag\":1}]");
            int port = CoreNetTests.FreePort();
            var server = new CloudServer.Server();
            server.Start(port, Path.Combine(data, "db"), Path.Combine(data, "seed"));
            var app = BRAVATIXApplication.GetInstance();
            try
            {
                BRAVATIXConfig.HttpServerUrl = "http://127.0.0.1:" + port;
                var user = new PelriRio.Bean.BeanUser();
                user.SetUserID(uid);
                user.SetToken("t" + uid);
                user.SetLogin(true);
                user.SaveLocal();
                app.LoadLastUserInfo();
                // both labels saved in My labels as LabelFile saves them
                KMDBMain_Model.DBSaveModelInfo(uid, "gone", "", "a", "40*30", 0, "", "/labels/gone.xlsd", "");
                KMDBMain_Model.DBSaveModelInfo(uid, "kept", "", "b", "40*30", 0, "", "/labels/kept.xlsd", "");

                new Sync_Node(new Sync_Model(app), 21600, 100, "模板", false).msync.SyncPrepare();

                Assert.Null(KMDBMain_Model.GetModelInfoById("gone"));
                Assert.NotNull(KMDBMain_Model.GetModelInfoById("kept"));

                // the file is there by the next run, which starts from the kept sync time as at the next start
                string late = Path.Combine(BRAVATIXConfig.GetUserLabelPath(), "late.xlsd");
                Assert.False(File.Exists(late));
                Directory.CreateDirectory(Path.Combine(data, "db", "blobs", "files"));
                File.WriteAllText(Path.Combine(data, "db", "blobs", "files", uid + "%7Clate"), "c");
                new Sync_Node(new Sync_Model(app), 21600, 100, "模板", false).msync.SyncPrepare();
                Assert.Equal("c", File.ReadAllText(late));
                File.Delete(late);
            }
            finally
            {
                app.ClearUser();
                server.Stop();
                Directory.Delete(data, true);
            }
        }
    }
}
