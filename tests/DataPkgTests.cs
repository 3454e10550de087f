using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System;
using NPOI.XSSF.UserModel;
using PelriRio.Utils;
using Stylet;
using WelviVia.Page.P_PkgUse;
using WelviVia.db;
using WelviVia.dialog.PkgMng;
using Xunit;

namespace Tests
{
    public class DataPkgTests
    {
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pkgtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InstallPackageFromSqlAndReadEntities()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "pkgdb.sql"), string.Join("\n",
                "#P100", "#Demo", "#3", "#partner1", "#" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("desc")), "#p1", "#", "#2024-01-01",
                "insert into tblEntity (entityid,entityname,modelid,modelname,modelsize,modelcontent,previewcontent,description) values('E1','Box','M1','Model1','40*30','<label/>','','d1')",
                "insert into tblEntity (entityid,entityname) values('E2','Bag')",
                "insert into tblTable (tablename,tabletitle,description,curpos) values('goods','Goods','',0)",
                "bad sql line"));
            YinIDDBPkg.RebuildDB(dir);
            var info = new WelviVia.pkg.bean.BeanPkgProjectUse();
            info.ReadFromSqlFile(Path.Combine(dir, "pkgdb.sql"));
            Assert.True(info.WriteToFile(Path.Combine(dir, "pkgdb.ini")));
            Assert.False(info.WriteToFile(Path.Combine(dir, "missing", "pkgdb.ini")));
            var back = new WelviVia.pkg.bean.BeanPkgProjectUse();
            back.ReadFromFile(Path.Combine(dir, "pkgdb.ini"));
            Assert.Equal("P100", back.PkgID);
            Assert.Equal("desc", back.PkgDescription);

            YinIDDBPkg db = YinIDDBPkg.GetInstance(dir);
            DataRowCollection rows = db.QueryDataRows("select a.*,b.bindtype from tblentity a left join tblbind b on a.entityid=b.entityid");
            Assert.Equal(new[] { "E1", "E2" }, rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(s => s));
            Assert.Equal("<label/>", rows.Cast<DataRow>().First(r => r[0].ToString() == "E1")[5].ToString());
            Assert.Null(rows[0][8] as int?);
            Assert.Equal(1, db.QueryDataRows("select * from tbltable").Count);
        }

        [Fact]
        public void ImportExcelIntoPackageAndReadRows()
        {
            string dir = NewDir();
            string xls = Path.Combine(dir, "goods.xlsx");
            var wb = new XSSFWorkbook();
            var sh = wb.CreateSheet("S1");
            string[][] cells = { new[] { "code", "name" }, new[] { "A1", "Apple" }, new[] { "B2", "Pear" } };
            for (int r = 0; r < cells.Length; r++)
                for (int c = 0; c < 2; c++)
                    (sh.GetRow(r) ?? sh.CreateRow(r)).CreateCell(c).SetCellValue(cells[r][c]);
            using (var fs = File.Create(xls)) wb.Write(fs);

            var ds = new DataSet();
            var steps = new List<int>();
            BRAVATIXExcel.DoLoadExcelData(ds, xls, dir, false, false, true, "F", "null head", (id, msg) => steps.Add(id));
            Assert.Equal(new[] { 1, 2 }, steps);

            YinIDDBPkg.RebuildDB(dir);
            YinIDDBPkg db = YinIDDBPkg.GetInstance(dir);
            db.SaveDataFile(xls, ds.Tables[0]);
            BeanPkgBindFile file = db.LoadDataFiles().Single();
            Assert.Equal(xls, file.SrcPath);
            Assert.Equal(2, file.RecordNum);
            Assert.Equal("Pear", file.DataTable.Rows[1]["name"]);
        }

        [Fact]
        public void ExcelPicturesAreListedForTheSheetWhoseDrawingHoldsThem()
        {
            // only the second sheet has a picture, so its drawing part is drawing1
            string dir = NewDir();
            string xls = Path.Combine(dir, "pics.xlsx");
            var wb = new XSSFWorkbook();
            wb.CreateSheet("S1").CreateRow(0).CreateCell(0).SetCellValue("no picture");
            var ms = new MemoryStream();
            new System.Drawing.Bitmap(4, 4).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            int pic = wb.AddPicture(ms.ToArray(), NPOI.SS.UserModel.PictureType.PNG);
            wb.CreateSheet("S2").CreateDrawingPatriarch().CreatePicture(new XSSFClientAnchor(0, 0, 0, 0, 2, 3, 4, 6), pic);
            using (var fs = File.Create(xls)) wb.Write(fs);

            var helper = new WelviVia.dialog.DataMng.ExcelHelper(Path.Combine(dir, "unzip"));
            helper.ExtractExcel(xls);
            Assert.Null(helper.LoadPicCellList(1));
            var cell = helper.LoadPicCellList(2).Single();
            Assert.Equal((3, 2), (cell.row, cell.col));
            Assert.True(File.Exists(cell.path));
        }

        static BeanPkgBindBase Src(params string[] colsThenRow)
        {
            var dt = new DataTable();
            int n = colsThenRow.Length / 2;
            for (int i = 0; i < n; i++) dt.Columns.Add(colsThenRow[i]);
            dt.Rows.Add(colsThenRow.Skip(n).Cast<object>().ToArray());
            return new BeanPkgBindBase { DataTable = dt };
        }

        [Fact]
        public void DoTransDataEvaluatesEachRuleKind()
        {
            var tran = new BeanPkgDataTran
            {
                DstFields = new List<string> { "join", "tpl", "fn", "js", "bad", "none" },
                ListTransMethod = new List<BeanPkgTransMethod>
                {
                    new BeanPkgTransMethod { FldName = "join", SrcFields = "a|b", Method = "" },
                    new BeanPkgTransMethod { FldName = "tpl", SrcFields = "a|b", Method = "{{a}}-{{b}}" },
                    new BeanPkgTransMethod { FldName = "tpl", SrcFields = "a", Method = "second rule ignored" },
                    new BeanPkgTransMethod { FldName = "fn", SrcFields = "a", Method = "fn:hidename" },
                    new BeanPkgTransMethod { FldName = "js", SrcFields = "a|b", Method = "js:{{a}}+{{b}}" },
                    new BeanPkgTransMethod { FldName = "bad", SrcFields = "a", Method = "js:{{a}}+" },
                },
            };
            DataRow row = tran.DoTransData(Src("a", "b", "12", "X")).DataTable.Rows[0];
            Assert.Equal("12X", row["join"]);
            Assert.Equal("12-X", row["tpl"]);
            Assert.Equal("1*", row["fn"]);
            Assert.Equal("12X", row["js"]);
            Assert.Equal("", row["bad"]);
            Assert.Equal("", row["none"]);
        }

        [Fact]
        public void SchemaFieldSavedAfterLoadKeepsItsOrderAndRules()
        {
            // as PkgUseSchema loads a table's fields, then saves the one edited
            string dir = NewDir();
            YinIDDBPkg.RebuildDB(dir);
            YinIDDBPkg db = YinIDDBPkg.GetInstance(dir);
            db.ExecSQL("insert into tblSchema (uuid,tablename,fldname,fldseq,fldtype,fldvalue,fldvalidate,fldinput,fldformat,fldtitle,fldpossize,flag) " +
                "values('U1','goods','code',3,'String','','[0-9]+','','0000','Code','1,2,30,6',1)");
            BeanUseField fld = BeanUseField.LoadFields(db, "goods").Single();
            fld.FldTitle = "Code2";
            fld.SaveUpdate(db);
            DataRow row = db.QueryDataRows("select fldseq,fldvalidate,fldformat,fldpossize,flag,fldtitle from tblSchema where uuid='U1'")[0];
            Assert.Equal(new[] { "3", "[0-9]+", "0000", "1,2,30,6", "1", "Code2" }, row.ItemArray.Select(o => o.ToString()));
        }

        [Fact]
        public void FindMatchTransChoosesTransformCoveringLabelFromSourceColumns()
        {
            var wrongSrc = new BeanPkgDataTran { TransID = "T1", SrcFields = new List<string> { "x" }, DstFields = new List<string> { "code", "name" } };
            var lacksDst = new BeanPkgDataTran { TransID = "T2", SrcFields = new List<string> { "a" }, DstFields = new List<string> { "code" } };
            var fits = new BeanPkgDataTran { TransID = "T3", SrcFields = new List<string> { "a", "b" }, DstFields = new List<string> { "code", "name", "extra" } };
            var list = new BindableCollection<BeanPkgDataTran> { wrongSrc, lacksDst, fits };
            var cols = Src("a", "b", "1", "2").DataTable.Columns;
            var found = BeanPkgDataTran.FindMatchTrans(list, cols, new List<string> { "code", "name" });
            Assert.Equal(new[] { "T3" }, found.Select(t => t.TransID));
            Assert.True(fits.MatchTrans(new List<string> { "code", "name" }));
            Assert.False(lacksDst.MatchTrans(new List<string> { "code", "name" }));
        }

        [Fact]
        public void TransformSavedInPackageIsAppliedWhenDataFileIsLoaded()
        {
            string dir = NewDir();
            YinIDDBPkg.RebuildDB(dir);
            YinIDDBPkg db = YinIDDBPkg.GetInstance(dir);
            var tran = new BeanPkgDataTran { TransID = "T9", TransName = "n", SrcFields = new List<string> { "a" }, DstFields = new List<string> { "code" } };
            tran.ListTransMethod.Add(new BeanPkgTransMethod { FldName = "code", SrcFields = "a", Method = "C{{a}}" });
            BeanPkgDataTran.SaveDataTrans(db, tran);
            db.SaveDataFile("f.txt", Src("a", "7").DataTable);
            db.ExecSQL("update tblDataFile set transid='T9'");
            DataTable dt = db.LoadDataFiles().Single().DataTable;
            Assert.Equal("C7", dt.Rows[0]["code"]);
            Assert.Equal(new[] { "T9" }, BeanPkgDataTran.LoadDataTrans(db).Select(t => t.TransID));
        }
    }
}
