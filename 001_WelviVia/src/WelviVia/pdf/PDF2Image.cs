/*
 * Renders one page of a PDF file to a bitmap for the PDF pages' previews, through the PDFium
 * renderer of Docnet.Core. The page is drawn on white at a scale that grows with the definition.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using PelriRio.Utils;

namespace WelviVia.pdf
{
    public class PDF2Image
    {
        /// <summary>
        /// 清晰度: 1..10 倍于 72dpi
        /// </summary>
        public enum Definition
        {
            One = 1, Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8, Nine = 9, Ten = 10
        }

        /// <summary>
        /// 将PDF文件的第pageNo页(从1开始)转换成位图; 文件不存在或无法读取时返回null
        /// </summary>
        public static Bitmap ConvertPDF2Image(string pdfInputPath, int pageNo, ImageFormat imageFormat, Definition definition)
        {
            if (!File.Exists(pdfInputPath))
            {
                Clog.W("PDF文件不存在:" + pdfInputPath);
                return null;
            }

            try
            {
                using (var reader = DocLib.Instance.GetDocReader(pdfInputPath, new PageDimensions((double)definition)))
                {
                    if (pageNo < 1 || pageNo > reader.GetPageCount())
                    {
                        Clog.W("PDF页号超出范围:" + pageNo);
                        return null;
                    }

                    using (var page = reader.GetPageReader(pageNo - 1))
                    {
                        int width = page.GetPageWidth();
                        int height = page.GetPageHeight();
                        byte[] bgra = page.GetImage();

                        // 未绘制处是透明的, 合成到白底上
                        var raw = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                        BitmapData data = raw.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                        for (int y = 0; y < height; y++)
                        {
                            Marshal.Copy(bgra, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
                        }
                        raw.UnlockBits(data);

                        var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.Clear(Color.White);
                            g.DrawImage(raw, 0, 0, width, height);
                        }
                        raw.Dispose();
                        return bmp;
                    }
                }
            }
            catch (Exception ex)
            {
                Clog.W("PDF转换图片失败:" + ex.Message);
                return null;
            }
        }
    }
}
