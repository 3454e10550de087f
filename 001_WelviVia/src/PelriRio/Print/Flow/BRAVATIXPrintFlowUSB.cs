/*
 * Runs one label print job through a USB channel found by printer name, or through a test channel
 * whose printer type comes from LorviriaConfig.gl_PrinterType. StartPrint calls StartChannel to
 * set up m_Channel and then starts a worker thread in the channel's ThreadPrinting. That thread
 * takes pages from the shared ThreadPreparePrintPages instance and sends each page once per copy
 * through DoSend. Unlike the SPP flow, the worker has no reconnect step, and it stops the page
 * preparer when its loop ends. UsbPrintCallback logs channel events and moves the window to
 * W_FINISH when the job completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace PelriRio.Print.Flow
{
    /// <summary>
    /// Print flow for USB channels, built on the shared BRAVATIXPrintFlow state.
    /// </summary>
    public class BRAVATIXPrintFlowUSB : BRAVATIXPrintFlow
    {
        /// <summary>
        /// All arguments go to the base flow; printDirect later decides whether width and height
        /// are swapped.
        /// </summary>
        public BRAVATIXPrintFlowUSB(BRAVATIXPrintWindow printwindow, BRAVATIXPrintTask printTask,int printDirect, bool bTest = false) : base(printwindow, printTask, printDirect,bTest)
        {
        }
        /// <summary>
        /// Sets up m_Channel. On return it is either ready or null; StartPrint treats null as
        /// "nothing to print".
        /// </summary>
        protected override void StartChannel()
        {
            if (m_bOnTest)
            {
                // Printer type: gl_PrinterType 1 gives T10, 2 gives KP100, 3 gives DPrinter, and
                // any other value gives T20. In this branch the gap, density and speed settings
                // are not copied.
                m_Channel = new BRAVATIXChannelUsb()
                {
                    MUsePrinterType = LorviriaConfig.gl_PrinterType switch
                    {
                        1 => PrinterType.T10,
                        2 => PrinterType.KP100,
                        3 => PrinterType.DPrinter,
                        _ => PrinterType.T20,
                    },
                    MDoPrint = this,
                    MCallback = new UsbPrintCallback()
                };
                m_Channel.OpenPrinterTest();
            }
            else
            {
                // When no channel has this name, the window is set to W_FINISH and m_Channel stays
                // null.
                m_Channel = BRAVATIXChannelUsb.Get(m_bravatixTask.PrinterName);
                if(m_Channel == null)
                {
                    m_printWindow?.AddMsg(Clang.Get("USB_NOPRINTER"));
                    m_printWindow?.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                    return;
                }
                m_Channel.MDoPrint = this;
                m_Channel.MCallback = new UsbPrintCallback();
                if(!m_Channel.Connected)
                {
                    // The result of OpenPrinter is not checked; a failed open only shows up later
                    // as send failures.
                    m_Channel.OpenPrinter(false);
                }

                m_Channel.ClearStatus();

                // Settings come from the task itself, not from its label as in the SPP flow.
                m_Channel.GapType = m_bravatixTask.GapType;
                m_Channel.GapSize = m_bravatixTask.PageGap;
                m_Channel.PrintDensity = m_bravatixTask.PrintDensity;
                m_Channel.PrintSpeed = m_bravatixTask.PrintSpeed;
                m_Channel.PageNum255 = 0;
                m_Channel.PagePrintNum = 0;
            }
        }
        /// <summary>
        /// 启动打印进程
        /// </summary>
        public override void StartPrint()
        {
            // StartChannel must run first; it may leave m_Channel null, for example when the
            // printer is not found.
            StartChannel();
            if (m_Channel == null)
            {
                return;
            }
            m_printWindow?.AddMsg(m_Channel.MUsePrinterType.ToString());

            // The total comes from the task's RealPageTotal, not from the window.
            int totalPage = m_bravatixTask.RealPageTotal;

            int pageWidth = UnitConvert.MM2PrintPX(m_bravatixTask.PaperWidth);
            int pageHeight = UnitConvert.MM2PrintPX(m_bravatixTask.PaperHeight);

            // Directions 1 and 3 swap width and height, for example 400 x 300 px becomes 300 x
            // 400.
            if (m_printDirect == 1 || m_printDirect == 3)
            {
                int n = pageWidth;
                pageWidth = pageHeight;
                pageHeight = n;
            }



            m_Channel.ThreadPrinting = new Thread(() =>
            {
                ThreadPreparePrintPages threadPrepare = ThreadPreparePrintPages.GetInstance();
                m_printWindow.AddMsg(Clang.Get("USB_STARTPRINT"));

                BeanPage prtPage = null; //当前在打印的页面
                int cpCount = 0;
                // Test runs and T10 printers start in W_PRINT at once. Otherwise the loop idles
                // until the window is put into W_PRINT.
                if (m_bOnTest || m_Channel.MUsePrinterType == PrinterType.T10)
                {
                    m_printWindow.ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                }

                try
                {
                    while (!Terminated() && m_printWindow != null && m_printWindow.WorkStatus != PrintWorkStatus.W_FINISH)
                    {
                        if (m_Channel?.NeedCancelPrint() == true)
                        {
                            //发送取消命令
                            m_Channel?.SendCancelPrint();
                        }
                        else
                        {
                            if (m_printWindow.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }
                            // A new page is needed when none is held or when every copy of the
                            // current page has been sent.
                            if (prtPage == null || cpCount == 0)
                            {
                                prtPage = null;
                                // A null page while the preparer still holds pages or is running
                                // means the page is not ready yet, so the loop waits.
                                if (threadPrepare.HasPage() || threadPrepare.IsRunning())
                                {
                                    prtPage = threadPrepare.TakePage();
                                    if (prtPage == null)
                                    {
                                        BRAVATIXTask.Sleep(1000);
                                        continue;
                                    }
                                }
                                if (prtPage == null)
                                {
                                    // This message repeats on every idle pass once the preparer
                                    // has nothing left.
                                    m_printWindow?.AddMsg(Clang.Get("USB_NOMOREPAGE"));
                                    BRAVATIXTask.Sleep(1000);
                                    continue;
                                }
                                m_printWindow.Dispatcher.Invoke(() =>
                                {
                                    m_printWindow.MCurPrintPageBmp = prtPage.m_bmp;
                                    m_printWindow.ImShowCurPageBitmap();
                                });
                                cpCount = 1;

                            }
                            m_printWindow.CurPrintPageNo = prtPage.pageNo;
                            if (cpCount <= m_bravatixTask.RealPageCopy)
                            {
                                // 1-based label number across copies. With RealPageCopy 2, copy 2
                                // of page 3 is (3-1)*2+2 = 6.
                                int labelIdx = (m_printWindow.CurPrintPageNo - 1) * m_bravatixTask.RealPageCopy + cpCount;
                                m_printWindow.SetRecordIdx(labelIdx, prtPage.RecordIdx);
                                // A failed send keeps cpCount, so the same copy is sent again
                                // after a second.
                                if (!DoSend(m_bOnTest, labelIdx, prtPage, pageWidth, pageHeight, totalPage))
                                {
                                    BRAVATIXTask.Sleep(1000);
                                    continue;
                                }
                                // After the last copy cpCount goes back to 0, so the next pass
                                // takes a new page.
                                if (++cpCount > m_bravatixTask.RealPageCopy)
                                {
                                    cpCount = 0;
                                }
                            }
                            else
                            {
                                // With RealPageCopy below 1, the page is dropped unsent.
                                cpCount = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is only logged; the code below still runs.
                    m_printWindow?.AddMsg(ex.Message);
                }
                // Stops the preparer once the loop has ended, so it does not keep building pages
                // for a job that is over.
                if (threadPrepare.IsRunning())
                {
                    threadPrepare.StopPreparePrint();
                }
                m_printWindow?.AddMsg(Clang.Get("USB_PRINTFINISH"));

            }
            );
            // Test mode reports IsOK after two seconds on a separate thread. Real mode asks the
            // channel for its status before the worker starts.
            if (m_bOnTest)
            {
                (new Thread(() =>
                {
                    Thread.Sleep(2000);
                    m_printWindow.ChangePrinterStatus((uint)PrinterState.IsOK);
                })).Start();
            }
            else
            {
                m_Channel.QueryPrintingStatus();
            }
            m_Channel.ThreadPrinting.Start();
        }
        /// <summary>
        /// 发送打印
        /// </summary>
        private bool DoSend(bool bTest,int labelIdx, BeanPage prtPage, int pageWidth, int pageHeight, int totalPage)
        {
            // Sends one label. In test mode the command bytes are built on the UI thread with
            // compression on, decoded into a bitmap saved as a temp file, and the label is marked
            // done. Otherwise PrintLabel decides the result. Only the real path can return false.
            m_printWindow.AddMsg(string.Format(Clang.Get("USB_SENDPAGE"), m_printWindow.CurPrintPageNo, labelIdx, totalPage));
            m_Channel.TotalPageNum = totalPage;

            bool bSuccess = false;
            if (bTest)
            {
                BRAVATIXTask.Sleep(1000);
                MethodInvoker mi;
                mi = new MethodInvoker(() =>
                {
                    List<byte> cmds = new List<byte>();
                    // Compression is switched on for the channel before building, and it stays on
                    // afterwards.
                    m_Channel.m_COMPRESS = true;
                    m_Channel.BuildLabelPrintSendData(0, m_Channel.m_DPI, prtPage.m_bmp, pageWidth, pageHeight, totalPage, labelIdx, cmds);
                    string xx = BRAVATIXString.ByteToHexStr(cmds.ToArray());

                    List<string> xx2;
                    using System.Drawing.Bitmap bitmap = BRAVATIXBitmap.T20DataToBmp(cmds, prtPage.m_bmp.Width, prtPage.m_bmp.Height, out xx2);


                    // The decoded image goes to the temp file t20img_z.png, so the encoded output
                    // can be checked by eye.
                    BRAVATIXFile.SaveBitmapToTempFile("t20img_z.png", bitmap);
                    m_Channel.SetPrintOK(totalPage, labelIdx);
                });

                m_printWindow.Dispatcher.Invoke(mi);
                bSuccess = true;
            }
            else
            {

                BRAVATIXClock cl = new BRAVATIXClock();
                bSuccess = m_Channel.PrintLabel(prtPage,pageWidth,pageHeight,totalPage,labelIdx);
                cl.Step();
                if (m_printWindow != null)
                {
                    if (bSuccess)
                    {
                        m_printWindow.AddMsg(string.Format(Clang.Get("USB_SENDSUCCESS"), labelIdx));
                    }
                    else
                    {
                        // The failure message includes the channel's printStatusStr and status.
                        m_printWindow.AddMsg(string.Format(Clang.Get("USB_SENDTROUBLE"), labelIdx, m_Channel.printStatusStr, m_Channel.status));
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// In test mode the cancel only goes to the debug log; otherwise the channel is asked to
        /// cancel.
        /// </summary>
        public override void CancelPrint()
        {
            m_printWindow?.AddMsg(Clang.Get("USB_CANCELPRINT"));
            if (m_bOnTest)
            {
                Clog.V("TEST:SEND CANCELPRINT");
            }
            else
            {
                m_Channel?.CancelPrinting();
            }
        }
        /// <summary>
        /// Clears the channel status only; the window's work status is not changed.
        /// </summary>
        public override void ResumePrint()
        {
            m_printWindow?.AddMsg(Clang.Get("USB_RESUMEPRINT"));
            m_Channel?.ClearStatus();
        }

    }
    /// <summary>
    /// Usb
    /// </summary>

    class UsbPrintCallback : CPrintCallback
    {
        /// <summary>
        /// USB callback. The flow, status and progress events are only logged; the error, page,
        /// completion and reply handlers also update the window. pBase is null-checked here, but
        /// its m_Channel is not.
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
        /// Writes two log lines, then queues the message and a "..." line on the window through
        /// AddMsgDelay.
        /// </summary>
        public override void OnPrintError(BRAVATIXPrintFlow pBase, string msg)
        {
            Clog.V("USB错误");
            if (pBase.m_printWindow == null)
            {
                return;
            }
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            Clog.V("USB故障：" + msg);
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
        /// Returns true with no window and false while the window is still in W_INIT. Otherwise it
        /// sets W_FINISH on the UI thread, which ends the worker loop.
        /// </summary>
        public override bool OnProgressFinishAll(BRAVATIXPrintFlow pBase, bool bForece)
        {
            Clog.V("USB完成全部");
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
                pwnd.AddMsg(Clang.Get("USB_PRINTFINISH"));
                pwnd.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
            });
            return true;
        }
        /// <summary>
        /// Skipped without a window or while in W_INIT; otherwise the finished page number is
        /// passed to the window.
        /// </summary>
        public override void OnProgressFinishPage(BRAVATIXPrintFlow pBase, int pageid)
        {
            Clog.V("USB完成：" + pageid.ToString());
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
        /// The window is used without a null check. Reply type 2 is parsed as a PrinterState name,
        /// ignoring case, and values that do not parse are dropped. The other listed types do
        /// nothing.
        /// </summary>
        public override void OnPrintRespond(BRAVATIXPrintFlow pBase, int rtype, string value)
        {
            Clog.V("USB应答：" + rtype.ToString() + "->" + value);
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            pwnd.Dispatcher.Invoke(() =>
            {
                switch (rtype)
                {
                    case 2://打印机状态更改
                        try
                        {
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
