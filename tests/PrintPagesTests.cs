// Pages of a print job as ThreadPreparePrintPages builds them from the label and its serial.
using System.Collections.Generic;
using System.Threading;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Print;
using PelriRio.Utils;
using Xunit;

namespace Tests
{
    [Collection("print")]
    public class PrintPagesTests
    {
        /// <summary>A 30x10 mm label whose one text shows serial S1 (1, 2, ...), printed n times.</summary>
        internal static BRAVATIXPrintTask SerialTask(int n)
        {
            var label = new LabelModel("serial", 30, 10) { PageDpi = 203 };
            label.SerialSet.Put("S1", new SerialNode(label, "S1", "#", SerialType.Decimal, "1", 1, false));
            var text = new ElementText(label, "", 1, 1, 28, 8, 0, 0, 1f) { DataType = DATATYPE.DATASOURCE };
            text.Binding.Add("S1");
            label.AddElement(text);
            var task = new BRAVATIXPrintTask(label, null);
            task.NumPageNum = n;
            task.SetRecordRange(1, n);
            task.BuildPageList();
            return task;
        }

        internal static BeanPage Take(ThreadPreparePrintPages pp)
        {
            for (int i = 0; i < 300 && (pp.HasPage() || pp.IsRunning()); i++)
            {
                var page = pp.TakePage();
                if (page != null) return page;
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void SerialJobGivesOnePagePerSerialValue()
        {
            var task = SerialTask(2);
            var serials = new List<string>();
            task.OnAfterEvalLabel = (dr, serial) => serials.Add(serial.Get("S1").Value);
            var pp = ThreadPreparePrintPages.GetInstance();
            int built = 0;
            pp.StartPrepare(task, () => built++);

            var p1 = Take(pp);
            var p2 = Take(pp);
            Assert.Null(Take(pp));
            Assert.Equal(2, pp.GetTotalPageNum());
            Assert.Equal(2, built);
            Assert.Equal(new[] { 1, 2 }, new[] { p1.pageNo, p2.pageNo });
            Assert.Equal(new[] { "1", "2" }, serials);
            Assert.Equal(UnitConvert.MM2PrintPX(30), p1.m_bmp.Width);
            // restart from page 1 after a pause
            pp.SetCurPageNo(1);
            Assert.Same(p1, pp.TakePage());
            pp.Reset();
        }
    }
}
