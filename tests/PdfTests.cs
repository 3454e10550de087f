// PDF pages: a label with data rows written to PDF as the PDF page does it, pages rendered back to
// bitmaps through PDF2Image (pdfium), and pages clipped onto new sheets by PdfUtils.
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using iTextSharp.text.pdf;
using PelriRio.core;
using PelriRio.Utils;
using WelviVia.Page.P_PdfComposite;
using WelviVia.pdf;
using Xunit;
using ZXing;

namespace Tests
{
    public class PdfTests
    {
        public PdfTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>A 40x40 mm label whose QR code (5,5 mm, 30x30 mm) shows the CODE column.</summary>
        private static LabelModel QrLabel()
        {
            return LabelModel.LoadFromXml("<label><header><ModelId>p1</ModelId><LabelName>P</LabelName><Width>40</Width><Height>40</Height></header>"
                + "<elements><element type=\"2\"><ID>q</ID><ElementLeft>5</ElementLeft><ElementTop>5</ElementTop><ElementWidth>30</ElementWidth>"
                + "<ElementHeight>30</ElementHeight><datatype>2</datatype><binding>CODE</binding></element></elements></label>");
        }

        /// <summary>One page per record, as PdfGenerateViewModel.OnGenPdfFile writes them (no margins).</summary>
        private static string GenPdf(LabelModel label, params string[] codes)
        {
            var table = new DataTable();
            table.Columns.Add("CODE");
            foreach (string c in codes) table.Rows.Add(c);
            label.dataSet = table;

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            var psize = new iTextSharp.text.Rectangle(0, 0, UnitConvert.CM2PDF(label.Width), UnitConvert.CM2PDF(label.Height));
            var doc = new iTextSharp.text.Document(psize, 0, 0, 0, 0);
            var output = new FileStream(path, FileMode.Create);
            PdfWriter writer = PdfWriter.GetInstance(doc, output);
            doc.Open();
            PdfContentByte cb = writer.DirectContent;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                doc.NewPage();
                label.Eval_print(table.Rows[i], 0);
                label.BuildPdfPage(cb, psize.Width, psize.Height, 0, 0, false);
            }
            doc.Close();
            output.Close();
            return path;
        }

        private static bool Dark(Color c) => c.R < 128;

        [Fact]
        public void ThreeRecordsGiveThreePagesWithTheirCodes()
        {
            string pdf = GenPdf(QrLabel(), "REC-001", "REC-002", "REC-003");

            Assert.Equal(3, new PdfReader(pdf).NumberOfPages);
            var reader = new BarcodeReader { Options = { PossibleFormats = new[] { BarcodeFormat.QR_CODE } } };
            for (int page = 1; page <= 3; page++)
            {
                Bitmap bmp = PDF2Image.ConvertPDF2Image(pdf, page, ImageFormat.Png, PDF2Image.Definition.Five);
                Assert.Equal("REC-00" + page, reader.Decode(bmp)?.Text);
            }
        }

        [Fact]
        public void RenderedPageIsDarkOnlyWhereTheLabelDraws()
        {
            string pdf = GenPdf(QrLabel(), "RENDER");

            // Definition Five renders at 5 pixels per point: 40 mm = 113 pt = 565 px.
            Bitmap bmp = PDF2Image.ConvertPDF2Image(pdf, 1, ImageFormat.Png, PDF2Image.Definition.Five);
            Assert.Equal(565, bmp.Width);
            float pxPerMm = bmp.Width / 40f;
            var box = Rectangle.Inflate(new Rectangle((int)(5 * pxPerMm), (int)(5 * pxPerMm), (int)(30 * pxPerMm), (int)(30 * pxPerMm)), 6, 6);
            int inside = 0, outside = 0;
            for (int y = 0; y < bmp.Height; y += 2)
                for (int x = 0; x < bmp.Width; x += 2)
                    if (Dark(bmp.GetPixel(x, y)))
                        if (box.Contains(x, y)) inside++; else outside++;
            Assert.Equal(0, outside);
            Assert.True(inside > 2000, "dark pixels in the code: " + inside);
        }

        [Fact]
        public void MissingPdfIsReportedAsNoImage()
        {
            Assert.Null(PDF2Image.ConvertPDF2Image(Path.Combine(Path.GetTempPath(), "no-such-file.pdf"), 1, ImageFormat.Png, PDF2Image.Definition.Five));
        }

        [Fact]
        public void ClippedSheetsKeepEachSourcePage()
        {
            string src = GenPdf(QrLabel(), "CLIP-1", "CLIP-2");
            string dst = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            // Clip to the QR code's square (5..35 mm of the 40 mm page).
            float lo = UnitConvert.CM2PDF(5), hi = UnitConvert.CM2PDF(35);
            PdfUtils.CropDocumentAllPage(src, dst, new iTextSharp.text.Rectangle(lo, lo, hi, hi));

            var pdf = new PdfReader(dst);
            Assert.Equal(2, pdf.NumberOfPages);
            Assert.Equal(hi - lo, pdf.GetPageSize(2).Width);
            var reader = new BarcodeReader();
            Bitmap bmp = PDF2Image.ConvertPDF2Image(dst, 2, ImageFormat.Png, PDF2Image.Definition.Five);
            Assert.Equal("CLIP-2", reader.Decode(bmp)?.Text);
        }
    }
}
