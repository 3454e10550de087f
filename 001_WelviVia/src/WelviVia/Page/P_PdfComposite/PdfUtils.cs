/*
 * Writes a new PDF whose pages all take the given size, with source pages drawn unscaled at the
 * origin so anything outside that size falls off the page. Both methods use the same order: open
 * reader, create the document and writer on a file stream, open the document, import and stamp
 * pages, then close the document, reader and stream.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace WelviVia.Page.P_PdfComposite
{
    public class PdfUtils
    {

        public static void CropDocument(string srcfile, string dstfile, Rectangle size)
        {

            // 从文件中读取数据      
            PdfReader reader = new PdfReader(srcfile);


            // PdfReader page numbers start at 1, so this selects the first page.
            const int PageNo = 1;
            // 新建一个文档      
            Document document = new Document(size);

            // 把文档写入文件中      
            FileStream output = new FileStream(dstfile, FileMode.Create, FileAccess.Write);
            PdfWriter writer = PdfWriter.GetInstance(document, output);

            //打开文档      
            document.Open();

            // 获取directContent，用于页面操作      
            PdfContentByte content = writer.DirectContent;
            //只操作第一页      
            document.NewPage();
            PdfImportedPage page = writer.GetImportedPage(reader, PageNo);

            // Offsets 0,0 align the imported page's origin with the new page's origin.
            content.AddTemplate(page, 0, 0);

            // Closing the document finishes the PDF, so it must come before the stream is closed.
            document.Close();
            reader.Close();
            output.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
        }


        public static void CropDocumentAllPage(string srcfile, string dstfile, Rectangle size)
        {

            // 从文件中读取数据      
            PdfReader reader = new PdfReader(srcfile);


            // 新建一个文档      
            Document document = new Document(size);

            // 把文档写入文件中      
            FileStream output = new FileStream(dstfile, FileMode.Create, FileAccess.Write);
            PdfWriter writer = PdfWriter.GetInstance(document, output);

            //打开文档      
            document.Open();

            // 获取directContent，用于页面操作      
            PdfContentByte content = writer.DirectContent;

            //对每一页依次操作      
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                document.NewPage();
                PdfImportedPage page = writer.GetImportedPage(reader, i);

                content.AddTemplate(page, 0, 0);
            }
            document.Close();
            reader.Close();
            output.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
        }
    }
}
