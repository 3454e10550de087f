using System.Globalization;
using System.Threading;
using PelriRio.core;
using WelviVia.Page.P_LabelEdit;
using Xunit;

namespace Tests
{
    // The label model operations the label editor calls; its views and view model hold WPF types.
    public class EditorTests
    {
        public EditorTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Barcode2DToolMakesCentredSquare()
        {
            var label = new LabelModel("T", 60, 40);
            ElementBase e = ElementCreate.NewElementB2D(label);
            Assert.Equal(ELEMENTTYPE.BARCODE2D, e.Type);
            Assert.Equal(new[] { 20f, 10f, 20f, 20f }, new[] { e.ElementLeft, e.ElementTop, e.ElementWidth, e.ElementHeight });
        }

        [Fact]
        public void ConversionToBarcode2DKeepsPositionAndContent()
        {
            var label = new LabelModel("T", 60, 40);
            var t = new ElementText(label, "ABC123", 5, 7, 30, 6, 0, 0, 1);
            ElementBase b = ElementCreate.NewElementB2D(label);
            t.ElementBaseCopy(b);
            Assert.Equal("ABC123", b.Content);
            Assert.Equal(5f, b.ElementLeft, 3);
            Assert.Equal(7f, b.ElementTop, 3);
        }

        [Fact]
        public void UngroupPutsMembersBackAtLabelPositions()
        {
            LabelModel label = LabelModel.LoadFromXml("<label><header><Width>60</Width><Height>40</Height></header>"
                + "<elementsB><element type=\"6\"><ID>c1</ID><parentID>g1</parentID><ElementLeft>1</ElementLeft><ElementTop>2</ElementTop>"
                + "<ElementWidth>10</ElementWidth><ElementHeight>5</ElementHeight><content>In</content></element></elementsB>"
                + "<elements><element type=\"9\"><ID>g1</ID><ElementLeft>10</ElementLeft><ElementTop>20</ElementTop>"
                + "<ElementWidth>20</ElementWidth><ElementHeight>10</ElementHeight><members>c1</members></element></elements></label>");
            label.Elements[0].Select();
            Assert.True(ElementCreate.DisComposite(label));
            ElementBase m = Assert.Single(label.Elements);
            Assert.Equal("c1", m.ID);
            Assert.Equal(11f, m.ElementLeft, 3);
            Assert.Equal(22f, m.ElementTop, 3);
            Assert.Null(label.InnerElementFindById("c1"));
        }

        [Fact]
        public void DownOneLayerMovesTheSelectionBelowItsNeighbour()
        {
            var label = new LabelModel("T", 60, 40);
            foreach (string id in new[] { "a", "b", "c" })
                label.Elements.Add(new ElementText(label, id, 0, 0, 10, 5, 0, 0, 1) { ID = id });
            label.Elements[0].Select();
            label.SetLayer(2);
            Assert.Equal(new[] { "a", "b", "c" }, label.Elements.ConvertAll(e => e.ID));
            label.Elements[0].UnSelect(true);
            label.Elements[2].Select();
            label.SetLayer(2);
            Assert.Equal(new[] { "a", "c", "b" }, label.Elements.ConvertAll(e => e.ID));
        }

        [Fact]
        public void RowInsertedInsideAMergedCellWidensIt()
        {
            // One column, three rows, all three merged into the top cell; a row is inserted before row 1.
            string cells = "{\"nrow\":3,\"ncol\":1,\"arr\":[[{\"x\":0,\"y\":0,\"F\":0,\"H\":0,\"B\":{\"x\":0,\"y\":0,\"c\":1,\"r\":3}}],"
                + "[{\"x\":0,\"y\":1,\"F\":0,\"H\":0,\"B\":null}],[{\"x\":0,\"y\":2,\"F\":0,\"H\":0,\"B\":null}]]}";
            LabelModel label = LabelModel.LoadFromXml("<label><header><Width>60</Width><Height>40</Height></header><elements>"
                + "<element type=\"5\"><ID>t</ID><ElementLeft>0</ElementLeft><ElementTop>0</ElementTop><ElementWidth>20</ElementWidth><ElementHeight>15</ElementHeight>"
                + "<rowcount>3</rowcount><colcount>1</colcount><rowsizes>5|5|5</rowsizes><colsizes>20</colsizes><cells>" + cells + "</cells></element></elements></label>");
            var table = (ElementTable)label.Elements[0];
            Assert.True(table.InsertRow(1));
            KMCellBody top = table.Cells.GetCellAt(0, 0);
            Assert.Equal(4, top.R);
            for (int row = 1; row < 4; row++)
                Assert.Same(top, table.Cells.GetCellOn(0, row));
        }

        [Fact]
        public void NewSerialIsKeptBesideOtherLabelsPositions()
        {
            string id = System.Guid.NewGuid().ToString("N");
            PelriRio.Utils.IMJini.GetInstance().PutString("SERIAL", "SERIAL.other" + id + ".S1", "42").Commit();
            var label = new LabelModel("T", 60, 40) { ModelId = id };
            // as UseDrawTool_Serial adds a serial
            var n1 = new SerialNode { Name = "S1", Step = 1, Format = "####", Type = 0, Pos = "1" };
            n1.LoadPosValue(label);
            label.SerialSet.Put(n1.Name, n1);

            label.SerialSet.CommitSerialNext();

            Assert.Equal("42", PelriRio.Utils.IMJini.GetInstance().GetString("SERIAL", "SERIAL.other" + id + ".S1", ""));
            Assert.Equal("0002", LabelModel.LoadFromXml(label.ToXml()).SerialSet.Get("S1").Value);
        }

        [Fact]
        public void TemplateSizeWithTimesSignStillGivesALabel()
        {
            // a cloud template detail (MainViewModel.DoNewLabelModelFromTemplete) whose size uses the times sign, as My labels write sizes (LabelFile.SaveLabelToFileAndDB)
            var model = new WelviVia.db.BeanModel();
            model.setLabelName("Tpl");
            model.setLabelsize("40\u00d730mm");
            LabelModel label = WelviVia.gl.LabelFile.CreateLabelByTemplate(model);
            Assert.Equal("Tpl", label.LabelName);
            Assert.Equal(80f, label.Width);
        }
    }
}
