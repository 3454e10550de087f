using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PelriRio.core;
using Xunit;

namespace Tests
{
    public class CoreModelTests
    {
        public CoreModelTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static string Label(string elements, string header = "", string inner = "")
        {
            return "<label><header><ModelId>m1</ModelId><LabelName>T</LabelName><Width>50</Width><Height>30</Height>" + header
                + "</header><elementsB>" + inner + "</elementsB><elements>" + elements + "</elements></label>";
        }

        private static string Element(int type, string id, float x, float y, float w, float h, string extra)
        {
            return "<element type=\"" + type + "\"><ID>" + id + "</ID><ElementLeft>" + x + "</ElementLeft><ElementTop>" + y
                + "</ElementTop><ElementWidth>" + w + "</ElementWidth><ElementHeight>" + h + "</ElementHeight>" + extra + "</element>";
        }

        [Fact]
        public void LabelXmlRoundTripsOnOneLine()
        {
            string xml = Label(Element(6, "e1", 2, 2, 30, 6, "<Name>T1</Name><content>line 1\nline 2</content>")
                + Element(1, "e2", 2, 10, 40, 12, "<content>123456789012</content><barcodeType>4</barcodeType>")
                + Element(9, "e3", 5, 5, 20, 10, "<members>c1</members>")
                + Element(2, "e4", 30, 2, 15, 15, "<content>QR</content><errorCorrectionLevel>0</errorCorrectionLevel>"),
                "<SerialInfo><Name>S1</Name><Format>####</Format><Step>1</Step><Pos>7</Pos></SerialInfo>",
                Element(6, "c1", 1, 1, 10, 5, "<content>inner</content>"));

            LabelModel lb = LabelModel.LoadFromXml(xml);
            string once = lb.ToXml();
            LabelModel again = LabelModel.LoadFromXml(once);

            Assert.DoesNotContain("\n", once);
            Assert.Equal(once, again.ToXml());
            Assert.Equal(4, again.Elements.Count);
            Assert.Equal(0, ((ElementBarcode2d)again.Elements[3]).ErrorCorrectionLevel);
            Assert.Equal("line 1\nline 2", again.Elements[0].Content);
            Assert.IsType<ElementBarcode1d>(again.Elements[1]);
            Assert.Equal("inner", again.InnerElementFindById("c1").Content);
            Assert.Equal("0007", again.SerialSet.Get("S1").Value);
        }

        private static string BlackPng()
        {
            var b = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(b)) g.Clear(Color.Black);
            var ms = new MemoryStream();
            b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return Convert.ToBase64String(ms.ToArray());
        }

        private static bool Dark(Color c) => c.A > 128 && c.R < 128;

