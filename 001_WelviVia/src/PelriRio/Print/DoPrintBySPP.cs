/*
 * Drives label printing to a Bluetooth SPP channel on a background thread and reports progress to
 * the print window m_frmProgress. DoPrint picks or reuses a channel through ChangeSppPrinter, or
 * makes a test channel, and copies the label's gap, density and speed settings onto it. It also
 * wires channel callbacks that pass page completion, finish, error and status replies back to the
 * window, mostly through its dispatcher. The worker thread loops until the window reaches
 * W_FINISH, the window is gone, or bTerminated is set. Inside the loop it reconnects when the link
 * drops, takes rendered pages from the shared ThreadPreparePrintPages instance, and sends each
 * page RealPageCopy times through DoSend. CancelPrint and ResumePrint act on the same shared
 * m_Channel while that thread runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Utils;

using bp = WelviVia.gl.LangUse;

namespace PelriRio.Print
{
    /// <summary>
    /// 蓝牙
    /// </summary>
    public class DoPrintBySPP : DoPrintBase
    {
        /// <summary>
        /// Passes everything to DoPrintBase; the channel itself is chosen later, in DoPrint.
        /// </summary>
        public DoPrintBySPP(BRAVATIXPrintWindow wpfprogress, BRAVATIXPrintTask KMP, int m_printDirect, bool bTest = false) : base(wpfprogress, KMP, m_printDirect, bTest)
        {
        }

        /// <summary>
        /// Makes m_Channel point at the named Bluetooth printer. A channel for the same name that
        /// is still connected is kept and only reported. A channel for another name is closed
        /// first. In every other case, including a same-name channel whose link has dropped, the
        /// channel is taken again from BluePrinterList by name and its status cleared, so the job
        /// always starts from a cleared status.
        /// </summary>
        public void ChangeSppPrinter(string m_printerName)
        {
            if (m_Channel != null)
            {
                // Cleared even when the current channel ends up being kept, so status left over
                // from earlier use does not carry into this job.
                m_Channel.ClearStatus();
                if (m_Channel.PrinterName.Equals(m_printerName))
                {
                    if (m_Channel.Connected)
                    {
                        m_frmProgress.AddMsg(bp.Get("SPP_CONNECTED"));
                        return;
                    }
                }
                else
                    m_Channel.ClosePrinter();
            }

            m_Channel = BRAVATIXChannelSpp.BluePrinterList[m_printerName];
            m_Channel.ClearStatus();
        }

        /// <summary>
        /// Returns at once without a progress window, because every later step reports to it.
        /// Otherwise it sets up the channel and callbacks, then starts ThreadPrinting and returns
        /// before any page is sent.
        /// </summary>
        public override void DoPrint()
        {
            if (m_frmProgress == null)
                return;

            string comment = bp.Get("SPP_USEPRINTER") + m_KMP.PrinterName;
            m_frmProgress.AddMsg(comment);

            // Test mode uses a fresh channel opened with OpenPrinterTest instead of a listed
            // printer; DoSend and CancelPrint also branch on m_bOnTest.
            if (m_bOnTest)
            {
                m_Channel = new BRAVATIXChannelSpp();
                m_Channel.OpenPrinterTest();
            }
            else
            {
                ChangeSppPrinter(m_KMP.PrinterName);
            }

            // Copied onto the channel before the thread starts, so every page of this job goes out
            // with the label's paper and quality settings.
            m_Channel.GapType = m_KMP.m_label.PaperType;
            m_Channel.GapSize = m_KMP.m_label.PageGap;
            m_Channel.PrintDensity = m_KMP.m_label.PrintDensity;//打印度
            m_Channel.PrintSpeed = m_KMP.m_label.PrintSpeed; //打印速度

            m_Channel.PageNum255 = 0;
            m_Channel.PagePrintNum = 0;
            // Read once here and passed to every DoSend call as the job's total page count.
            int totalPage = m_frmProgress.PrintTotalPageNum;

            //完成单页
            m_Channel.OnProgressFinishPage = (pageid) =>
            {
                // The page-finished callback is ignored once the window is null or idle at W_NONE;
                // otherwise SetFinishPageNo runs through the window's dispatcher.
                Clog.V("SPP完成：" + pageid.ToString());
                if (m_frmProgress == null)
                    return;
                if (m_frmProgress.WorkStatus == PrintWorkStatus.W_NONE)
                    return;
                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    m_frmProgress.SetFinishPageNo(pageid);
                });
            };

            // Returns true when the window is already gone and false while it is at W_NONE.
            // Otherwise it reports completion, switches to W_FINISH, which also ends the worker
            // loop, and returns true.
            m_Channel.OnProgressFinishAll = (bForce) =>
            {
                Clog.V("SPP完成全部");
                if (m_frmProgress == null)
                    return true;
                if (m_frmProgress.WorkStatus == PrintWorkStatus.W_NONE)
                    return false;
                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    m_frmProgress.AddMsg(bp.Get("SPP_PRINTFINISH"));
                    m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                });
                return true;
            };

            m_Channel.OnPrintError = (msg) =>
            {
                // Appended straight to the window, not through its dispatcher, and dropped if the
                // window is null.
                m_frmProgress?.AddMsg(bp.Get("SPP_MSG") + msg);
            };

            m_Channel.OnPrintRespond = (rid, value) =>
            {
                m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                {
                    Clog.V("打印应答：" + rid.ToString() + "->" + value);
                    // Only PRINTERR_RULERSTATUS replies are acted on; other reply types fall
                    // through the switch.
                    switch (rid)
                    {
                        case PelriRio.core.PrinterRespond.PRINTERR_RULERSTATUS:
                            {
                                try
                                {
                                    // The reply text is parsed case-insensitively as a
                                    // PrinterState name or number and passed on as a uint; text
                                    // that does not parse is dropped by the empty catch.
                                    PrinterState ps = (PrinterState)Enum.Parse(typeof(PrinterState), value, true);
                                    m_frmProgress.ChangePrinterStatus((uint)ps);
                                }
                                catch
                                {
                                }
                                break;
                            }
                    }
                }), null);
            };

            m_Channel.ThreadPrinting = new Thread(() =>
            {
                // The first connection attempt reports W_PRINT and the live status on success, or
                // W_TROUBLE with status 1024 on failure; after a failure the loop below keeps
                // retrying.
                if (!m_Channel.Connected)
                {
                    m_Channel.ClearStatus();
                    if (!m_Channel.OpenPrinter(false))
                        m_frmProgress.AddMsg(bp.Get("SPP_CONNECTFAIL"));
                }

                if (m_Channel.Connected)
                {
                    m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        m_frmProgress.AddMsg(bp.Get("SPP_CONNECTED") + m_Channel.PrinterName);
                        m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                        m_frmProgress.ChangePrinterStatus(m_Channel.status);
                    }), null);
                }
                else
                {
                    m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                        m_frmProgress.ChangePrinterStatus(1024);
                    }), null);
                }

                ThreadPreparePrintPages tm_printpages = ThreadPreparePrintPages.GetInstance();

                m_frmProgress.AddMsg(bp.Get("SPP_STARTPRINT"));

                // Page size in printer pixels from the label's millimetre size. For PrintDirect 1
                // or 3 the two are swapped, so a label 40 mm wide and 60 mm high is sent 60 mm
                // wide and 40 mm high. The direction comes from the label's printerInfo, not the
                // m_printDirect passed to the constructor.
                int pageWidth = UnitConvert.MM2PrintPX(m_KMP.m_label.paperInfo.PaperWidth);
                int pageHeight = UnitConvert.MM2PrintPX(m_KMP.m_label.paperInfo.PaperHeight);
                int direct = m_KMP.m_label.printerInfo.PrintDirect;
                if (direct == 1 || direct == 3)
                {
                    //蓝牙始终横向打印
                    int tmp = pageWidth;
                    pageWidth = pageHeight;
                    pageHeight = tmp;
                }

                try
                {
                    Clog.V("开始蓝牙打印");
                    BeanPage prtPage = null;
                    int iRun = 0;

                    // Starting at 100 makes the first pass with a dropped link reconnect at once.
                    // After each attempt the counter is reset to 0, and the loop then sleeps one
                    // second per pass until it reaches 10, so later attempts come about ten
                    // seconds apart.
                    int s10secs = 100;
                    // Numbers the reconnect attempts in the message and is reset after a
                    // successful connection.
                    int nConnectTry = 0;
                    // Keeps the no-more-pages message from repeating every second while the loop
                    // idles.
                    bool bMsgNoPage = false;
                    // Runs until the job is terminated, the window goes away, or
                    // OnProgressFinishAll sets W_FINISH; running out of pages alone does not end
                    // it.
                    while (!bTerminated && m_frmProgress != null && m_frmProgress.WorkStatus != PrintWorkStatus.W_FINISH)
                    {
                        if (!m_Channel.Connected)
                        {
                            ++s10secs;
                            if (s10secs < 10)
                            {
                                Thread.Sleep(1000);
                                continue;
                            }

                            s10secs = 0;
                            m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                            {
                                m_frmProgress.ChangePrinterStatus(m_Channel.Connected ? m_Channel.status : 1024);
                                m_frmProgress.AddMsg(String.Format(bp.Get("SPP_TRYCONNECT"), ++nConnectTry) + m_Channel.PrinterName);
                            }), null);
                            // A failed reconnect marks the job W_TROUBLE and waits one second; the
                            // next attempt then follows the ten-pass countdown.
                            if (!m_Channel.OpenPrinter(false) || !m_Channel.Connected)
                            {
                                m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                                {
                                    m_frmProgress.AddMsg(bp.Get("SPP_CONNECTFAIL"));
                                    m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                                    m_frmProgress.ChangePrinterStatus(1024);
                                }), null);
                                Thread.Sleep(1000);
                                continue;
                            }
                            nConnectTry = 0;
                            m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                            {
                                m_frmProgress.ChangePrinterStatus(m_Channel.status);
                                m_frmProgress.AddMsg(bp.Get("SPP_CONNECTED") + m_Channel.PrinterName);
                            }), null);
                        }

                        // A pending cancel is sent in place of any page, and the loop checks again
                        // on its next pass without sleeping.
                        bool? bStopPrint = m_Channel?.NeedCancelPrint();
                        if (bStopPrint.Value)
                        {
                            m_Channel?.SendCancelPrint();
                        }
                        else
                        {
                            // Paused, troubled or not-yet-started jobs idle here one second at a
                            // time until the window is back at W_PRINT.
                            if (m_frmProgress.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }

                            // A new page is taken only when none is held or when all copies of the
                            // held one are sent and iRun is back to 0. TakePage can return null
                            // while the preparer is still running, meaning the next page is not
                            // ready, so the loop waits and retries. With nothing queued and the
                            // preparer stopped, the message is shown once and the loop idles.
                            if (prtPage == null || iRun == 0)
                            {
                                prtPage = null;
                                if (tm_printpages.HasPage() || tm_printpages.IsRunning())
                                {
                                    prtPage = tm_printpages.TakePage();
                                    if (prtPage == null)
                                    {
                                        BRAVATIXTask.Sleep(1000);
                                        continue;
                                    }
                                }
                                if (prtPage == null)
                                {
                                    if (!bMsgNoPage)
                                    {
                                        bMsgNoPage = true;
                                        m_frmProgress?.AddMsg(bp.Get("SPP_NOMOREPAGE"));
                                    }
                                    BRAVATIXTask.Sleep(1000);
                                    continue;
                                }
                                bMsgNoPage = false;

                                // Shows the page as the current preview on the UI thread before
                                // its first copy is sent.
                                m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                                {
                                    m_frmProgress.MCurPrintPageBmp = prtPage.m_bmp;
                                    m_frmProgress.ImShowCurPageBitmap();
                                }), null);

                                iRun = 1;
                            }

                            // Checked again because the work status can change while a page is
                            // being fetched and shown.
                            if (m_frmProgress.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }

                            // iRun is the 1-based copy number of the held page, and labelIdx
                            // numbers labels across the whole job. With RealPageCopy 3, page 2
                            // copy 2 gives (2-1)*3+2 = 5. A failed send leaves iRun unchanged, so
                            // the same copy is retried after a second. Past the last copy iRun
                            // returns to 0 and the next page is fetched. If RealPageCopy is below
                            // 1, the page is dropped without sending.
                            m_frmProgress.CurPrintPageNo = prtPage.pageNo;
                            if (iRun <= m_KMP.RealPageCopy)
                            {
                                int labelIdx = (m_frmProgress.CurPrintPageNo - 1) * m_KMP.RealPageCopy + iRun;
                                m_frmProgress.SetRecordIdx(labelIdx, prtPage.RecordIdx);
                                if (!DoSend(m_bOnTest, labelIdx, prtPage, pageWidth, pageHeight, totalPage))
                                {
                                    m_frmProgress.AddMsg(bp.Get("SPP_SENDFAIL"));
                                    BRAVATIXTask.Sleep(1000);
                                }
                                else if (++iRun > m_KMP.RealPageCopy)
                                    iRun = 0;
                            }
                            else
                                iRun = 0;
                        }
                    }
                }
                catch (Exception ee)
                {
                    // Any exception ends the loop for good: the printer link is closed and the
                    // message reported.
                    m_Channel.ClosePrinter();
                    m_frmProgress?.AddMsg(bp.Get("SPP_MSG") + ee.Message);
                }

                // The field is read once into a local, so the null check and the assignment see
                // the same window; bSendFinish is set however the loop ended.
                var frmProgress = m_frmProgress;
                if (frmProgress != null)
                    frmProgress.bSendFinish = true;
            });

            m_Channel.ThreadPrinting.Start();
        }

        /// <summary>
        /// Sends one copy of a page and returns whether it went out; DoPrint retries the same copy
        /// when this returns false.
        /// </summary>
        private bool DoSend(bool bTest, int labelIdx, BeanPage prtPage, int pageWidth, int pageHeight, int totalPage)
        {
            m_frmProgress.AddMsg(String.Format(bp.Get("SPP_SENDPAGE"), m_frmProgress.CurPrintPageNo, labelIdx, totalPage));

            m_Channel.TotalPageNum = totalPage;

            // The test branch never calls PrintLabel. It builds the encoded label data on the UI
            // thread, turns it into hex text and back into a bitmap, and marks the label done
            // through SetPrintOK, always returning true.
            if (bTest)
            {
                BRAVATIXTask.Sleep(1000);
                m_frmProgress.Dispatcher.Invoke(new MethodInvoker(() =>
                {
                    List<byte> data = new List<byte>();
                    m_Channel.BuildLabelPrintSendData(0, m_Channel.m_DPI, prtPage.m_bmp, pageWidth, pageHeight, totalPage, labelIdx, data);
                    BRAVATIXString.ByteToHexStr(data.ToArray());

                    var bmp = BRAVATIXBitmap.T20DataToBmp(data, prtPage.m_bmp.Width, prtPage.m_bmp.Height);

                    m_Channel.SetPrintOK(totalPage, labelIdx);
                }));

                return true;
            }

            // On failure the message includes the channel's printStatusStr and status.
            bool bRet = m_Channel.PrintLabel(prtPage, pageWidth, pageHeight, totalPage, labelIdx);
            if (m_frmProgress != null)
            {
                if (bRet)
                    m_frmProgress.AddMsg(String.Format(bp.Get("SPP_SENDSUCCESS"), labelIdx));
                else
                    m_frmProgress.AddMsg(String.Format(bp.Get("SPP_SENDTROUBLE"), labelIdx, m_Channel.printStatusStr, m_Channel.status));
            }
            return bRet;
        }

        public override void CancelPrint()
        {
            m_frmProgress.AddMsg(bp.Get("SPP_CANCELPRINT"));
            // In test mode only the message is shown.
            if (!m_bOnTest)
                m_Channel?.CancelPrinting();
        }

        public override void ResumePrint()
        {
            m_frmProgress.AddMsg(bp.Get("SPP_RESUMEPRINT"));
            // Only clears the channel status; the worker loop sends again once the window's work
            // status is W_PRINT.
            m_Channel?.ClearStatus();
        }
    }
}
