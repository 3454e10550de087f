/*
 * Renders print previews on a background thread and hands the result to a window through Windows
 * messages. BuildPreviewPage and BuildPreviewPage_Large each take a static busy flag, so only one
 * build runs at a time, and then start a thread that runs the matching Do* method. Each Do* method
 * stores its bitmap and CPCL commands in the static resultPage and posts message 2069 to the saved
 * window handle. The normal path tiles one rendered label per grid cell onto a page bitmap. The
 * large path cuts a label bigger than the paper into a grid of sub-pages and renders only the
 * requested one, using the same grid arithmetic as calcLargePage.
 */
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Data;
using System;
using WelviVia.gl;
using PelriRio.Print;
using PelriRio.Utils;
using PelriRio.core;
using PelriRio.Bean;

namespace WelviVia.Page.W_PrintView
{
    public class PreviewPage
    {
        /// <summary>
        /// Busy flag shared by both builders. It is set on the calling thread and cleared by the
        /// worker thread when it finishes, whether or not it threw, so a second request during a
        /// build returns false instead of starting another thread.
        /// </summary>
        private static bool onBuilding = false;
        /// <summary>
        /// Window that the worker posts its completion message to; each accepted request overwrites
        /// it.
        /// </summary>
        private static nint m_callingFormHandle = 0;

        /// <summary>
        /// Result of the latest build, read by the window once 2069 arrives; every build replaces
        /// it rather than adding to it.
        /// </summary>
        public static PelriRio.Bean.BeanPage resultPage;//CPCL指令图片自动生成。
        /// <summary>
        /// Returns true as soon as the thread starts, and the page arrives later by message;
        /// returns false and does nothing if a build is already running.
        /// </summary>
        public static bool BuildPreviewPage(nint pWndHandle, BRAVATIXPrintTask kmp, int m_curPageNo, bool bShowBkg, bool checkGray=false)
        {
            if (PreviewPage.onBuilding) return false;
            else PreviewPage.onBuilding = true;

            m_callingFormHandle = pWndHandle;
            Thread t = new Thread(delegate ()
            {
                try
                {
                    DoBuildPreviewPage(kmp, m_curPageNo, bShowBkg, checkGray);
                }
                catch (Exception ex)
                {
                    Clog.W("BuildPage:" + ex.Message);
                    MsgAny ms = new MsgAny();
                    // SendMessage blocks the worker until the window has handled 2070, so the busy
                    // flag is cleared only after that.
                    WinUtils.SendMessage(pWndHandle, 2070, 0, ref ms); 
                }
                // Placed after the try/catch so the flag is reset on both success and failure.
                PreviewPage.onBuilding = false; 
            });
            t.Start();
            return true;
        }
        /// <summary>
        /// Same pattern for labels larger than the paper; here an exception is only logged.
        /// </summary>
        public static bool BuildPreviewPage_Large(nint pWndHandle, BRAVATIXPrintTask kmp, int m_curPageNo, int m_curSubPage, bool bShowBkg)
        {
            if (PreviewPage.onBuilding) return false;
            else PreviewPage.onBuilding = true;

            m_callingFormHandle = pWndHandle;
            Thread t = new Thread(delegate ()
            {
                try
                {
                    DoBuildPreviewPage_Large(kmp, m_curPageNo, m_curSubPage, bShowBkg);
                }
                catch (Exception ex)
                {
                    Clog.W("BuildLarge:" + ex.Message);
                }
                PreviewPage.onBuilding = false;
            });
            t.Start();
            return true;
        }

