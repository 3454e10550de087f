/*
 * Runs one label print job through a channel taken by printer name from
 * BRAVATIXChannelSpp.BluePrinterList, or through a fresh test channel. StartPrint picks or reuses
 * the channel, copies the label's gap, density and speed settings into it, and starts a worker
 * thread stored in the channel's ThreadPrinting. That thread keeps reconnecting while the link is
 * down and takes rendered pages from the shared ThreadPreparePrintPages instance. It sends each
 * page once per copy through DoSend, and loops until termination or until the window reaches
 * W_FINISH. SppPrintCallback turns channel events into log lines and window updates, which is how
 * W_FINISH is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Utils;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;

namespace PelriRio.Print.Flow
{
    /// <summary>
    /// Print flow for channels from the SPP printer list, built on the shared BRAVATIXPrintFlow
    /// state (m_Channel, m_printWindow, m_bravatixTask, m_bOnTest).
    /// </summary>
    public class BRAVATIXPrintFlowSPP : BRAVATIXPrintFlow
    {
        /// <summary>
        /// Holds no state of its own; the window, task, print direction and test flag all go to the
        /// base flow.
        /// </summary>
        public BRAVATIXPrintFlowSPP(BRAVATIXPrintWindow wpfprogress, BRAVATIXPrintTask KMP, int m_printDirect, bool bTest = false) : base(wpfprogress, KMP, m_printDirect, bTest)
        {

        }
        /// <summary>
        /// Makes m_Channel the channel for the named printer. If the current channel already has
        /// that name and is connected, it is kept as is. If the name differs, the old connection is
        /// closed first. In every other case the entry is looked up again in BluePrinterList.
        /// </summary>
        public void ChangeSppPrinter(string m_printerName)
        {
            if (m_Channel != null)
            {             
                // The callback and status are reset before the name check, so even the
                // early-return reuse path starts with a new SppPrintCallback and cleared status.
                m_Channel.MCallback = new SppPrintCallback();
                m_Channel.ClearStatus();
                if (m_Channel.PrinterName.Equals(m_printerName))
                {
                    if (m_Channel.Connected)
                    {
                        m_printWindow.AddMsg(Clang.Get("SPP_CONNECTED"));
                        return;
                    }
                }
                else
                {
                    //关闭以前的连接
                    m_Channel.ClosePrinter();
                }
            }
            // MDoPrint is set here so that a channel taken from the shared list points back to
            // this flow, not to the flow that last used it.
            m_Channel = BRAVATIXChannelSpp.BluePrinterList[m_printerName];
            m_Channel.MDoPrint = this;

            m_Channel.MCallback = new SppPrintCallback();
            m_Channel.ClearStatus();
        }
        /// <summary>
        /// Without a window there is nowhere to log or show progress, so nothing is started.
        /// </summary>
        public override void StartPrint()
        {
            if (m_printWindow == null) {
                return;
            }
            string logstr  = Clang.Get("SPP_USEPRINTER") + m_bravatixTask.PrinterName;
            m_printWindow?.AddMsg(logstr);
            // Test mode does not use the printer list; it builds a standalone channel and opens it
            // with OpenPrinterTest.
            if (m_bOnTest)
            {
                m_Channel = new BRAVATIXChannelSpp()
                {
                    MDoPrint = this,
                    MCallback = new SppPrintCallback()
                };
                m_Channel.OpenPrinterTest();
            }
            else
            {
                ChangeSppPrinter(m_bravatixTask.PrinterName);
            }
            // Paper, density and speed come from the label on every start, so a reused channel
            // never keeps an earlier job's settings.
            m_Channel.GapType = m_bravatixTask.m_label.PaperType;
            m_Channel.GapSize = m_bravatixTask.m_label.PageGap;
            m_Channel.PrintDensity = m_bravatixTask.m_label.PrintDensity;
            m_Channel.PrintSpeed = m_bravatixTask.m_label.PrintSpeed;
            // Page counters are zeroed for the new job.
            m_Channel.PageNum255 = 0;
            m_Channel.PagePrintNum = 0;

            // The total is read once here and passed unchanged to every DoSend call.
            int totalPage = m_printWindow.PrintTotalPageNum;
            // Worker body. UI changes go through Dispatcher.Invoke because this code runs off the
            // UI thread.
            m_Channel.ThreadPrinting = new Thread(() =>
            {
                // First connect attempt. A failure is only logged here; the reconnect branch
                // inside the loop keeps retrying.
                if (!m_Channel.Connected)
                {
                    m_Channel.ClearStatus();
                    if (!m_Channel.OpenPrinter(false))
                    {
                        m_printWindow.AddMsg(Clang.Get("SPP_CONNECTFAIL"));
                    }
                }

                if (m_Channel.Connected)
                {
                    m_printWindow.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        m_printWindow.AddMsg(Clang.Get("SPP_CONNECTED") + m_Channel.PrinterName);
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                        m_printWindow.ChangePrinterStatus(m_Channel.status);
                    }));

                }
                else
                {
                    m_printWindow.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                        m_printWindow.ChangePrinterStatus((uint)PrinterState.Disconnect);
                    }));
                }


                ThreadPreparePrintPages threadPrepare = ThreadPreparePrintPages.GetInstance();

                m_printWindow.AddMsg(Clang.Get("SPP_STARTPRINT"));
                // Paper size is converted from millimetres to printer pixels.
                int pageWidth = UnitConvert.MM2PrintPX(m_bravatixTask.m_label.paperInfo.PaperWidth);
                int pageHeight = UnitConvert.MM2PrintPX(m_bravatixTask.m_label.paperInfo.PaperHeight);

                int printDirect = m_bravatixTask.m_label.printerInfo.PrintDirect;
                // Directions 1 and 3 swap the two sides. For example, 400 x 300 px is sent as 300
                // x 400.
                if (printDirect == 1 || printDirect == 3)
                {
                    int n = pageWidth;
                    pageWidth = pageHeight;
                    pageHeight = n;
                }
                try
                {
                    Clog.V("开始蓝牙打印");
                    BeanPage prtPage = null;
                    int cpCount = 0;
                    // check starts at 100 so that the first disconnected pass reconnects at once,
                    // because ++check gives 101, which is not below 10. After that it is set to 0,
                    // so nine one-second sleeps (check 1 to 9) come before the next try. Together
                    // with the one-second sleep after a failure, that means about one attempt
                    // every ten seconds.
                    int check = 100;
                    // Counts consecutive reconnect attempts for the message; reset to 0 after a
                    // successful connect.
                    int nConnectTry = 0;
                    // Makes the "no more pages" message appear once per idle spell instead of
                    // every second.
                    bool bLogNopage = false; //是否已经提示过没有了
                    // The loop ends only on termination, on a missing window, or when the window
                    // reaches W_FINISH, which SppPrintCallback.OnProgressFinishAll sets.
                    while (!_bTerminated  && m_printWindow != null && m_printWindow.WorkStatus != PrintWorkStatus.W_FINISH)
                    {
                        if (!m_Channel.Connected)
                        {
                            //检查连接
                            if(++check < 10)
                            {
                                Thread.Sleep(1000);
                                continue;
                            }
                            check = 0;
                            m_printWindow.Dispatcher.Invoke(new MethodInvoker(() => 
                            {
                                m_printWindow.ChangePrinterStatus(m_Channel.Connected ? m_Channel.status : (uint)PrinterState.Disconnect);
                                // nConnectTry is incremented inside the synchronous Invoke, so the
                                // shown number and the counter stay in step.
                                m_printWindow.AddMsg(string.Format(Clang.Get("SPP_TRYCONNECT"), ++nConnectTry) + m_Channel.PrinterName);
                            }));
                            if (m_Channel.OpenPrinter(false) && m_Channel.Connected)
                            {
                                nConnectTry = 0;
                                m_printWindow.Dispatcher.Invoke(new MethodInvoker(() =>
                                 {
                                     m_printWindow.ChangePrinterStatus(m_Channel.status);
                                     m_printWindow.AddMsg(Clang.Get("SPP_CONNECTED") + m_Channel.PrinterName);
                                 }));

                            }
                            else
                            {
                                m_printWindow.Dispatcher.Invoke(new MethodInvoker(() =>
                                {
                                    m_printWindow.AddMsg(Clang.Get("SPP_CONNECTFAIL"));
                                    m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                                    m_printWindow.ChangePrinterStatus((uint)PrinterState.Disconnect);
                                }));
                                Thread.Sleep(1000);
                                continue;
                            }
                        }
                        
                        // A pending cancel takes priority over sending pages on every pass.
                        if (m_Channel?.NeedCancelPrint()==true)
                        {
                            //发送取消命令
                            m_Channel?.SendCancelPrint();
                        }
                        else
                        {
                            // While the window is not in W_PRINT (for example paused or in
                            // trouble), the loop only waits.
                            if (m_printWindow.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }
                            // A new page is needed when none is held or when cpCount was reset to
                            // 0 after the last copy.
                            if (prtPage == null || cpCount == 0)
                            {
                                prtPage = null;
                                // A page is only requested while the preparer still holds pages or
                                // is still running. A null result then means the page is not ready
                                // yet, so the loop waits.
                                if (threadPrepare.HasPage() || threadPrepare.IsRunning())
                                {
                                    prtPage = threadPrepare.TakePage();
                                    if (prtPage == null)
                                    {
                                        BRAVATIXTask.Sleep(1000);
                                        continue;
                                    }
                                }
                                // The preparer is idle and empty. The loop keeps polling instead
                                // of exiting, because only W_FINISH or termination stops it.
                                if (prtPage == null)
                                {
                                    if(!bLogNopage)
                                    {
                                        bLogNopage = true;
                                        m_printWindow?.AddMsg(Clang.Get("SPP_NOMOREPAGE"));
                                    }
                                    BRAVATIXTask.Sleep(1000);
                                    continue;
                                }
                                bLogNopage = false;
                                // Shows the page about to print as the window's preview bitmap.
                                m_printWindow.Dispatcher.Invoke(new MethodInvoker(() =>
                                {
                                    m_printWindow.MCurPrintPageBmp = prtPage.m_bmp;
                                    m_printWindow.ImShowCurPageBitmap();
                                }));
                                // cpCount is the 1-based number of the copy to send next.
                                cpCount = 1;
                            }
                            // The status is checked again because it may have changed while
                            // waiting for the page or updating the preview.
                            if (m_printWindow.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }
                            m_printWindow.CurPrintPageNo = prtPage.pageNo;
                            if (cpCount <= m_bravatixTask.RealPageCopy)
                            {
                                // Gives a 1-based label number across all copies. With
                                // RealPageCopy 3, copy 1 of page 2 is (2-1)*3+1 = 4.
                                int labelIdx = (m_printWindow.CurPrintPageNo - 1) * m_bravatixTask.RealPageCopy + cpCount;
                                m_printWindow.SetRecordIdx(labelIdx, prtPage.RecordIdx);
                                    // On failure cpCount is left unchanged, so the same copy is
                                    // sent again after a second.
                                    if (!DoSend(m_bOnTest, labelIdx, prtPage, pageWidth, pageHeight, totalPage))
                                    {
                                        m_printWindow.AddMsg(Clang.Get("SPP_SENDFAIL"));
                                        BRAVATIXTask.Sleep(1000);
                                        continue;
                                    }
                                    // With RealPageCopy 2, cpCount goes 1, 2, then 3, which is
                                    // reset to 0 so the next pass takes a new page.
                                    if (++cpCount > m_bravatixTask.RealPageCopy)
                                    {
                                        cpCount = 0;
                                    }
                            }
                            else
                            {
                                // Reached when RealPageCopy is below 1. The page is dropped unsent
                                // and the next one is taken.
                                cpCount = 0;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the worker after closing the printer; the loop is not
                    // restarted.
                    m_Channel.ClosePrinter();
                    m_printWindow.AddMsg(Clang.Get("SPP_MSG") + ex.Message);
                }
            }
            );
            m_Channel.ThreadPrinting.Start();
        }
        /// <summary>
        /// 打印标签
        /// </summary>
        private bool DoSend(bool bTest, int labelIdx, BeanPage prtPage, int pageWidth, int pageHeight, int totalPage)
        {
            // Sends one label. In test mode it builds the command bytes on the UI thread, decodes
            // them back into a bitmap that is disposed at once, and marks the label done with
            // SetPrintOK. Otherwise the result comes from PrintLabel. Only the real path can
            // return false.
            m_printWindow.AddMsg(string.Format(Clang.Get("SPP_SENDPAGE"), m_printWindow.CurPrintPageNo, labelIdx, totalPage));
            m_Channel.TotalPageNum = totalPage;

            bool bSuccess = false;
            if (bTest)
            {
                // The one-second sleep stands in for the printer's send time.
                BRAVATIXTask.Sleep(1000);
                MethodInvoker mi;
                mi = new MethodInvoker(() =>
                {
                    List<byte> cmds = new List<byte>();
                    m_Channel.BuildLabelPrintSendData(0, m_Channel.m_DPI, prtPage.m_bmp, pageWidth, pageHeight, totalPage, labelIdx, cmds);
                    string xx = BRAVATIXString.ByteToHexStr(cmds.ToArray());

                    List<string> xx2;
                    System.Drawing.Bitmap bitmap = BRAVATIXBitmap.T20DataToBmp(cmds, prtPage.m_bmp.Width, prtPage.m_bmp.Height, out xx2);
                    bitmap?.Dispose();

                    m_Channel.SetPrintOK(totalPage, labelIdx);
                });

                m_printWindow.Dispatcher.Invoke(mi);
                bSuccess = true;
            }
            else
            {
                // A failure message includes the channel's printStatusStr and status, so the log
                // shows why the send failed.
                bSuccess = m_Channel.PrintLabel(prtPage, pageWidth, pageHeight, totalPage, labelIdx);
                if (m_printWindow != null)
                {
                    if (bSuccess)
                    {
                        m_printWindow.AddMsg(string.Format(Clang.Get("SPP_SENDSUCCESS"), labelIdx));
                    }
                    else {
                        m_printWindow.AddMsg(string.Format(Clang.Get("SPP_SENDTROUBLE"), labelIdx, m_Channel.printStatusStr, m_Channel.status));
                    }
                }

            }

            return bSuccess;
        }

        /// <summary>
        /// In test mode a cancel is only logged; otherwise the channel is asked to cancel.
        /// </summary>
        public override void CancelPrint()
        {
            m_printWindow.AddMsg(Clang.Get("SPP_CANCELPRINT"));
            if (!m_bOnTest)
            {
                m_Channel?.CancelPrinting();
            }

        }
        /// <summary>
        /// Only the channel status is cleared; the window's work status is left as it is.
        /// </summary>
        public override void ResumePrint()
        {
            m_printWindow.AddMsg(Clang.Get("SPP_RESUMEPRINT"));
            m_Channel?.ClearStatus();
        }
    }
    /// <summary>
    /// Callback given to SPP channels. The flow, status and progress events are only logged;
    /// errors, page completion, job completion and status replies also update the window.
    /// </summary>
    class SppPrintCallback : CPrintCallback
    {
        /// <summary>
        /// pBase is null-checked, but its m_Channel is not.
        /// </summary>
        public override void OnPrintFlowctrl(BRAVATIXPrintFlow pBase, PrintFlowctrl flowctrl, object obj)
        {
            string szMsg = "打印机";
            if (pBase != null && pBase.m_Channel.PrinterName != null)
            {
                szMsg += "【" + pBase.m_Channel.PrinterName + "】";
            }
            szMsg += "流控：" + flowctrl.ToString();
            if (obj != null)
            {
                szMsg += obj.ToString();
            }
            Clog.V(szMsg);
        }
        public override void OnPrinterStatus(BRAVATIXPrintFlow pdev, PrinterState status, object obj)
        {

            string szMsg = "打印机";
            if (pdev != null && pdev.m_Channel.PrinterName != null)
            {
                szMsg += "【" + pdev.m_Channel.PrinterName + "】";
            }
            szMsg += "状态：" + status.ToString();
            if (obj != null)
            {
                szMsg += obj.ToString();
            }
            Clog.V(szMsg);
        }
        /// <summary>
        /// The error and a "..." line go to AddMsgDelay, not through the dispatcher.
        /// </summary>
        public override void OnPrintError(BRAVATIXPrintFlow pBase, string msg)
        {
            Clog.V("SPP故障：" + msg);
            if (pBase.m_printWindow == null)
            {
                return;
            }
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            pwnd.AddMsgDelay(msg);
            pwnd.AddMsgDelay("...");
        }
        public override void OnPrintProgress(BRAVATIXPrintFlow pdev, PrintProgress progress, object obj)
        {
            string szMsg = "打印机";
            if (pdev != null && pdev.m_Channel.PrinterName != null)
            {
                szMsg += "【" + pdev.m_Channel.PrinterName + "】";
            }
            szMsg += "进度：" + progress.ToString();
            if (obj != null)
            {
                szMsg += obj.ToString();
            }
            Clog.V(szMsg);
        }
        /// <summary>
        /// Returns true when there is no window. It returns false while the window is still in
        /// W_INIT, refusing completion before printing has begun. Otherwise it sets W_FINISH on the
        /// UI thread, which ends the worker loop.
        /// </summary>
        public override bool OnProgressFinishAll(BRAVATIXPrintFlow pBase, bool bForece)
        {
            Clog.V("SPP完成全部");
            if (pBase.m_printWindow == null)
            {
                return true;
            }
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd.WorkStatus == PrintWorkStatus.W_INIT)
            {
                return false;
            }
            pwnd.Dispatcher.Invoke(() =>
            {
                pwnd.AddMsg(Clang.Get("SPP_PRINTFINISH"));
                pwnd.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
            });
            return true;
        }
        /// <summary>
        /// Page completion is ignored without a window or while it is in W_INIT; otherwise the
        /// window records the finished page.
        /// </summary>
        public override void OnProgressFinishPage(BRAVATIXPrintFlow pBase, int pageid)
        {
            Clog.V("SPP完成：" + pageid.ToString());
            if (pBase.m_printWindow == null)
            {
                return;
            }
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd.WorkStatus == PrintWorkStatus.W_INIT)
            {
                return;
            }
            pwnd.Dispatcher.Invoke(() =>
            {
                pwnd.SetFinishPageNo(pageid);
            });
        }
        /// <summary>
        /// No window null check is made here, unlike the other callbacks.
        /// </summary>
        public override void OnPrintRespond(BRAVATIXPrintFlow pBase, int rtype, string value)
        {
            Clog.V("SPP应答：" + rtype.ToString() + "->" + value);
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            pwnd.Dispatcher.Invoke(() =>
            {
                switch (rtype)
                {
                    case 2://打印机状态更改
                        try
                        {
                            // Reply type 2 carries a PrinterState name, parsed case-insensitively.
                            // Text that does not parse is silently ignored. The other listed types
                            // do nothing.
                            PrinterState st = (PrinterState)Enum.Parse(typeof(PrinterState), value, true);
                            pwnd.ChangePrinterStatus((uint)st);
                        }
                        catch
                        {
                        }
                        break;
                    case 1:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                        break;
                }
            });
        }
    }
}
