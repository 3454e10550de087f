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
    }
}
