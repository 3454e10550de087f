using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Printing;
using System.Windows.Forms;
using PelriRio.Utils;
using PelriRio.Print.Drv;
using PelriRio.Bean;
using System;

namespace PelriRio.Print.Flow
{
    /// <summary>
    /// 高级打印模式（驱动打印），操作的是独立于打印机的内存
    /// </summary>
    public class BRAVATIXPrintFlowDRV : BRAVATIXPrintFlow
    {
        private BRAVATIXDrvPrintController mControlDriver;
        internal string JobName;

        PrintDocument printDocument;

        readonly Stopwatch swtotal = new Stopwatch();

        BeanPage MCurSinglePage;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent">打印对话框句柄</param>
        /// <param name="PRTask">打印数据信息</param>
        /// <param name="printDirect">打印方向</param>
        /// <param name="bOnTest">是否测试打印</param>
        public BRAVATIXPrintFlowDRV(BRAVATIXPrintWindow parent, BRAVATIXPrintTask PRTask, int printDirect, bool bOnTest = false) : base(parent, PRTask, printDirect, bOnTest)
        {
            // The controller is given the progress window. It is dropped in EndPrint once sending
            // has finished.
            BRAVATIXDrvPrintController BRAVATIXControlDriver = new BRAVATIXDrvPrintController(m_printWindow);
            this.mControlDriver = BRAVATIXControlDriver;
        }

        /// <summary>
        /// 取消打印 目前是直接停止
        /// </summary>
        public override void CancelPrint()
        {            
        }

        /// <summary>
        /// 采用驱动方式进行打印
        /// </summary>
        public override void StartPrint()
        {
            // Cleared here so that an instance terminated before can print again.
            this._bTerminated = false;
            swtotal.Start();
            // Page-per-job printers get no queue monitor. Their finish is reported from
            // DoPrintBySinglePage instead.
            if (!IsT10Printer())
                StartMonitorFor(m_bravatixTask.PrinterName);

            // The work runs on its own thread because Print() blocks, and the page handlers sleep
            // while waiting for prepared pages.
            Thread prtThread = new Thread(new ThreadStart(delegate
            {
                // The unique suffix lets AskJobStatus and AskPrintedNum pick out this job by name.
                // Those methods throw if called before this line has run, because JobName is still
                // null.
                JobName = $"{m_bravatixTask.m_label.LabelName}{BRAVATIXString.GenDigitID("-")}";
                printDocument = new PrintDocument()
                {
                    DocumentName = JobName,//防止驱动打印中，出多标签问题，需要单独设置作业名称(唯一标识)
                    PrintController = mControlDriver
                };
                printDocument.PrinterSettings.PrinterName = m_bravatixTask.PrinterName;
                int wid, hei;
                wid = UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.PaperWidth);
                hei = UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.PaperHeight);
                // Directions 1 and 3 swap width and height, so the paper matches the rotated
                // label.
                if (m_printDirect == 1 || m_printDirect == 3)
                {
                    int tmp = wid;
                    wid = hei;
                    hei = tmp;
                }

                // PaperSize takes its sizes in hundredths of an inch.
                PaperSize customPaperSize = new PaperSize("BRAVATIXMyLabel", wid, hei);

                // The form is registered with the driver under the same name before the document
                // uses it.
                PrinterPaperHelper.AddCustomPaperSize(m_bravatixTask.PrinterName, "BRAVATIXMyLabel", customPaperSize.Width, customPaperSize.Height);

                printDocument.DefaultPageSettings.PaperSize = customPaperSize;
                //
                Margins margins = new Margins(UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.MarginLeft),
                     UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.MarginTop),
                    UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.MarginRight),
                    UnitConvert.CMToDrvUnit((decimal)m_bravatixTask.m_label.paperInfo.MarginBottom)
                    );
                // The Graphics origin moves to the margin corner, so drawing at (0,0) lands inside
                // the margins.
                printDocument.OriginAtMargins = true;
                printDocument.DefaultPageSettings.Margins = margins;
                ///一次性发送n张时
                printDocument.PrinterSettings.Copies = (short)m_bravatixTask.RealPageCopy;              