        // Element e1 sits at 5,5 mm with size w x h mm; the label prints at 203 dpi (8 dots/mm).
        [Theory]
        [InlineData(6, 30, 15, "<content>Hello</content>", "", 50)]
        [InlineData(1, 30, 15, "<content>123456789012</content><barcodeType>4</barcodeType>", "", 1000)]
        [InlineData(1, 30, 15, "<content>6901234567892</content><barcodeType>7</barcodeType>", "", 1000)]
        [InlineData(2, 15, 15, "<content>QR text</content>", "", 1000)]
        [InlineData(3, 30, 15, "<image>PNG</image>", "", 10000)]
        [InlineData(4, 30, 1, "", "", 200)]
        [InlineData(4, 30, 15, "<lineType>3</lineType>", "", 50)]
        [InlineData(7, 30, 15, "<lineStrokeWidth>0.5</lineStrokeWidth>", "", 300)]
        [InlineData(5, 30, 15, "<rowcount>2</rowcount><colcount>2</colcount><rowsizes>7.5|7.5</rowsizes><colsizes>15|15</colsizes>", "", 500)]
        [InlineData(9, 30, 15, "<members>c1</members>", "<element type=\"6\"><ID>c1</ID><ElementLeft>1</ElementLeft><ElementTop>1</ElementTop><ElementWidth>20</ElementWidth><ElementHeight>6</ElementHeight><content>Inner</content></element>", 50)]
        [InlineData(13, 30, 15, "<content>1234</content>", "", 0)]
        [InlineData(14, 30, 15, "<paramname>V1</paramname>", "", 0)]
        public void RendersEachElementKindInsideItsBox(int type, float w, float h, string extra, string inner, int minDark)
        {
            LabelModel lb = LabelModel.LoadFromXml(Label(Element(type, "e1", 5, 5, w, h, extra.Replace("PNG", BlackPng())), "", inner));
            lb.Eval_preview();
            Bitmap bmp = lb.BuildLabelPrintBitmap(BuildMode.PRINT);

            Assert.Equal(new Size(400, 240), bmp.Size);
            Rectangle box = Rectangle.Inflate(new Rectangle(40, 40, (int)(w * 8), (int)(h * 8)), 2, 2);
            int inside = 0, outside = 0;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (Dark(bmp.GetPixel(x, y)))
                        if (box.Contains(x, y)) inside++; else outside++;
            Assert.Equal(0, outside);
            if (minDark == 0) Assert.Equal(0, inside);
            else Assert.True(inside >= minDark, "dark pixels in box: " + inside);

            if (type == 1)
            {
                // Bars: many dark runs across the middle of the barcode.
                int runs = 0;
                for (int x = 1; x < bmp.Width; x++)
                    if (Dark(bmp.GetPixel(x, 80)) && !Dark(bmp.GetPixel(x - 1, 80))) runs++;
                Assert.True(runs >= 20, "bars: " + runs);
            }
        }

        [Fact]
        public void TailLabelPageIsAsWideAsTheLabelWithItsTail()
        {
            // 50 mm plus a 10 mm tail at 203 dpi (8 dots/mm) is 480 dots wide.
            LabelModel lb = LabelModel.LoadFromXml(Label(Element(6, "e1", 5, 5, 30, 6, "<content>Tail</content>"), "<style>1</style><tailLength>10</tailLength>"));
            lb.BuildPage(BuildMode.PRINT);
            Assert.Equal(480, lb.m_page.m_bmp.Width);
            Assert.Equal(lb.BuildLabelPrintBitmap(BuildMode.PRINT).Width, lb.m_page.m_bmp.Width);
        }

        [Fact]
        public void RfidElementGivesPackedDigitCommand()
        {
            LabelModel lb = LabelModel.LoadFromXml(Label(Element(13, "r", 0, 0, 1, 1, "<rfidtype>2</rfidtype><rfidlen>12</rfidlen><content>1234</content>")));
            lb.Eval_preview();
            byte[] cmd = lb.BuildRFIDCmds()[0];
            Assert.Equal(new byte[] { 0x19, 0, 13, 2, 0x12, 0x34, 0xFF }, cmd.Take(7).ToArray());
            Assert.Equal(17, cmd.Length);
        }

        private static DataRow Row()
        {
            var t = new DataTable();
            foreach (string c in new[] { "name", "phone", "col1", "col2", "empty" }) t.Columns.Add(c);
            t.Rows.Add("Bob", "13812345678", "first", "second", "");
            return t.Rows[0];
        }

        [Theory]
        [InlineData(0, "", "", "<content>Fixed</content>", "Fixed")]
        [InlineData(3, "", "", "<datetimeformat>yyyy-MM-dd</datetimeformat><dateOffset>+1D</dateOffset>", "TOMORROW")]
        [InlineData(3, "", "", "<datetimeformat>0</datetimeformat>", "LONGDATE")]
        [InlineData(2, "name", "", "", "Bob")]
        [InlineData(2, "name", "Dear {{name}}", "", "Dear Bob")]
        [InlineData(2, "name|phone", "js:{{name}}.toUpperCase()+{{phone}}.length", "", "BOB11")]
        [InlineData(2, "phone", "fn:hidephone", "", "138****5678")]
        [InlineData(2, "col(#+1)", "", "", "second")]
        [InlineData(2, "name", "js:{{name}}.(", "", "")]
        public void EvaluatesContentForARecord(int datatype, string binding, string formula, string extra, string expected)
        {
            string xml = "<datatype>" + datatype + "</datatype><binding>" + binding + "</binding><formula>" + formula.Replace("&", "&amp;").Replace("<", "&lt;") + "</formula>" + extra;
            LabelModel lb = LabelModel.LoadFromXml(Label(Element(6, "e1", 0, 0, 40, 6, xml)));
            lb.Eval_print(Row(), 1);
            if (expected == "TOMORROW") expected = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            if (expected == "LONGDATE") expected = DateTime.Now.ToLongDateString();
            Assert.Equal(expected, lb.Elements[0].data);
        }