        private static void DoBuildPreviewPage(BRAVATIXPrintTask kmp, int m_curPageNo,bool bShowBkg,bool checkGray)
        {
            int pageWidth  = UnitConvert.MM2PrintPX(kmp.m_label.paperInfo.PaperWidth);
            int pageHeight = UnitConvert.MM2PrintPX(kmp.m_label.paperInfo.PaperHeight);
            // Page sizes of 40 px or less become 40, so a zero paper size still gives a valid
            // Bitmap.
            if (40>= pageWidth) pageWidth = 40;
            if (40>= pageHeight) pageHeight = 40;

            float labelWidth =0;
            float labelHeight = 0;
            int lD = UnitConvert.NormalDirection(kmp.m_label.paperInfo.LabelDirection);//标签和纸张的方向情况
            // Directions 1 and 3 are quarter turns, so the label's width and height on the page
            // are swapped.
            if (lD == 1 || lD == 3)
            {
                // 标签是横向
                labelWidth = kmp.m_label.Height;
                labelHeight = kmp.m_label.TWidth;
            }
            else
            {
                labelWidth = kmp.m_label.TWidth;
                labelHeight= kmp.m_label.Height;
            }

            resultPage = new BeanPage();
            resultPage.m_bmp = new Bitmap(pageWidth, pageHeight);
            //在preview上也不能变分辨率，否则会有一个位图变形，刚好是比例关系。
            Graphics g = Graphics.FromImage(resultPage.m_bmp);
            g.Clear(WelviVia.gl.BRAVATIXConfig.kmcolorPageBkg);

            int from, to;
            // from is one-based, which is why from - 1 is used as a zero-based record position
            // below.
            from = kmp.GetRecordStart(m_curPageNo, out to);
            //simple print unit 如果只有一份数据或只有一份拷贝。
            if (kmp.RecordSelectNum <= 1 || (kmp.printByPage && kmp.NumPageCopy > 1))
            {
                int r = from - 1;
                kmp.m_label.SerialSet.PreviewGo(r);//预览序列步进
                int rIdx = kmp.GetRecordIdx(r);//预览编码位置/号码
                DataRow row = kmp.m_label.GetDataRow(rIdx);//原始数据记录
                kmp.m_label.Eval_preview(row);//执行计算
            }
            for (int row = 0; row < kmp.m_label.paperInfo.Rows; row++)
            {
                for (int col = 0; col < kmp.m_label.paperInfo.Cols; col++)
                {
                    int pIdx = row * kmp.m_label.paperInfo.Cols + col;
                    if (kmp.RecordSelectNum <= 1 || (kmp.printByPage && kmp.NumPageCopy > 1))
                    {
                        // break leaves only the column loop; the next row recomputes pIdx and
                        // tests again.
                        if (to + pIdx >= kmp.NumPageCopy) break;//附加空白标签完成。
                    }
                    else
                    {
                        // Otherwise each cell gets its own record. For example, with 3 columns and
                        // from = 7, the cell at row 1, column 0 gives pIdx = 3 + 6 = 9.
                        pIdx = pIdx + from - 1;
                        if (pIdx >= kmp.RecordSelectNum)
                        {
                            break;//记录预览完成。
                        }

                        int r = kmp.GetRecordIdx(pIdx);//预览编码位置
                        kmp.m_label.SerialSet.PreviewGo(pIdx);//预览序列步进
                        DataRow row1 = kmp.m_label.GetDataRow(r);//原始数据记录
                        kmp.m_label.Eval_preview(row1);//执行计算
                    }

                    // Cell origin in mm is the margin plus col × (labelWidth + ColSpace),
                    // converted to print pixels. For example, MarginLeft 2, labelWidth 30,
                    // ColSpace 3 and col 2 give 68 mm.
                    float px = UnitConvert.MM2PrintPX(kmp.m_label.paperInfo.MarginLeft + col * labelWidth + col * kmp.m_label.paperInfo.ColSpace);
                    float py = UnitConvert.MM2PrintPX(kmp.m_label.paperInfo.MarginTop + row * labelHeight + row * kmp.m_label.paperInfo.RowSpace);
                    BeanPage beanPage;
                    // The gray check renders in PRINT mode and converts the image to black and
                    // white. The source bitmap is disposed only when the conversion returned a
                    // different instance.
                    if (checkGray)
                    {
                        beanPage = kmp.m_label.BuildPage(false, BuildMode.PRINT);
                        var srcBmp = beanPage.m_bmp;
                        beanPage.m_bmp = BRAVATIXBitmap.ToWhiteBlackBmpCheck("预览",srcBmp);//该方法把灰度图像变成黑白图像再预览，可以知道打印出来的样子。
                        if (!ReferenceEquals(srcBmp, beanPage.m_bmp)) srcBmp.Dispose();
                    }                   
                    else
                        beanPage = kmp.m_label.BuildPage(false, bShowBkg ? BuildMode.PREVIEW : BuildMode.PRINT,0, 0, 0, 0);

                    //标签在页图上的位置和大小
                    //现在点的单位就是像素了，尽量统一，少几次变换。
                    RectangleF dRect = new RectangleF(px, py, (float)UnitConvert.MM2PrintPX(labelWidth), (float)UnitConvert.MM2PrintPX(labelHeight));
                    // Rotates the rendered label to its direction on the paper; dRect already uses
                    // the swapped size.
                    if (lD == 1)
                    {
                        beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
                    else if (lD == 2)
                    {
                        beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    }
                    else if (lD == 3)
                    {
                        beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }
                    g.DrawImage(beanPage.m_bmp, dRect);
                    // Each cell bitmap is freed after drawing, and its commands are appended in
                    // row-major cell order.
                    beanPage.m_bmp.Dispose();
                    resultPage.m_cmds.AddRange(beanPage.m_cmds);//各个CPCL指令拼接
                }
            }
            g.Dispose();
            var pageBmp = resultPage.m_bmp;
            // The whole page is rotated for the printer direction; the old bitmap is disposed only
            // if rotation produced a new one.
            resultPage.m_bmp = BRAVATIXBitmap.BmpRotate(pageBmp, kmp.m_label.printerInfo.PrintDirect);
            if (!ReferenceEquals(pageBmp, resultPage.m_bmp)) pageBmp.Dispose();
            MsgAny ms = new MsgAny();
            // PostMessage returns at once; the window reads resultPage when it handles the
            // message.
            WinUtils.PostMessage(m_callingFormHandle, 2069, 0, ref ms);
        }
        public static void DoBuildPreviewPage_Large(BRAVATIXPrintTask kmp, int m_curPageNo,int m_curSubpage,bool bShowBkg)
        {
            // dir is used only at the end, to rotate the finished sheet.
            int dir = UnitConvert.NormalDirection(kmp.m_label.printerInfo.PrintDirect);//打印方向
            // Unlike the normal path, sizes here stay in whole mm, and 40 mm is the lower bound.
            int printWidth = (int)(kmp.m_label.paperInfo.PaperWidth);//根据打印机方向可以更新纸张宽高
            int printHeight = (int)(kmp.m_label.paperInfo.PaperHeight);
            if (40 >= printWidth) printWidth = 40;
            if (40 >= printHeight) printHeight = 40;

            int lD = UnitConvert.NormalDirection(kmp.m_label.paperInfo.LabelDirection);//标签和纸张的方向情况
            float labelWidth = kmp.m_label.Width;
            float labelHeight = kmp.m_label.Height;
            if (lD == 1 || lD == 3)
            {
                // 标签是横向
                float t = labelWidth;
                labelWidth = labelHeight;
                labelHeight = t;
            }

            // 计算页面可以存放label的行列数
            float paperPlateW = printWidth - (kmp.m_label.paperInfo.MarginLeft + kmp.m_label.paperInfo.MarginRight);// 扣除页边距所剩的可用横向mm
            float paperPlateH = printHeight - (kmp.m_label.paperInfo.MarginTop + kmp.m_label.paperInfo.MarginBottom); ;//可用纵向mm
            // Sub-page counts are the ceiling of label size over printable size. For example, a
            // 250 mm label on 100 mm paper with 5 mm margins each side gives 250/90 → 3.
            int rx = (int)Math.Ceiling(labelWidth / paperPlateW);
            int ry = (int)Math.Ceiling(labelHeight / paperPlateH);


            // m_curPageNo is one-based, so page n uses record n - 1.
            int idxSerial = m_curPageNo - 1;

            int  recordIdx = idxSerial;
            
            DataRow row = kmp.m_label.GetDataRow(recordIdx);
            kmp.m_label.Eval_preview(row);//只是用来进行计算页眉页脚
            MsgAny ms = new MsgAny();

            for (int j = 0; j < ry; j++)
            {
                for (int i = 0; i < rx; i++)
                {
                    // Sub-pages are numbered row by row as j × rx + i; the loops only locate the
                    // (i, j) of the requested index.
                    if (m_curSubpage == j * rx + i)
                    {
                        Bitmap unitBmp = new Bitmap((int)UnitConvert.MM2Px(printWidth), (int)UnitConvert.MM2Px(printHeight));
                        Graphics g = Graphics.FromImage(unitBmp);
                        g.Clear(WelviVia.gl.BRAVATIXConfig.kmcolorPageBkg);
                        // Offset in mm of this slice within the label.
                        float subLeft = i * paperPlateW;
                        float subTop = j * paperPlateH;

                        float sw = paperPlateW;
                        float sh = paperPlateH;
                        // For quarter-turned labels the slice is cut in the label's own unrotated
                        // axes, so its width and height swap.
                        if (lD == 1 || lD == 3)
                        {
                            sw = paperPlateH;
                            sh = paperPlateW;
                        }

                        BeanPage beanPage = kmp.m_label.BuildPage(false, bShowBkg ? BuildMode.PREVIEW : BuildMode.PRINT, subLeft, subTop, sw, sh);//构造图片
                        beanPage.m_bmp.SetResolution(g.DpiX, g.DpiY);

                        int cx = (int)UnitConvert.MM2Px(kmp.m_label.paperInfo.MarginLeft);
                        int cy = (int)UnitConvert.MM2Px(kmp.m_label.paperInfo.MarginTop);
                        //标签在页图上的位置和大小
                        RectangleF dRect = new RectangleF(cx, cy, (float)UnitConvert.MM2Px(sw), (float)UnitConvert.MM2Px(sh));

                        if (lD == 1)
                        {
                            beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            // After a quarter turn, the destination rectangle swaps both its
                            // origin and its size.
                            dRect = new RectangleF(cy, cx, (float)UnitConvert.MM2Px(sh), (float)UnitConvert.MM2Px(sw));
                        }
                        else if (lD == 2)
                        {
                            beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        }
                        else if (lD == 3)
                        {
                            beanPage.m_bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            dRect = new RectangleF(cy, cx, (float)UnitConvert.MM2Px(sh), (float)UnitConvert.MM2Px(sw));
                        }

                        g.DrawImage(beanPage.m_bmp, dRect);
                        g.Dispose();
                        beanPage.m_bmp.Dispose();

                        // Keeps the label's BeanPage, including its commands, but replaces its
                        // bitmap with the rotated full sheet. The sheet is also saved to a temp
                        // file named by grid position, for example "A1_2.png".
                        resultPage = beanPage;//CPCL指令图片自动生成。
                        resultPage.m_bmp = BRAVATIXBitmap.BmpRotate(unitBmp, dir);//只渲染一页。
                        BRAVATIXFile.SaveBitmapToTempFile("A" + j.ToString() +"_"+i.ToString()+ ".png", resultPage.m_bmp);
                        WinUtils.PostMessage(m_callingFormHandle, 2069, 0, ref ms);
                        // Only the requested sub-page is built; reaching the end of the loops
                        // means the index was outside 0..rx·ry-1, and 2070 is posted instead.
                        return;
                    }
                }
            }
            WinUtils.PostMessage(m_callingFormHandle, 2070, 0, ref ms);
        }

        /// <summary>
        /// Uses the same sizes, clamping and swap as DoBuildPreviewPage_Large, so the count matches
        /// the indices that method accepts. For example, a 3 × 2 grid returns 6.
        /// </summary>
        public static int calcLargePage(BRAVATIXPrintTask kmp)
        {
            PaperInfo paperInfo = kmp.m_label.paperInfo;
            int lD = UnitConvert.NormalDirection(paperInfo.LabelDirection);//标签方向

            int printWidth = (int)(paperInfo.PaperWidth);//打印纸张宽度毫米
            int printHeight = (int)(paperInfo.PaperHeight);//打印纸张高度毫米
            if (40 >= printWidth) printWidth = 40;
            if (40 >= printHeight) printHeight = 40;

            float labelWidth = kmp.m_label.Width;//标签宽高，根据标签方向已更新。
            float labelHeight = kmp.m_label.Height;
            if (lD == 1 || lD == 3)
            {
                // 标签是横向
                float t = labelWidth;
                labelWidth = labelHeight;
                labelHeight = t;
            }

            float paperPlateW = printWidth - (paperInfo.MarginLeft + paperInfo.MarginRight);// 扣除页边距所剩的可用横向mm
            float paperPlateH = printHeight - (paperInfo.MarginTop + paperInfo.MarginBottom); ;//可用纵向mm
            int rx = (int)Math.Ceiling(labelWidth / paperPlateW);
            int ry = (int)Math.Ceiling(labelHeight / paperPlateH);
            return rx * ry;
        }
    }
}