                if (IsT10Printer())
                {
                    DoPrintBySinglePage();
                }
                else
                {
                    printDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
                    printDocument.EndPrint += new PrintEventHandler(PrintDocument_EndPrint);
                    try
                    {
                        string strStartDrv = Clang.Get("T_DRVSTART");
                        m_printWindow.AddMsg(string.Format(strStartDrv, m_bravatixTask.RealPageTotal));

                        // This blocks until PrintPage sets HasMorePages to false and EndPrint has
                        // run.
                        printDocument.Print();
                    }
                    catch (System.Exception e)
                    {
                        string strErrDrv = Clang.Get("T_DRVERROR");
                        m_printWindow.AddMsg(string.Format(strErrDrv, e.Message));
                        // Marks the job finished so the progress window does not keep waiting
                        // after the start failed.
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                    }
                }
                Clog.V("驱动打印结束");
            }));
            prtThread.Start();
        }

        /// <summary>
        /// 是否T10打印机
        /// </summary>
        /// <returns></returns>
        private bool IsT10Printer()
        {
            // This is a case-sensitive substring match on the printer name. The listed models
            // print one page per job.
            if (m_bravatixTask.PrinterName.Contains("T10") || m_bravatixTask.PrinterName.Contains("IT221 Label Printer") || m_bravatixTask.PrinterName.Contains("KP100 Label Printer") || m_bravatixTask.PrinterName.Contains("KP4300 Label Printer") || m_bravatixTask.PrinterName.Contains("GD300 Label Printer"))
                return true;
            return false;
        }

        /// <summary>
        /// 这是一页页打印的方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pe"></param>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs pe)
        {
            // Waits for the next prepared page. It sleeps in 1 s steps while printing is paused,
            // and polls every 200 ms while the producer is still running.
            BeanPage myPage = null;

            ThreadPreparePrintPages tPreparePrintPages = ThreadPreparePrintPages.GetInstance();

            try
            {
                while (!_bTerminated)
                {
                    if (m_printWindow.WorkStatus != PrintWorkStatus.W_PRINT)
                    {
                        BRAVATIXTask.Sleep(1000);
                        continue;
                    }
                    myPage = null;
                    if (tPreparePrintPages.HasPage())
                    {
                        myPage = tPreparePrintPages.TakePage();
                        break;
                    }
                    else
                    {
                        //异步异常，结束线程，false
                        if (!tPreparePrintPages.IsRunning())
                        {
                            break;
                        }
                        BRAVATIXTask.Sleep(200);
                    }
                }
                // Setting HasMorePages to false ends the whole document. The spooler then gets
                // only the pages drawn so far.
                if (_bTerminated || myPage == null)
                {
                    m_printWindow.AddMsg($"驱动打印：被终止了或没有获取到页面，结束了");
                    pe.HasMorePages = false;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is only logged. myPage may then be null, and the next block
                // catches the resulting error and ends the document.
                Clog.D($"DR:{ex.Message}");
            }

            try
            {
                Bitmap bitmap = myPage.m_bmp;
                BRAVATIXFile.SaveBitmapToTempFile("drvprnt.png", bitmap);
                Graphics g = pe.Graphics;
                ////打印时背景应为白色，因为可能颜色画出来，输出到打印机时，会由透明色转为黑色
                g.Clear(Color.White);
                // Pixel units plus the SetResolution below make the image print at its physical
                // size: pixels divided by PageDpi, in inches.
                g.PageUnit = GraphicsUnit.Pixel;
                //设为printer的dpi
                bitmap.SetResolution(m_bravatixTask.m_label.PageDpi, m_bravatixTask.m_label.PageDpi);
                g.DrawImage(bitmap, new PointF(0, 0));//绘图(指定绘制原点位置)
                //发送了，调用m_printWindow方法进行修改状态，并显示应答页，
                m_printWindow.IncPrintPageNo(m_bravatixTask.RealPageCopy);
                //保存现场后，显示
                m_printWindow.MCurPrintPageBmp = myPage.m_bmp;
                m_printWindow.ImShowCurPageBitmap();

                string strSend = Clang.Get("T_DRVSEND");
                m_printWindow.AddMsg(string.Format(strSend, m_printWindow.CurPrintPageNo));
                //
                m_printWindow.SetRecordIdx(m_printWindow.CurPrintPageNo, myPage.RecordIdx);//某页的唯一id
                //显示完成预览
                if ((!tPreparePrintPages.HasPage()) && (!tPreparePrintPages.IsRunning()))//没有更多的页面，且线程也接受了准备结束
                {
                    string strSend2 = Clang.Get("T_DRVNOMORE");
                    m_printWindow.AddMsg(strSend2);
                    pe.HasMorePages = false; ;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Clog.D($"DR:{ex.Message}");
                string strErrDrv = Clang.Get("T_DRVERROR");
                m_printWindow.AddMsg(string.Format(strErrDrv, ex.Message));
                pe.HasMorePages = false;
                return;
            }
            // The next PrintPage call waits for the following page.
            pe.HasMorePages = true;
        }

        /// <summary>
        /// printDocument 打印结束
        /// </summary>
        /// <param name="sender">object型，不详细</param>
        /// <param name="e">http://msdn.microsoft.com/zh-cn/library/system.drawing.printing.printeventargs.aspx</param>
        private void PrintDocument_EndPrint(object sender, PrintEventArgs e)
        {
            // Total time covers the whole run from StartPrint, including any waiting for pages.
            swtotal.Stop();
            string summary = Clang.Get("T_DRVSUMMARY");
            m_printWindow.AddMsg(string.Format(summary, swtotal.ElapsedMilliseconds / 1000.0f));
            try
            {
                // The window is updated through its dispatcher because EndPrint runs on the print
                // thread.
                m_printWindow.Dispatcher.Invoke(new MethodInvoker(delegate ()
                {
                    m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISHSEND);
                    mControlDriver = null;
                }));

                // Without a queue monitor there is no feedback from the spooler. The job is
                // declared finished after a fixed 5 s delay.
                if (pqm == null || !pqm.JobCanMonitor)
                {
                    m_printWindow.AddMsg(Clang.Get("T_DRVNOMONITOR"));
                    BRAVATIXTask.Sleep(5000);
                    m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                }
            }
            catch (System.Exception exp)
            {
                Clog.D($"3:{exp.Message}");
                string strErrDrv = Clang.Get("T_DRVERROR");
                m_printWindow.AddMsg(string.Format(strErrDrv, exp));
            }
        }

        /// <summary>
        /// 一张一张的打印结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_EndPrintBySingle(object sender, PrintEventArgs e)
        {
            
        }

        /// <summary>
        /// 高级打印（驱动），每页单独提交一个作业
        /// </summary>
        private void DoPrintBySinglePage()
        {
            // Handlers are attached once. Each Print() call below then submits one job that holds
            // one page.
            printDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPageBySingle);
            printDocument.EndPrint += new PrintEventHandler(PrintDocument_EndPrintBySingle);

            ThreadPreparePrintPages tPreparePrintPages = ThreadPreparePrintPages.GetInstance();
            // One pass equals one spooler job. The loop ends only on termination or when no page
            // is available.
            while (!_bTerminated)
            {
                MCurSinglePage = null;

                while (!_bTerminated)
                {
                    if (m_printWindow.WorkStatus != PrintWorkStatus.W_PRINT)
                    {
                        BRAVATIXTask.Sleep(1000);
                        continue;
                    }
                    if (tPreparePrintPages.HasPage())
                    {
                        MCurSinglePage = tPreparePrintPages.TakePage();
                        break;
                    }
                    else
                    {
                        //异步异常，结束线程，break
                        if (!tPreparePrintPages.IsRunning())
                        {
                            break;
                        }
                        BRAVATIXTask.Sleep(200);
                    }
                }

                if (_bTerminated || MCurSinglePage == null)
                {
                    m_printWindow.AddMsg($"驱动打印：被终止了或没有获取到页面，结束了");
                    // The finished count is forced to the full total because these jobs are not
                    // monitored.
                    m_printWindow.SetFinishPageNo(m_bravatixTask.RealPageTotal);// 强制一下
                    BRAVATIXTask.Sleep(2000);
                    m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                    return;
                }
                
                try
                {
                    string strStartDrv = Clang.Get("T_DRVSTART");
                    m_printWindow.AddMsg(string.Format(strStartDrv, m_bravatixTask.RealPageTotal));
                    // Every page becomes a separate job under the same JobName. Errors are logged,
                    // and the loop goes on to the next page.
                    printDocument.Print();
                }
                catch (System.Exception e)
                {
                    Clog.D($"DR:{e.Message}");
                }
            }
        }

        /// <summary>
        /// 高级打印（驱动），绘制当前单页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pe"></param>
        private void PrintDocument_PrintPageBySingle(object sender, PrintPageEventArgs pe)
        {
            try
            {
                Bitmap bitmap = MCurSinglePage.m_bmp;
                BRAVATIXFile.SaveBitmapToTempFile("drvprnt.png", bitmap);
                Graphics g = pe.Graphics;
                ////打印时背景应为白色，因为可能颜色画出来，输出到打印机时，会由透明色转为黑色
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Pixel;
                //设为printer的dpi
                bitmap.SetResolution(m_bravatixTask.m_label.PageDpi, m_bravatixTask.m_label.PageDpi);
                g.DrawImage(bitmap, new PointF(0, 0));//绘图(指定绘制原点位置)
                //发送了，调用m_printWindow方法进行修改状态，并显示应答页，
                m_printWindow.IncPrintPageNo(m_bravatixTask.RealPageCopy);
                //保存现场后，显示
                m_printWindow.MCurPrintPageBmp = MCurSinglePage.m_bmp;
                m_printWindow.ImShowCurPageBitmap();

                string strSend = Clang.Get("T_DRVSEND");
                m_printWindow.AddMsg(string.Format(strSend, m_printWindow.CurPrintPageNo));
                //
                m_printWindow.SetRecordIdx(m_printWindow.CurPrintPageNo, MCurSinglePage.RecordIdx);//某页的唯一id

                string strSend2 = Clang.Get("T_DRVNOMORE");
                m_printWindow.AddMsg(strSend2);

                // There is always exactly one page per job here.
                pe.HasMorePages = false;
            }
            catch (System.Exception ex)
            {
                Clog.D($"DR:{ex.Message}");
                string strErrDrv = Clang.Get("T_DRVERROR");
                m_printWindow.AddMsg(string.Format(strErrDrv, ex.Message));
                pe.HasMorePages = false;
            }
        }

        /// <summary>
        /// 一， 驱动打印监视
        /// </summary>
        PrintQueueMonitor pqm;

        private void StartMonitorFor(string printerName)
        {
            // The monitor reports status changes for jobs on this printer queue through
            // PQM_OnJobStatusChange.
            pqm = new PrintQueueMonitor(printerName);
            pqm.OnJobStatusChange += new PrintJobStatusChanged(PQM_OnJobStatusChange);
        }

        public void StopMonitorFor()
        {
            pqm?.Stop();
            pqm = null;
        }

        private void PQM_OnJobStatusChange(object Sender, PrintJobChangeEventArgs e)
        {
            string msg = Clang.Get("T_RESPOND_JOB") + e.JobID.ToString() + " - " + e.JobStatus.ToString();
            if (e.JobInfo != null)
            {
                msg += "-" + e.JobInfo.NumberOfPagesPrinted.ToString() + "//" + e.JobInfo.NumberOfPages.ToString();
                Clog.D($"监视{msg}");
                // A printed count of 0 is treated as no progress information, so the job is not
                // finished on page counts alone.
                if (e.JobInfo.NumberOfPagesPrinted != 0)
                {
                    // Printed has reached the total, so the job is finished. The status flags
                    // below are not checked.
                    if (e.JobInfo.NumberOfPagesPrinted >= e.JobInfo.NumberOfPages)
                    {
                        // 已经结束
                        m_printWindow.AddMsg(msg);
                        m_printWindow.SetFinishPageNo(e.JobInfo.NumberOfPagesPrinted);
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                        return;
                    }
                    else
                    {
                        m_printWindow.SetFinishPageNo(e.JobInfo.NumberOfPagesPrinted);
                    }
                }
            }
            m_printWindow.AddMsg(msg);

            JOBSTATUS jobstatus = e.JobStatus;
            // Any of these flags ends monitoring, whichever one comes first.
            if (jobstatus.HasFlag(JOBSTATUS.JOB_STATUS_PRINTED)
                || jobstatus.HasFlag(JOBSTATUS.JOB_STATUS_DELETING)
                || jobstatus.HasFlag(JOBSTATUS.JOB_STATUS_DELETED)
                || jobstatus.HasFlag(JOBSTATUS.JOB_STATUS_COMPLETE)
                )
            {
                Clog.V($"监视->关闭打印，因为{jobstatus}");
                m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                // If no page count was ever reported, the full total is assumed so progress
                // reaches 100%.
                if (m_printWindow.CurFinishPageNo <= 0) //没有发布页完成状态，则强制为满
                {
                    Clog.V($"监视->未应答完成数量：{m_bravatixTask.RealPageTotal}");
                    m_printWindow.SetFinishPageNo(m_bravatixTask.RealPageTotal);
                }
                // Stops and releases the monitor so later events do not finish the window again.
                StopMonitorFor();
            }
            else if (jobstatus.HasFlag(JOBSTATUS.JOB_STATUS_ERROR))
            {
                Clog.V($"监视->关闭打印，因为{jobstatus}");
                m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                StopMonitorFor();
            }
        }

        /// <summary>
        /// This reads the default queue only, not necessarily m_bravatixTask.PrinterName. A match with 0
        /// pages printed returns the task total, and no match returns 0.
        /// </summary>
        public int AskPrintedNum()
        {
            int num = 0;
            LocalPrintServer ps = new LocalPrintServer();

            //如果在目录下并且获取，就可以返回到APP
            PrintJobInfoCollection collection = ps.DefaultPrintQueue.GetPrintJobInfoCollection();
            foreach (PrintSystemJobInfo info in collection)//可能所有驱动打印机合在一起吧
            {
                if (JobName.Equals(info.Name))
                {
                    System.Console.WriteLine("Job Name: " + info.Name);
                    System.Console.WriteLine("Pages Printed: " + info.NumberOfPagesPrinted.ToString());
                    if (info.NumberOfPagesPrinted > 0)
                    {
                        num = info.NumberOfPagesPrinted;
                        break;
                    }
                    else
                    {
                        num = m_bravatixTask.RealPageTotal;//只是该任务的统计数字
                        break;
                    }
                }
            }
            return num;
        }


        public void AskJobStatus()
        {
            PrintServer localPrintServer = new PrintServer();
            PrintQueueCollection pqueues = localPrintServer.GetPrintQueues();

            foreach (PrintQueue pq in pqueues)
            {
                // The name must match exactly and case counts, unlike IsSystemPrinter.
                if (!m_bravatixTask.PrinterName.Equals(pq.Name))
                {
                    continue;
                }
                if (pq.IsOffline)
                {
                    m_printWindow.ChangePrinterStatus((uint)PrinterState.Disconnect);
                }
                else if (pq.IsInError)
                {
                    m_printWindow.ChangePrinterStatus((uint)PrinterState.Error);
                }
                else
                {
                    m_printWindow.ChangePrinterStatus((uint)PrinterState.IsOK);
                }
                //如果在目录下并且获取，就可以返回到APP
                pq.Refresh();
                try
                {
                    PrintJobInfoCollection pjCollection = pq.GetPrintJobInfoCollection();
                    bool OnMonitor = false;
                    foreach (PrintSystemJobInfo printJob in pjCollection)
                    {
                        if (JobName.Equals(printJob.Name))
                        {
                            System.Console.WriteLine("作业名: " + printJob.Name + ": " + printJob.NumberOfPages.ToString() + "-" + printJob.NumberOfPagesPrinted.ToString());
                            ProcessPrinterStatus2(printJob.JobStatus);
                            OnMonitor = true;
                            break;
                        }
                    }
                    // A job that is no longer in the queue is taken as finished.
                    if (!OnMonitor)
                    {
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                        if (m_printWindow.CurFinishPageNo <= 0) //没有发布页完成状态，则强制为满
                        {
                            m_printWindow.SetFinishPageNo(m_bravatixTask.RealPageTotal);
                        }
                        StopMonitorFor();
                    }
                    return;
                }
                catch (System.Exception e)
                {
                    //编码问题
                    System.Console.WriteLine(string.Format("{0}: {1}", pq.Name, e.Message));
                    return;
                }
            }
        }
        /// <summary>
        /// Only end states act here. Every other status is ignored, and the job keeps being polled.
        /// </summary>
        private void ProcessPrinterStatus2(PrintJobStatus js)
        {
            switch (js)
            {
                case PrintJobStatus.Deleting:
                case PrintJobStatus.Printed:
                case PrintJobStatus.Deleted:
                case PrintJobStatus.Completed:
                    {
                        Clog.V($"收尾：关闭打印，因为{js}");
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                        if (m_printWindow.CurFinishPageNo <= 0) //没有发布页完成状态，则强制为满
                        {
                            Clog.V($"收尾->未取得完成数量：{m_bravatixTask.RealPageTotal}");
                            m_printWindow.SetFinishPageNo(m_bravatixTask.RealPageTotal);
                        }
                        StopMonitorFor();
                        break;
                    }
                case PrintJobStatus.Error:
                    {
                        Clog.V($"收尾：关闭打印，因为{js}");
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                        StopMonitorFor();
                        break;
                    }
            }
        }
    }
}
