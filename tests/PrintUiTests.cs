// What the print screens hand on: the print dialog's record range to the task and its pages, and
// the restore dialog's captured T20 bytes back to the page image.
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using PelriRio.core;
using PelriRio.Print;
using PelriRio.Print.Channel;
using PelriRio.Print.Device;
using PelriRio.Utils;
using Xunit;

namespace Tests
{
    [Collection("print")]
    public class PrintUiTests
    {
        /// <summary>A label with a text bound to NAME and five records, set up as the print dialog
        /// does for "print range" mode: task from label and data, SetRecordScope, BuildPageList.</summary>
        private static BRAVATIXPrintTask RangeTask(string range, int copies = 1)
        {
            var table = new DataTable();
            table.Columns.Add("NAME");
            for (int i = 1; i <= 5; i++) table.Rows.Add("N" + i);
            var label = new LabelModel("range", 30, 10) { PageDpi = 203 };
            var text = new ElementText(label, "", 1, 1, 28, 8, 0, 0, 1f) { DataType = DATATYPE.DATASOURCE };
            text.Binding.Add("NAME");
            label.AddElement(text);

            var task = new BRAVATIXPrintTask(label, table, null) { NumPageCopy = copies, printByPage = true };
            task.SetRecordScope(range);
            task.BuildPageList();
            return task;
        }

        private static List<int> PreparedRecords(BRAVATIXPrintTask task)
        {
            var pp = ThreadPreparePrintPages.GetInstance();
            pp.StartPrepare(task, () => { });
            var records = new List<int>();
            for (var page = PrintPagesTests.Take(pp); page != null; page = PrintPagesTests.Take(pp)) records.Add(page.RecordIdx);
            pp.Reset();
            return records;
        }

        [Fact]
        public void RangeGivesOnePagePerChosenRecord()
        {
            BRAVATIXPrintTask task = RangeTask("2,4-");

            Assert.Equal(3, task.RecordSelectNum);
            Assert.Equal(new[] { 1, 2, 3 }, task.RealPageList);
            Assert.Equal(new[] { 2, 4, 5 }, PreparedRecords(task));
        }

        [Fact]
        public void CopiesOfOneLabelPerPageKeepOnePagePerRecord()
        {
            BRAVATIXPrintTask task = RangeTask("1-2", 2);

            Assert.Equal(2, task.RealPageCopy);
            Assert.Equal(new[] { 1, 2 }, PreparedRecords(task));
        }

        [Fact]
        public void BadRangeFallsBackToTheFirstRecord()
        {
            BRAVATIXPrintTask task = RangeTask("0,9,5-3,x");

            Assert.Equal(1, task.RealPageNum);
            Assert.Equal(new[] { 1 }, PreparedRecords(task));
        }

        [Fact]
        public void CapturedT20BytesRestoreThePageImage()
        {
            var bmp = new Bitmap(64, 12);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 8, 2, 40, 4);
                g.FillRectangle(Brushes.Black, 20, 8, 8, 3);
            }
            var channel = new BRAVATIXChannelUsb { m_COMPRESS = true };
            var sent = new List<byte>();
            new DeviceT20(channel).BuildLabelPrintSendData(0, 203, bmp, 64, 12, 1, 1, sent, out _);

            // The capture log holds the bytes as hex text, one write per line, as the restore
            // dialog (type 0, T20) reads them.
            string log = BRAVATIXString.ByteToHexStr(sent.Take(13).ToArray()) + "\n" + BRAVATIXString.ByteToHexStr(sent.Skip(13).ToArray());
            var bytes = new List<byte>();
            foreach (string line in log.Split('\n')) bytes.AddRange(BRAVATIXString.HexStringToBytes(line) ?? new byte[0]);
            Bitmap back = BRAVATIXBitmap.T20DataToBmp(bytes, 0, 0, out List<string> cmds);

            Assert.NotEmpty(cmds);
            for (int y = 0; y < 12; y++)
                for (int x = 0; x < 64; x++)
                {
                    // The restored image ends with the last dark byte of the widest row.
                    bool dark = x < back.Width && y < back.Height && back.GetPixel(x, y).R < 128;
                    Assert.True((bmp.GetPixel(x, y).R < 128) == dark, "pixel " + x + "," + y);
                }
        }
    }
}
