/*
 * Abstract base for a printer communication channel. It holds one printer's connection, cancel and
 * device-setting state and passes device queries and label printing on to the DeviceBase in
 * MPrinterDev. Sending raw bytes is left to subclasses through the two abstract SendData
 * overloads. Cancelling is a flag handshake: CancelPrinting sets needcanceling, callers poll
 * NeedCancelPrint, and SendCancelPrint asks the device to cancel and then clears the flag. Status
 * codes become localized text by matching PrinterState bits and reading each member's Description
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PelriRio.Bean;
using PelriRio.core;
using System.Drawing;
using PelriRio.Utils;
using System.Reflection;
using System.ComponentModel;
using PelriRio.Print.Device;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印机驱动通道基类
    /// </summary>
    public abstract class BRAVATIXChannelBase
    {
        #region 打孔纸相关

        /// <summary>
        /// 宽度
        /// </summary>
        public const int MAX_WIDTH = 100;

        #endregion 打孔纸相关

        #region 与打印机交互

        public string printStatusStr;

        public string PrinterID;

        // 每个通道类（如IMJChannelUsb,WIFI)都有一个通信线程，将消息发回对话框显示状态
        public PelriRio.core.PrinterType MPrinterType;

        // 每个具体的设备特性保存在这里
        protected PelriRio.Print.Device.DeviceBase MPrinterDev;
        // 打印机型号
        public string m_Style;
        // DPI
        public int m_DPI = 0;
        // 是否支持RFID
        public bool m_RFID = false;
        // 是否支持压缩
        public bool m_COMPRESS = false;
        // 打印机支持的单行最大宽度，通过指令不再动态获取
        public int m_MAXDOT;
        // Gap的缝隙大小
        public float GapSize;

        public string PrinterName { get; set; }

        public string respondName;
        public uint status;
        public bool Connected { get; set; }
        public bool isquerystate = false;
        public bool isstopwritedata = false;
        public bool needcanceling = false;
        public bool hasRespondCancel = false;

        // 需要打印的页数（应答）
        public int TotalPageNum;

        /// <summary>
        /// Resets the stop, cancel-request and cancel-acknowledged flags together; isquerystate,
        /// status and Connected are left unchanged.
        /// </summary>
        public void ClearStatus()
        {
            isstopwritedata = false;
            needcanceling = false;
            hasRespondCancel = false;
        }

        /// <summary>
        /// Only raises the flag; nothing reaches the printer until SendCancelPrint is called.
        /// </summary>
        public void CancelPrinting()
        {
            needcanceling = true;
        }

        // 检查取消请求
        public bool NeedCancelPrint()
        {
            return needcanceling;
        }

        // 处理取消请求
        public void SendCancelPrint()
        {
            // With no device set, the null-conditional call does nothing, but the flag is still
            // cleared, so a pending cancel is consumed either way.
            MPrinterDev?.DoCancelPrint();
            needcanceling = false;
        }

        #endregion 与打印机交互

        #region 跨厂家设备获取函数

        /// <summary>
        /// Unlike the version, style and status queries below, this method and GetPrinterBattery
        /// use MPrinterDev without a null check, so they need a device to be assigned first.
        /// </summary>
        public void GetPrinterName()
        {
            MPrinterDev.GetPrinterName();
        }

        // WIFI打印机获取电池信息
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
        #endregion



        #region 收发函数

        // 发送数据
        public abstract bool SendData(byte[] buffer);

        // 发送数据给打印机
        public abstract bool SendData(byte[] buffer, int offset, int len);

        #endregion 收发函数

        /// <summary>
        /// 批量打印标签中的某一个
        /// </summary>
        /// <param name="prtPage"></param>
        /// <returns></returns>
        internal bool PrintLabel(BeanPage prtPage, int pageWidth, int pageHeight, int totalPage, int labelIdx)
        {
            // The result is the device's own success flag; MPrinterDev must be set.
            return MPrinterDev.PrintLabel(prtPage, pageWidth, pageHeight, totalPage, labelIdx);
        }

        /// <summary>
        /// The int parameters PrinterID and m_DPI hide the fields of the same names, so the values
        /// passed in are used, not the channel's fields. The device writes the bytes into outData,
        /// and its datalen output is dropped.
        /// </summary>
        internal void BuildLabelPrintSendData(int PrinterID, int m_DPI, Bitmap m_bmp, int pageWidth, int pageHeight, int totalPage, int labelIdx, List<byte> outData)
        {
            int datalen;
            MPrinterDev.BuildLabelPrintSendData(PrinterID, m_DPI, m_bmp, pageWidth, pageHeight, totalPage, labelIdx, outData, out datalen);
        }

        internal void SetPrintOK(int totalPage, int labelIdx)
        {
            MPrinterDev.SetPrintSuccess(totalPage, labelIdx);
        }

        /// <summary>
        /// 将状态数字装换为字符串
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        internal static string GetStatusStr(uint status)
        {
            // Scans every PrinterState value. When status is 0, only the zero-valued member
            // matches, and its text is used alone. Otherwise, each member sharing a bit with
            // status adds its localized description and a space. For example, if members 0x1 and
            // 0x2 existed, status 0x3 would give both texts separated by spaces.
            string text = "";
            foreach (PrinterState state in Enum.GetValues(typeof(PrinterState)))
            {

                uint v = (uint)state;
                //正常状态
                if (v == 0x000 && status == 0x000)
                {
                    // This assigns rather than appends, so normal-state text has no trailing
                    // space.
                    text = WelviVia.gl.LangUse.Get(BRAVATIXChannelBase.GetStateDescription(state));
                }
                else
                {
                    if ((v & status) != 0)
                    {
                        text += WelviVia.gl.LangUse.Get(GetStateDescription(state)) + " ";

                    }
                }
            }
            // Reached when no member matched, for example when status sets only bits that no
            // PrinterState value covers.
            if ("".Equals(text))
            {
                text += WelviVia.gl.LangUse.Get("STATE_OTHER"); ;
            }
            return text;
        }


        /// <summary>
        /// 获取枚举对应的描述
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetStateDescription(PrinterState s)
        {
            // Finds the Description by scanning the enum's public fields and comparing each field
            // name to s.ToString(). A member without a Description, or a combined value whose
            // ToString names several members, yields an empty string.
            Type type = typeof(DescriptionAttribute);

            foreach (FieldInfo field in typeof(PrinterState).GetFields())
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(type, true);
                if (attributes.Length > 0 && field.Name.Equals(s.ToString()))
                {
                    return attributes[0].Description;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 代理
        /// </summary>
        /// <param name="bForce">强制设置</param>
        /// <returns></returns>
        public delegate bool MyCallbackBool(bool bForce);
        /// <summary>
        /// 完成一页
        /// </summary>
        /// <param name="pageid">页号</param>
        public delegate void MyCallbackInt(int pageid);
        public delegate void MyCallbackVoid();

        public delegate void MyCallbackString(string msg);
        public delegate void MyCallbackIntString(int rid, string msg);
        public delegate void MySendData(byte[] data);

        /// <summary>
        /// 完成一张
        /// </summary>
        public MyCallbackInt OnProgressFinishPage;
        /// <summary>
        /// 完成全部
        /// </summary>
        public MyCallbackBool OnProgressFinishAll;
        /// <summary>
        /// 打印错误事件
        /// </summary>
        public MyCallbackString OnPrintError;
        /// <summary>
        /// 打印机应答事件
        /// </summary>
        public MyCallbackIntString OnPrintRespond;

        /// <summary>
        /// 设备连接状态的应答
        /// </summary>
        public MyCallbackIntString OnConnectionRespond;

        public int PageNum255;
        public int PagePrintNum;

        public Thread ThreadPrinting;

        public int PrintDensity = 6;
        public int PrintSpeed = 3;
        public int PrintQuality = 1;
        // 纸张类型。1 - 连续纸 2 - 缝隙纸(Gap) 3 - 黑标纸(Mark) 4 - 透明/反光打印纸，需要打印测试出偏移位
        public int GapType = 2;  // 本工程从底层写此项

        public Thread threadReceiveData;
        /// <summary>
        /// Tick count of the last write, which nIdleWrite divides by 1000 after subtracting from
        /// the current tick. With millisecond ticks, 2500 elapsed gives 2 whole seconds. The value
        /// is 0 until UpdateWriteClock first runs.
        /// </summary>
        private long lastWriteClock;

        /// <summary>
        /// 发送数据后停滞的时间，秒
        /// </summary>

        internal int nIdleWrite => (int)((BRAVATIXTime.SysGetTickCount() - lastWriteClock) / 1000);

        /// <summary>
        /// Restamps the reference point that nIdleWrite measures from.
        /// </summary>
        public void UpdateWriteClock()
        {
            lastWriteClock = BRAVATIXTime.SysGetTickCount();
        }

        /// <summary>
        /// 打开打印机
        /// </summary>
        /// <param name="bOnlyCheck">只是检查</param>
        /// <returns></returns>
        public virtual bool OpenPrinter(bool bOnlyCheck = false)
        {
            // The default opens nothing and reports success regardless of bOnlyCheck; subclasses
            // supply real behaviour.
            return true;
        }

        /// <summary>
        /// 关闭打印机
        /// </summary>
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
