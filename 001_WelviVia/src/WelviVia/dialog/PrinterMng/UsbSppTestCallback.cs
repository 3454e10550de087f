/*
 * Print-flow callback that sends USB/SPP print events to the BRAVATIXPrintWindow attached to the
 * flow. Errors, finished pages, the finished job and printer responses update that window.
 * Flow-control, status and progress events are only written to the log with Clog.V. The finish
 * callbacks do nothing to the window once its WorkStatus has gone back to W_INIT.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Print;
using PelriRio.Print.Flow;
using PelriRio.Utils;
using PelriRio.net;
using PelriRio.core;

namespace WelviVia.dialog.PrinterMng
{
    /**
     * USB&SPP打印机回调事件
     */
    class UsbSppTestCallback:CPrintCallback
    {
        /// <summary>
        /// pBase is dereferenced without a check, so it must not be null here; with no window
        /// attached the error is dropped.
        /// </summary>
        public override void OnPrintError(BRAVATIXPrintFlow pBase, string msg)
        {
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd == null)
            {
                return;
            }
            pwnd.AddMsg(gl.LangUse.Get("SPP_MSG") + msg);
        }

        public override void OnPrintFlowctrl(BRAVATIXPrintFlow pBase, PrintFlowctrl flowctrl, object obj)
        {
            // Builds e.g. "打印机【P1】流控：X" followed by obj's text; pBase may be null, but m_Channel
            // is assumed non-null whenever pBase is set.
            string msg = "打印机";
            if (pBase!=null && pBase.m_Channel.PrinterName != null)
            {
                msg += "【" + pBase.m_Channel.PrinterName + "】" ;
            }
            msg += "流控：" + flowctrl.ToString();
            if (null != obj)
            {
                msg += obj.ToString();
            }
            Clog.V(msg);
        }

        public override void OnPrinterStatus(BRAVATIXPrintFlow pdev, PrinterState status, object obj)
        {
            string msg = "打印机";
            if (pdev != null && pdev.m_Channel.PrinterName != null)
            {
                msg += "【" + pdev.m_Channel.PrinterName + "】";
            }
            msg += "状态：" + status.ToString();
            if (null != obj)
            {
                msg += obj.ToString();
            }
            Clog.V(msg);
        }

        public override void OnPrintProgress(BRAVATIXPrintFlow pdev, PrintProgress progress, object obj)
        {
            string msg = "打印机";
            if (pdev != null && pdev.m_Channel.PrinterName != null)
            {
                msg += "【" + pdev.m_Channel.PrinterName + "】";
            }
            msg += "进度：" + progress.ToString();
            if (null != obj)
            {
                msg += obj.ToString();
            }
            Clog.V(msg);
        }

        /// <summary>
        /// Returns true when no window is attached or the window was marked finished, and false
        /// when the job was already stopped.
        /// </summary>
        public override bool OnProgressFinishAll(BRAVATIXPrintFlow pBase, bool bForece)
        {
            Clog.V("USB完成全部");
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd == null)
            {
                return true;
            }
            if (pwnd.WorkStatus == PrintWorkStatus.W_INIT)
            { //已经被强行停止了
                return false;
            }
            // Invoke blocks until the UI thread has run the update, so the window is in W_FINISH
            // before this method returns true.
            pwnd.Dispatcher.Invoke(() =>
            {
                pwnd.AddMsg(Clang.Get("USB_PRINTFINISH"));
                pwnd.ChangeWorkStatus(PrintWorkStatus.W_FINISH);
            });
            return true;
        }

        public override void OnProgressFinishPage(BRAVATIXPrintFlow pBase, int pageid)
        {
            Clog.V("USB完成："+pageid);
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd == null)
            {
                return;
            }
            if (pwnd.WorkStatus == PrintWorkStatus.W_INIT)
            { //已经被强行停止了
                return;
            }
            pwnd.Dispatcher.Invoke(() =>
            {
                // Reports the finished page number to the window on its UI thread.
                pwnd.SetFinishPageNo(pageid);
            });
        }

        public override void OnPrintRespond(BRAVATIXPrintFlow pBase, int rtype, String value)
        {
            Clog.V("USB应答："+rtype+"->"+value);
            BRAVATIXPrintWindow pwnd = pBase.m_printWindow;
            if (pwnd == null)
            {
                return;
            }
            pwnd.Dispatcher.Invoke(() =>
            {
                // Only response type 2 is handled: value is parsed case-insensitively as a
                // PrinterState and passed on as a uint, and a value that cannot be parsed leaves
                // the status unchanged.
                switch (rtype)
                {
                    case 2:
                        try
                        {
                            PrinterState state = (PrinterState)Enum.Parse(typeof(PrinterState), value, true);
                            pwnd.ChangePrinterStatus((uint)state);
                        }
                        catch { }
                        break;
                    default: break;
                }
            });
        }
    } 
}
