using System;
using System.Data.SQLite;
using System.IO;
using PelriRio.core;
using PelriRio.pkg;
using WelviVia.db;
using WelviVia.pkg;
using Xunit;

namespace Tests
{
    [Collection("MainDb")]
    public class DataLocalPkgTests
    {
        static void Entity(string pid, string name, string key, string value, string labelId)
        {
            var entity = new BeanPkgEntity { EntityId = Guid.NewGuid().ToString("N"), EntityName = name, PkgID = pid, Version = 1 };
            entity.LocalSave();
            new BeanPkgEntityCondition { EntityID = entity.EntityId, Key1 = key, Value1 = value, Key2 = "", Value2 = "" }.Add();
            new BeanPkgEntityModel { EntityID = entity.EntityId, ModelID = Guid.NewGuid().ToString("N"), LabelID = labelId, LabelContent = "<label id='" + labelId + "'/>" }.LocalAdd();
        }

        [Fact]
        public void GeneratedPackageMatchesRecordToItsEntity()
        {
            string pid = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(Path.GetTempPath(), "pkgtest_" + pid);
            try
            {
                Entity(pid, "Box", "type", "box", "L1");
                Entity(pid, "Bag", "type", "bag", "L2");
                PkgGenerator.generatePKG(pid, 1, dir);
            }
            finally
            {
                // the main database is shared with the shell tests, which empty its folder
                YinIDDBMain.GetInstance().Close();
                SQLiteConnection.ClearAllPools();
            }

            BRAVATIXPkgInstance.LoadPath(dir);
            var args = new BRAVATIXArgs();
            args.Put("type", "bag");
            var found = BRAVATIXPkgInstance.FindLabel(args);
            Assert.Equal("Bag", found[0].entityName);
            Assert.Equal("L2.xml", found[0].models[0]);
            var none = new BRAVATIXArgs();
            none.Put("type", "can");
            Assert.Null(BRAVATIXPkgInstance.FindLabel(none));
        }
    }
}
