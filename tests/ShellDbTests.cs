using System.Data.SQLite;
using System.IO;
using PelriRio.Utils;
using WelviVia.db;
using Xunit;

namespace Tests
{
    /// <summary>The main database of the splash step (YinIDDBMain in Data/ under the program folder).</summary>
    [Collection("MainDb")]
    public class ShellDbTests
    {
        static readonly string DataDir = Path.Combine(BRAVATIXApplication.GetInstance().GetHome(), "Data");
        static readonly string DbFile = Path.Combine(DataDir, "BRAVATIXEditor.db");

        static void EmptyDataDir()
        {
            SQLiteConnection.ClearAllPools();
            if (Directory.Exists(DataDir))
                Directory.Delete(DataDir, true);
        }

        static bool HasTable(YinIDDBMain db, string name)
        {
            return db.ExecuteScalar("select count(*) from sqlite_master where type='table' and name=?", name) == "1";
        }

        [Fact]
        public void StartCreatesTheTablesInAnEmptyFolder()
        {
            EmptyDataDir();
            var db = new YinIDDBMain();
            Assert.True(File.Exists(DbFile));
            foreach (var t in new[] { "his", "tblRecover", "tblrecordsync", "tblnameid", "ModelInfo", "tblCacheUrl", "tblJobs" })
                Assert.True(HasTable(db, t), t);
            Assert.Equal(8, SQLiteHelper.GetUserVersion(db.GetConn()));
            // the unique name counter of new labels (tblnameid)
            Assert.Equal("1", db.GetLabelModelName("Box"));
            Assert.Equal("2", db.GetLabelModelName("Box"));
            // the HTTP reply cache (tblCacheUrl) keeps the latest reply of a URL
            YinIDDBMain.StartDB();
            PelriRio.net.HttpCache.SaveCache("icons", "http://127.0.0.1/x", "first");
            PelriRio.net.HttpCache.SaveCache("icons", "http://127.0.0.1/x", "second");
            Assert.Equal("second", PelriRio.net.HttpCache.GetCache("icons", "http://127.0.0.1/x"));
        }

        [Fact]
        public void OlderDatabaseIsUpgraded()
        {
            EmptyDataDir();
            Directory.CreateDirectory(DataDir);
            SQLiteConnection.CreateFile(DbFile);
            using (var conn = new SQLiteConnection("Data Source=" + DbFile))
            {
                SQLiteHelper.ExecuteNonQuery(conn, "create table his (HistPath varchar(20), LstOpenTime datetime)");
                SQLiteHelper.SetUserVersion(conn, 6);
            }
            SQLiteConnection.ClearAllPools();

            var db = new YinIDDBMain();
            Assert.Equal(8, SQLiteHelper.GetUserVersion(db.GetConn()));
            Assert.True(HasTable(db, "tblCacheUrl"));
            Assert.True(HasTable(db, "tblJobs"));
            Assert.True(HasTable(db, "tblRecover"));
        }
    }
}