        [Fact]
        public void EmptyFieldShowsNoDataWhileEditing()
        {
            LabelModel lb = LabelModel.LoadFromXml(Label(Element(6, "e1", 0, 0, 40, 6, "<datatype>2</datatype><binding>empty</binding>")));
            lb.dataSet = Row().Table;
            lb.Eval_edit(false);
            Assert.Equal("NoData", lb.Elements[0].data);
        }

        [Fact]
        public void SerialAdvancesAndPersistsThroughIni()
        {
            string id = Guid.NewGuid().ToString("N");
            string xml = Label(Element(6, "e1", 0, 0, 40, 6, "<datatype>2</datatype><binding>S1</binding>"),
                "<SerialInfo><Name>S1</Name><Format>A###</Format><Step>2</Step><Pos>5</Pos></SerialInfo>").Replace("m1", id);

            LabelModel lb = LabelModel.LoadFromXml(xml);
            lb.Eval_print(null, 0);
            Assert.Equal("A005", lb.Elements[0].data);
            lb.SerialSet.ReserveInit();
            lb.SerialSet.PreviewGo(2);
            lb.Eval_print(null, 0);
            Assert.Equal("A009", lb.Elements[0].data);

            lb = LabelModel.LoadFromXml(xml);
            lb.SerialSet.CommitSerialNext();
            lb = LabelModel.LoadFromXml(xml);
            lb.Eval_print(null, 0);
            Assert.Equal("A007", lb.Elements[0].data);
        }

        [Fact]
        public void SerialShowsItsKeptPositionAndLettersRomanAndChineseDigitsCount()
        {
            string id = Guid.NewGuid().ToString("N");
            var label = new LabelModel("T", 60, 40) { ModelId = id };
            PelriRio.Utils.IMJini.GetInstance().PutString("SERIAL", "SERIAL." + id + ".S1", "42;####;0;1").Commit();
            Assert.Equal("0042", new SerialNode(label, "S1", "####", PelriRio.Utils.SerialType.Decimal, "1", 1, true).Value);

            var letters = new SerialNode(label, "S2", "~~", PelriRio.Utils.SerialType.Alphabet, "Z", 1, false);
            letters.SerialNext();
            Assert.Equal("AA", letters.Value);

            var roman = new SerialNode(label, "S3", "~~~~", PelriRio.Utils.SerialType.RomanNumerals, "VIII", 1, false);
            roman.SerialNext();
            Assert.Equal("IX", roman.Value);
            var chinese = new SerialNode(label, "S4", "~~", PelriRio.Utils.SerialType.ChineseDigit, "一九", 1, false);
            chinese.SerialNext();
            Assert.Equal("二〇", chinese.Value);
        }

        [Fact]
        public void QrLogoIsLargestAtTheStrongestLevelH()
        {
            int LogoPixels(int level)
            {
                using (var logo = new Bitmap(8, 8))
                {
                    using (Graphics g = Graphics.FromImage(logo)) g.Clear(Color.Red);
                    var qr = new PelriRio.draws.DrawsBarcode2D(0, 203, 200, 200, "LOGO", 0, 0, 0, level, 0, 0, logo);
                    qr.BuildBitmap();
                    Bitmap bmp = qr.originBmp;
                    int n = 0;
                    for (int y = 0; y < bmp.Height; y++)
                        for (int x = 0; x < bmp.Width; x++)
                            if (bmp.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) n++;
                    return n;
                }
            }
            Assert.True(LogoPixels(2) > LogoPixels(3));
        }
    }
}
