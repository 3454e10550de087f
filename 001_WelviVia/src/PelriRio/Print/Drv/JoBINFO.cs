/*
 * Declares managed mirrors of Windows print spooler structures and flag sets, used to pass job,
 * printer and notification data through P/Invoke. The structs use sequential layout, so field
 * order and field types must stay as written to line up with native memory. String fields marshal
 * as LPTStr pointers. The flag enums hold single-bit values, which are combined with bitwise OR
 * and tested with AND.
 */
using System;
using System.Runtime.InteropServices;
using PelriRio.core;

namespace PelriRio.Print.Drv
{
    /// <summary>
    /// Counters here are signed int, while JOB_INFO_2 below uses UInt32 for the same kinds of
    /// values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct JOBINFO
    {
        public int JobId;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pMachineName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pUserName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDocument;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pStatus;
        public int Status;
        public int Priority;
        public int Position;
        public int TotalPages;
        public int PagesPrinted;
        /// <summary>
        /// SYSTEMTIME comes from PelriRio.core and is embedded by value, so its size becomes part
        /// of this struct.
        /// </summary>
        public SYSTEMTIME Submitted;
    }

    /// <summary>
    /// Each member is one distinct bit, so several can combine; for example, DEFAULT | NETWORK is
    /// 0x14.
    /// </summary>
    [Flags]
    public enum PRINTERATTRIBUTES
    {
        QUEUED = 0x00000001,
        DIRECT = 0x00000002,
        DEFAULT = 0x00000004,
        SHARED = 0x00000008,
        NETWORK = 0x00000010,
        HIDDEN = 0x00000020,
        LOCAL = 0x00000040,
        ENABLE_DEVQ = 0x00000080,
        KEEPPRINTEDJOBS = 0x00000100,
        DO_COMPLETE_FIRST = 0x00000200,
        WORK_OFFLINE = 0x00000400,
        ENABLE_BIDI = 0x00000800,
        RAW_ONLY = 0x00001000,
        PUBLISHED = 0x00002000,

    }

    /// <summary>
    /// The implicit values 0 and 1 follow declaration order, so reordering the members would swap
    /// their numbers.
    /// </summary>
    public enum PRINTERNOTIFICATIONTYPES
    {
        PRINTER_NOTIFY_TYPE,     // 0
        JOB_NOTIFY_TYPE          // 1
    }

    /// <summary>
    /// pDevMode and pSecurityDescriptor stay raw IntPtr values, so the data they point at must be
    /// read separately with Marshal methods.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pServerName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pShareName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPortName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDriverName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pLocation;
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pSepFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pParameters;
        public IntPtr pSecurityDescriptor;
        public UInt32 Attributes;
        public UInt32 Priority;
        public UInt32 DefaultPriority;
        public UInt32 StartTime;
        public UInt32 UntilTime;
        public UInt32 Status;
        public UInt32 cJobs;
        public UInt32 AveragePPM;
    }

    /// <summary>
    /// 作业相关状态
    /// </summary>
    [Flags]
    public enum JOBSTATUS
    {
        /// <summary>
        /// A job can carry several of these bits at once; for example, 0x12 means ERROR together
        /// with PRINTING.
        /// </summary>
        JOB_STATUS_PAUSED = 0x00000001, //已暂停
        JOB_STATUS_ERROR = 0x00000002,//出现错误
        JOB_STATUS_DELETING = 0x00000004,//正在删除
        JOB_STATUS_SPOOLING = 0x00000008, //打印机池 spool任务
        JOB_STATUS_PRINTING = 0x00000010,//正在打印
        JOB_STATUS_OFFLINE = 0x00000020,//打印机处于脱机状态
        JOB_STATUS_PAPEROUT = 0x00000040,//打印机用完纸

        JOB_STATUS_PRINTED = 0x00000080, //已经打印
        JOB_STATUS_DELETED = 0x00000100, //已经删除
        JOB_STATUS_BLOCKED_DEVQ = 0x00000200, //工作线程被阻塞
        JOB_STATUS_USER_INTERVENTION = 0x00000400,//管理员打印问题 
        JOB_STATUS_RESTART = 0x00000800, //从设备池错误中恢复
        JOB_STATUS_COMPLETE = 0x00001000, //已经完成
        JOB_STATUS_RETAINED = 0x00002000, //已经完成仍旧保留在设备池中
        JOB_STATUS_RENDERING_LOCALLY = 0x00004000, //本地图形由打印机驱动程序呈现
    }


    /// <summary>
    /// Status is a raw UInt32 that can be cast to JOBSTATUS. pStatus is a separate text field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct JOB_INFO_2
    {
        public UInt32 JobId;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pMachineName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pUserName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDocument;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pNotifyName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pParameters;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDriverName;
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pStatus;
        public IntPtr pSecurityDescriptor;
        public UInt32 Status;
        public UInt32 Priority;
        public UInt32 Position;
        public UInt32 StartTime;
        public UInt32 UntilTime;
        public UInt32 TotalPages;
        public UInt32 Size;
        /// <summary>
        /// Submitted sits between Size and Time, so the embedded SYSTEMTIME's size shifts the
        /// offsets of Time and PagesPrinted.
        /// </summary>
        public SYSTEMTIME Submitted;
        public UInt32 Time;
        public UInt32 PagesPrinted;
    }


    /// <summary>
    /// Header of a notification result. Count gives how many data entries follow in native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_INFO
    {
        public uint Version;
        public uint Flags;
        public uint Count;
        /// <summary>
        /// ByValArray with SizeConst 1 marshals exactly one inline entry, so when Count is above 1
        /// only the first entry is copied into aData.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PRINTER_NOTIFY_INFO_DATA[] aData;
    }


    /// <summary>
    /// Type matches a PRINTERNOTIFICATIONTYPES value. Reserved keeps the native spacing so that Id
    /// and NotifyData land at their offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_INFO_DATA
    {
        public UInt16 Type;
        public UInt16 Field;
        public UInt32 Reserved;
        public UInt32 Id;
        public PRINTER_NOTIFY_INFO_DATA_UNION NotifyData;

    }


    /// <summary>
    /// cbBuf is the byte count and pBuf points to the unmanaged bytes, so cbBuf is the length to
    /// use when copying them out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_INFO_DATA_DATA
    {
        public UInt32 cbBuf;
        public IntPtr pBuf;
    }

    /// <summary>
    /// 打印任务状态变化委托
    /// </summary>
    /// <param name="Sender">发起对象</param>
    /// <param name="e">参数信息</param>
    public delegate void PrintJobStatusChanged(object Sender, PrintJobChangeEventArgs e);
}
