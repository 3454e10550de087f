/*
 * Drives label printing to a USB printer on a background thread and reports to the print window
 * m_frmProgress. StartChannel looks up the named printer, or makes a test channel, and copies the
 * label settings onto it. DoPrint computes the page size and wires the channel's page, finish,
 * status and error callbacks to the window. It then starts a worker thread that takes rendered
 * pages from the shared ThreadPreparePrintPages instance and sends each one RealPageCopy times
 * through DoSend. The loop ends when the window reaches W_FINISH, the window is gone, or
 * bTerminated is set; the page preparer is then stopped if it is still running. The loop has no
 * reconnect step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Model.Print;
using PelriRio.Utils;

using bp = WelviVia.gl.LangUse;
using MessageBox = System.Windows.MessageBox;

namespace PelriRio.Print
{
    /// <summary>
    /// USB打印机管理
    /// </summary>
    public class DoPrintByUSB : DoPrintBase
    {
        /// <summary>
        /// Passes everything to DoPrintBase; the channel is set up by StartChannel when DoPrint
        /// runs.
        /// </summary>
        public DoPrintByUSB(BRAVATIXPrintWindow parent, BRAVATIXPrintTask KMP, int printDirect, bool bTest = false) : base(parent, KMP, printDirect, bTest)
        {
        }

        /// <summary>
        /// Returns before the label settings below when in test mode, so none of them are set on
        /// the test channel.
        /// </summary>
        protected override void StartChannel()
        {
            if (m_bOnTest)
            {
                m_Channel = new BRAVATIXChannelUsb();
                m_Channel.OpenPrinterTest();
                return;
            }

            //随时切换打印机
            m_Channel = BRAVATIXChannelUsb.Get(m_KMP.PrinterName);
            // An unknown printer leaves m_Channel null after marking the job W_FINISH, and DoPrint
            // returns on that null.
            if (m_Channel == null)
            {
                // 无此打印机
                m_frmProgress?.AddMsg(bp.Get("USB_NOPRINTER"));
                m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                return;
            }
            // Opens the link only when it is not already connected; status is cleared in both
            // cases.
            if (!m_Channel.Connected)
                m_Channel.OpenPrinter(false);
            m_Channel.ClearStatus();

            m_Channel.GapType = m_KMP.m_label.PaperType;
            m_Channel.GapSize = m_KMP.m_label.PageGap;
            m_Channel.PrintDensity = m_KMP.m_label.PrintDensity;//打印度
            m_Channel.PrintSpeed = m_KMP.m_label.PrintSpeed; //打印速度

            m_Channel.PageNum255 = 0;
            m_Channel.PagePrintNum = 0;
        }

        public override void CancelPrint()
        {
            m_frmProgress.AddMsg(bp.Get("USB_CANCELPRINT"));
            // In test mode the cancel is only logged, never sent.
            if (m_bOnTest)
            {
                Clog.V("TEST:SEND CANCELPRINT");
                return;
            }

            m_Channel?.CancelPrinting();
        }

        public override void ResumePrint()
        {
            m_frmProgress.AddMsg(bp.Get("USB_RESUMEPRINT"));
            // Only clears the channel status; the worker loop resumes sending once the work status
            // is W_PRINT.
            m_Channel?.ClearStatus();
        }

        public override void DoPrint()
        {
            StartChannel();
            if (m_Channel == null)
                return;

            int totalPage = m_frmProgress.PrintTotalPageNum;
            // Page size in printer pixels. For directions 1 and 3 the two are swapped, so a label
            // 50 mm wide and 30 mm high is sent 30 mm wide and 50 mm high. The direction is the
            // constructor's m_printDirect.
            int pageWidth = UnitConvert.MM2PrintPX(m_KMP.m_label.paperInfo.PaperWidth);
            int pageHeight = UnitConvert.MM2PrintPX(m_KMP.m_label.paperInfo.PaperHeight);
            if (m_printDirect == 1 || m_printDirect == 3)
            {
                int tmp = pageWidth;
                pageWidth = pageHeight;
                pageHeight = tmp;
            }

            // Page and finish callbacks are ignored once the window is null or idle at W_NONE.
            // OnProgressFinishAll returns true with no window and false at W_NONE; otherwise it
            // switches to W_FINISH, which ends the worker loop.
            m_Channel.OnProgressFinishPage = (pageid) =>
            {
                Clog.V("USB完成：" + pageid.ToString());
                if (m_frmProgress == null)
                    return;
                if (m_frmProgress.WorkStatus == PrintWorkStatus.W_NONE)
                    return;
                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    m_frmProgress.SetFinishPageNo(pageid);
                });
            };

            m_Channel.OnProgressFinishAll = (force) =>
            {
                Clog.V("USB完成全部");
                if (m_frmProgress == null)
                    return true;
                if (m_frmProgress.WorkStatus == PrintWorkStatus.W_NONE)
                    return false;
                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    m_frmProgress.AddMsg(bp.Get("USB_PRINTFINISH"));
                    m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
                });
                return true;
            };

            // Only PRINTERR_RULERSTATUS replies are handled. Their text is parsed
            // case-insensitively as a PrinterState name or number, and values that do not parse
            // are dropped by the empty catch.
            m_Channel.OnPrintRespond = (rtype, value) =>
            {
                Clog.V("USB应答：" + rtype.ToString() + "->" + value);
                if (m_frmProgress == null)
                    return;

                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    switch (rtype)
                    {
                        case PelriRio.core.PrinterRespond.PRINTERR_RULERSTATUS:
                            {
                                try
                                {
                                    PrinterState ps = (PrinterState)Enum.Parse(typeof(PrinterState), value, true);
                                    m_frmProgress.ChangePrinterStatus((uint)ps);
                                }
                                catch
                                {
                                }
                                break;
                            }
                    }
                });
            };

            m_Channel.OnPrintError = (msg) =>
            {
                Clog.V("USB故障：" + msg);
                if (m_frmProgress == null)
                    return;
                // Errors are queued with AddMsgDelay, followed by a separate ellipsis line.
                m_frmProgress.AddMsgDelay(msg);
                m_frmProgress.AddMsgDelay("...");
            };

            m_Channel.ThreadPrinting = new Thread(() =>
            {
                ThreadPreparePrintPages tm_printpages = ThreadPreparePrintPages.GetInstance();

                m_frmProgress.AddMsg(bp.Get("USB_STARTPRINT"));
                BeanPage prtPage = null; //当前打印页
                int iRun = 0; //0 or 1

                // 自动打印状态反馈
                if (m_bOnTest || m_Channel.MPrinterType == PrinterType.T10)
                {
                    // Test channels and T10 printers are put in W_PRINT at once. For other types
                    // the loop idles until the work status is set to W_PRINT elsewhere.
                    m_frmProgress.ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                }

                try
                {
                    while (!bTerminated && m_frmProgress != null && m_frmProgress.WorkStatus != PrintWorkStatus.W_FINISH)
                    {
                        bool? bStopPrint = m_Channel?.NeedCancelPrint();
                        // A pending cancel is sent in place of any page, and the loop checks again
                        // without sleeping.
                        if (bStopPrint.Value)
                        {
                            m_Channel?.SendCancelPrint();
                        }
                        else
                        {
                            if (m_frmProgress.WorkStatus != PrintWorkStatus.W_PRINT)
                            {
                                BRAVATIXTask.Sleep(1000);
                                continue;
                            }
                            // A new page is taken when none is held or all copies of the held one
                            // are sent. A null TakePage while the preparer runs means the page is
                            // not ready yet. Unlike the Bluetooth loop, the no-more-pages message
                            // repeats every second while idle.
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
                                    m_frmProgress?.AddMsg(bp.Get("USB_NOMOREPAGE"));
                                    BRAVATIXTask.Sleep(1000);
                                    continue;
                                }
                                m_frmProgress.Dispatcher.Invoke(() =>
                                {
                                    m_frmProgress.MCurPrintPageBmp = prtPage.m_bmp;
                                    m_frmProgress.ImShowCurPageBitmap();
                                });

                                iRun = 1;
                            }

                            m_frmProgress.CurPrintPageNo = prtPage.pageNo;
                            if (iRun <= m_KMP.RealPageCopy)
                            {
                                // labelIdx numbers labels across the job. With RealPageCopy 2,
                                // page 3 copy 1 gives (3-1)*2+1 = 5. A failed send keeps iRun, so
                                // the same copy is retried after one second. Past the last copy
                                // iRun returns to 0 for the next page.
                                int labelIdx = (m_frmProgress.CurPrintPageNo - 1) * m_KMP.RealPageCopy + iRun;
                                m_frmProgress.SetRecordIdx(labelIdx, prtPage.RecordIdx);
                                if (!DoSend(m_bOnTest, labelIdx, prtPage, pageWidth, pageHeight, totalPage))
                                    BRAVATIXTask.Sleep(1000);
                                else if (++iRun > m_KMP.RealPageCopy)
                                    iRun = 0;
                            }
                            else
                                iRun = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception is only reported, and execution falls through to the clean-up
                    // below.
                    m_frmProgress?.AddMsg(e.Message);
                }

                // Runs however the loop ended: a still-running page preparer is stopped, the
                // window is told sending is over, and the finish message is shown.
                if (tm_printpages.IsRunning())
                    tm_printpages.StopPreparePrint();
                if (m_frmProgress != null)
                    m_frmProgress.bSendFinish = true;
                m_frmProgress?.AddMsg(bp.Get("USB_PRINTFINISH"));
            });

            // In test mode a separate thread reports printer status 0 after two seconds, calling
            // the window directly rather than through its dispatcher. With a real printer, a
            // status query is sent before the worker starts.
            if (m_bOnTest)
                new Thread(() =>
                {
                    Thread.Sleep(2000);
                    m_frmProgress.ChangePrinterStatus(0);
                }).Start();
            else
                m_Channel.QueryPrintingStatus(); // 发送查询打印状态命令

            m_Channel.ThreadPrinting.Start();
        }

        /// <summary>
        /// Returns whether the copy went out, and the loop retries the same copy on false.
        /// </summary>
        private bool DoSend(bool bTest, int labelIdx, BeanPage prtPage, int pageWidth, int pageHeight, int totalPage)
        {
            m_frmProgress.AddMsg(String.Format(bp.Get("USB_SENDPAGE"), m_frmProgress.CurPrintPageNo, labelIdx, totalPage));
            m_Channel.TotalPageNum = totalPage;

            if (bTest)
            {
                BRAVATIXTask.Sleep(1000);
                m_frmProgress.Dispatcher.Invoke(() =>
                {
                    List<byte> data = new List<byte>();
                    // Compression is turned on before the data is built, and the decoded bitmap is
                    // saved as t20img_z.png; SetPrintOK then marks the label done without calling
                    // PrintLabel.
                    m_Channel.m_COMPRESS = true;
                    m_Channel.BuildLabelPrintSendData(0, m_Channel.m_DPI, prtPage.m_bmp, pageWidth, pageHeight, totalPage, labelIdx, data);
                    BRAVATIXString.ByteToHexStr(data.ToArray());

                    var bmp = BRAVATIXBitmap.T20DataToBmp(data, prtPage.m_bmp.Width, prtPage.m_bmp.Height);
                    BRAVATIXFile.SaveBitmapToTempFile("t20img_z.png", bmp);

                    m_Channel.SetPrintOK(totalPage, labelIdx);
                });

                return true;
            }

            // Times the PrintLabel call with a BRAVATIXClock.
            BRAVATIXClock clock = new BRAVATIXClock();
            bool bRet = m_Channel.PrintLabel(prtPage, pageWidth, pageHeight, totalPage, labelIdx);
            clock.Step();
            if (m_frmProgress != null)
            {
                if (bRet)
                    m_frmProgress.AddMsg(String.Format(bp.Get("USB_SENDSUCCESS"), labelIdx));
                else
                    m_frmProgress.AddMsg(String.Format(bp.Get("USB_SENDTROUBLE"), labelIdx, m_Channel.printStatusStr, m_Channel.status));
            }
            return bRet;
        }
    }
}
