// Primitive print statements: "Name:args" parsed and called on a PrimitiveJob.
using PelriRio.Primitive;
using Xunit;

namespace Tests
{
    public class PrintPrimitiveTests
    {
        [Fact]
        public void StatementsDrawAPageAndAnUnknownOneIsRejected()
        {
            var job = new PrimitiveJob();
            string result = "";
            foreach (var line in new[] { "PageStart:40,20,0,0,0,203", "DrawLine:2,10,38,10,1", "PageFinish:", "Nothing:1,2" })
            {
                var st = new PrimitiveStatement(line);
                result = PrimitivePrototypes.CallStatement(job, st.OpName, st.Args);
                if (st.OpType != JobStatementType.None) Assert.Equal("OK", result);
            }
            Assert.Equal("FAIL,NoMethod:Nothing", result);
            Assert.Equal(JobStatementType.DrawLine, new PrimitiveStatement("drawline:1,2").OpType);
            Assert.Equal(1, job.PageNum);
            var bmp = job.GetPage(0).m_bmp;
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), bmp.GetPixel(bmp.Width / 2, bmp.Height / 2).ToArgb());
        }

        [Fact]
        public void BarcodeStatementsOfTheAddButtonsDrawInTheirBoxes()
        {
            var job = new PrimitiveJob();
            // a new job's page (DoJobInit) with the statements OnAddStatment makes from the buttons' tags, run as DoPreviewJob runs them
            foreach (var tag in new[] { "PageStart", "DrawBarcode1D", "DrawBarcode2D" })
            {
                var st = new PrimitiveStatement(tag);
                Assert.Equal("OK", PrimitivePrototypes.CallStatement(job, st.OpName, st.Args));
            }
            job.PageFinish();
            var bmp = job.GetPage(0).m_bmp;
            float px = bmp.Width / 60f; // the default page is 60 mm wide
            // the 1D code's box (0,0,40,20) above the 2D code's (10,10,40,40), and the 2D code's below the 1D one's
            Assert.True(Dark(bmp, 0, 0, 40 * px, 10 * px) > 0);
            Assert.True(Dark(bmp, 10 * px, 20 * px, 50 * px, bmp.Height) > 0);
        }

        private static int Dark(System.Drawing.Bitmap bmp, float x0, float y0, float x1, float y1)
        {
            int n = 0;
            for (int y = (int)y0; y < (int)y1 && y < bmp.Height; y++)
                for (int x = (int)x0; x < (int)x1 && x < bmp.Width; x++)
                    if (bmp.GetPixel(x, y).R < 128) n++;
            return n;
        }
    }
}
