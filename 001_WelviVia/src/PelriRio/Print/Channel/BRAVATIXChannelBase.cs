/*
 * Abstract print channel that holds one printer connection's settings, the capability values
 * learned from the printer, and the flags and page counters that the response parser and the print
 * loop share. Most query and print requests are forwarded to the DeviceBase in MPrinterDev, while
 * subclasses supply the SendData transport that the device writes through. Cancelling is
 * cooperative: CancelPrint only raises needcanceling, and the device checks and clears it around
 * each page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Print.Device;
using PelriRio.Print.Flow;
using PelriRio.Utils;

namespace PelriRio.Print.Channel
{
    public abstract class BRAVATIXChannelBase
    {
        public BRAVATIXPrintFlow MDoPrint;
        public const int MAX_WIDTH = 100;
        public string printStatusStr;
        /// <summary>
        /// Tick value from the last UpdateWriteClock call; it stays 0 until the first call, so
        /// nIdleWrite measures from tick zero until then.
        /// </summary>
        private long lastWriteClock;
        public String PrinterID;
        public string PrinterName { get; set; }
        public PrinterType MDefPrinterType;
        public PrinterType MUsePrinterType;
        public bool Connected { get; set; }
        /// <summary>
        /// DeviceT20 sends PrintDensity and PrintSpeed decremented by one, so the default 6 goes
        /// out as 5; GapType is sent unchanged.
        /// </summary>
        public int PrintDensity = 6;
        public int PrintSpeed = 3;
        public int PrintQuality = 1;
        public int GapType = 2;
        protected DeviceBase MPrinterDev;
        public string m_Style;
        public int m_DPI;
        public bool m_RFID;
        public bool m_COMPRESS;
        public int m_MAXDOT;
        public float GapSize;
        public string respondName;
        public uint status;
        /// <summary>
        /// Set before a status query and cleared when the printer's status frame is parsed;
        /// PrintLabel polls it while it waits.
        /// </summary>
        public bool isquerystate;
        /// <summary>
        /// True while the last reported status byte was non-zero; page sending refuses to start, or
        /// reports failure, while it is set.
        /// </summary>
        public bool isstopwritedata;
        public bool needcanceling;
        public bool hasRespondCancel;
        public int TotalPageNum;
        public int PageNum255;
        public int PagePrintNum;
        public CPrintCallback MCallback;
        public Thread ThreadPrinting;

        public Thread threadReceiveData;

        /// <summary>
        /// 清除状态
        /// </summary>
        public void ClearStatus()
        {
            isstopwritedata = false;
            needcanceling = false;
            hasRespondCancel = false;
        }
        /// <summary>
        /// 手动发送取消打印
        /// </summary>
        public void CancelPrinting()
        {
            needcanceling = true;
        }

        public bool NeedCancelPrint()
        {
            return needcanceling;
        }

        public void SendCancelPrint()
        {
            MPrinterDev?.DoCancelPrint();
            needcanceling = false;
        }

        /// <summary>
        /// Unlike the ?. forwards, this one and the print helpers below need MPrinterDev assigned
        /// and throw NullReferenceException otherwise.
        /// </summary>
        public void GetPrinterName()
        {
            MPrinterDev.GetPrinterName();
        }

        public void GetPrinterBattery()
        {
            MPrinterDev.GetPrinterBattery();
        }

        public void GetPrinterVersion()
        {
            MPrinterDev?.GetPrinterVersion();
        }

        public void GetPrinterStyle()
        {
            MPrinterDev?.GetPrinterStyle();
        }

        public void QueryPrintingStatus()
        {
            MPrinterDev?.QueryPrintingStatus();
        }

        public void QueryPrinterSetting()
        {
            MPrinterDev?.QueryPrinterSetting();
        }
        public bool PrintLabel(BeanPage prtPage, int pageWidth, int pageHeight, int totalPage, int labelIdx)
        {
            return MPrinterDev.PrintLabel(prtPage, pageWidth, pageHeight, totalPage, labelIdx);
        }

        /// <summary>
        /// v is handed to the device as its printer width, the m_DPI parameter hides the field of
        /// the same name, and the device's success flag and line count are not returned.
        /// </summary>
        public void BuildLabelPrintSendData(int v, int m_DPI, Bitmap m_bmp, int pageWidth, int pageHeight, int totalPage, int labelIdx, List<byte> outData)
        {
            MPrinterDev.BuildLabelPrintSendData(v, m_DPI, m_bmp, pageWidth, pageHeight, totalPage, labelIdx, outData, out _);
        }

        public void SetPrintOK(int totalPage, int labelIdx)
        {
            MPrinterDev.SetPrintSuccess(totalPage, labelIdx);
        }

        /// <summary>
        /// Joins the descriptions of all PrinterState members that share a bit with status, each
        /// followed by a space; e.g. status 5 collects members whose values overlap 1 or 4. A
        /// status of 0 yields only the zero member's text, and no match falls back to STATE_OTHER.
        /// </summary>
        public static string GetStatusStr(uint status)
        {
            string s = "";
            foreach (PrinterState e in Enum.GetValues(typeof(PrinterState)))
            {
                uint v = (uint)e;
                if (v == 0 && status == 0)
                {
                    s = Clang.Get(GetStateDescription(e));
                }
                else if ((v & status) != 0)
                {
                    s = s + Clang.Get(GetStateDescription(e)) + " ";
                }
            }
            if ("".Equals(s))
            {
                s += Clang.Get("STATE_OTHER");
            }
            return s;
        }



        public abstract bool SendData(byte[] buffer);
        public abstract bool SendData(byte[] buffer, int offset, int len);
        /// <summary>
        /// Finds the enum field whose name equals s.ToString() and returns its first
        /// DescriptionAttribute text; a combined value without its own name, or a member without
        /// the attribute, gives an empty string.
        /// </summary>
        public static String GetStateDescription(PrinterState s)
        {
            Type temp = typeof(DescriptionAttribute);
            foreach (FieldInfo fi in typeof(PrinterState).GetFields())
            {
                Object[] attributes = fi.GetCustomAttributes(temp, true);
                if (attributes.Length > 0 && fi.Name.Equals(s.ToString()))
                {
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Elapsed ticks since UpdateWriteClock divided by 1000 and truncated, so 2999 ticks read
        /// as 2.
        /// </summary>
        internal int nIdleWrite { get => (int)((BRAVATIXTime.SysGetTickCount() - lastWriteClock) / 1000); }

        public void UpdateWriteClock()
        {
            lastWriteClock = BRAVATIXTime.SysGetTickCount();
        }

        public virtual bool OpenPrinter(bool bOnlyCheck = false)
        {
            return true;
        }

        public virtual void ClosePrinter()
        {
        }

        public virtual void OpenPrinterTest()
        {
        }

        public virtual void SetConnectionStatus(ConnectionState status)
        {
        }
    }
}
