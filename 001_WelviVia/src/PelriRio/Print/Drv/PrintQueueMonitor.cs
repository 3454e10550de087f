/*
 * Watches one spooler queue through the winspool change notifications and reports each job
 * status change (job id, document name, JOBSTATUS flags and, where the queue still holds the job,
 * its System.Printing job info with the page counts) through OnJobStatusChange, on a thread of
 * its own. Without winspool (or when the printer can't be opened) JobCanMonitor stays false and
 * the callers fall back to their own timing.
 */
using System;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using PelriRio.Utils;

namespace PelriRio.Print.Drv
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct PRINTER_NOTIFY_INFO_DATA_UNION
    {
        [FieldOffset(0)]
        public uint adwData0;
        [FieldOffset(4)]
        public uint adwData1;
        [FieldOffset(0)]
        public PRINTER_NOTIFY_INFO_DATA_DATA Data;
    }

    public class PrintJobChangeEventArgs : EventArgs
    {
        public int JobID { get; }
        public string JobName { get; }
        public JOBSTATUS JobStatus { get; }
        public PrintSystemJobInfo JobInfo { get; }

        public PrintJobChangeEventArgs(int jobID, string jobName, JOBSTATUS jobStatus, PrintSystemJobInfo jobInfo)
        {
            JobID = jobID;
            JobName = jobName;
            JobStatus = jobStatus;
            JobInfo = jobInfo;
        }
    }

    public class PrintQueueMonitor
    {
        private const int PRINTER_CHANGE_JOB = 0x0000FF00;
        private const ushort JOB_NOTIFY_FIELD_DOCUMENT = 0x0D;
        private const ushort JOB_NOTIFY_FIELD_STATUS = 0x0A;
        private const uint PRINTER_NOTIFY_INFO_DISCARDED = 1;

        [StructLayout(LayoutKind.Sequential)]
        private class PRINTER_NOTIFY_OPTIONS_TYPE
        {
            public ushort Type = (ushort)PRINTERNOTIFICATIONTYPES.JOB_NOTIFY_TYPE;
            public ushort Reserved0;
            public uint Reserved1;
            public uint Reserved2;
            public uint Count = 2;
            public IntPtr pFields;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class PRINTER_NOTIFY_OPTIONS
        {
            public uint Version = 2;
            public uint Flags;
            public uint Count = 1;
            public IntPtr pTypes;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);
        [DllImport("winspool.drv")]
        private static extern bool ClosePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, int fdwFilter, int fdwOptions, PRINTER_NOTIFY_OPTIONS pOptions);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool FindNextPrinterChangeNotification(IntPtr hChange, out int pdwChange, PRINTER_NOTIFY_OPTIONS pOptions, out IntPtr ppInfo);
        [DllImport("winspool.drv")]
        private static extern bool FindClosePrinterChangeNotification(IntPtr hChange);
        [DllImport("winspool.drv")]
        private static extern bool FreePrinterNotifyInfo(IntPtr pInfo);
        [DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        public event PrintJobStatusChanged OnJobStatusChange;

        /// <summary>
        /// 能否监视作业（已打开打印机并注册了通知）
        /// </summary>
        public bool JobCanMonitor { get; private set; }

        private readonly string m_printerName;
        private IntPtr m_hPrinter = IntPtr.Zero;
        private IntPtr m_hChange = IntPtr.Zero;
        private IntPtr m_pFields = IntPtr.Zero;
        private readonly PRINTER_NOTIFY_OPTIONS m_options = new PRINTER_NOTIFY_OPTIONS();
        private volatile bool m_stop;

        public PrintQueueMonitor(string printerName)
        {
            m_printerName = printerName;
            try
            {
                if (!OpenPrinter(printerName, out m_hPrinter, IntPtr.Zero))
                {
                    return;
                }
                m_pFields = Marshal.AllocHGlobal(4);
                Marshal.WriteInt16(m_pFields, 0, (short)JOB_NOTIFY_FIELD_STATUS);
                Marshal.WriteInt16(m_pFields, 2, (short)JOB_NOTIFY_FIELD_DOCUMENT);
                PRINTER_NOTIFY_OPTIONS_TYPE type = new PRINTER_NOTIFY_OPTIONS_TYPE { pFields = m_pFields };
                m_options.pTypes = Marshal.AllocHGlobal(Marshal.SizeOf(type));
                Marshal.StructureToPtr(type, m_options.pTypes, false);
                m_hChange = FindFirstPrinterChangeNotification(m_hPrinter, PRINTER_CHANGE_JOB, 0, m_options);
                if (m_hChange == IntPtr.Zero || m_hChange == new IntPtr(-1))
                {
                    return;
                }
                JobCanMonitor = true;
                new Thread(WatchQueue) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                Clog.W("PrintQueueMonitor:" + e.Message);
            }
        }

        private void WatchQueue()
        {
            while (!m_stop)
            {
                if (WaitForSingleObject(m_hChange, 500) != 0 || m_stop)
                {
                    continue;
                }
                if (!FindNextPrinterChangeNotification(m_hChange, out _, m_options, out IntPtr pInfo) || pInfo == IntPtr.Zero)
                {
                    continue;
                }
                try
                {
                    ReportJobs(pInfo);
                }
                finally
                {
                    FreePrinterNotifyInfo(pInfo);
                }
            }
        }

        private void ReportJobs(IntPtr pInfo)
        {
            PRINTER_NOTIFY_INFO info = (PRINTER_NOTIFY_INFO)Marshal.PtrToStructure(pInfo, typeof(PRINTER_NOTIFY_INFO));
            if ((info.Flags & PRINTER_NOTIFY_INFO_DISCARDED) != 0)
            {
                return;
            }
            IntPtr pData = IntPtr.Add(pInfo, (int)Marshal.OffsetOf(typeof(PRINTER_NOTIFY_INFO), "aData"));
            int size = Marshal.SizeOf(typeof(PRINTER_NOTIFY_INFO_DATA));
            int jobId = -1;
            string jobName = null;
            JOBSTATUS status = 0;
            for (int i = 0; i < info.Count; i++)
            {
                PRINTER_NOTIFY_INFO_DATA d = (PRINTER_NOTIFY_INFO_DATA)Marshal.PtrToStructure(IntPtr.Add(pData, i * size), typeof(PRINTER_NOTIFY_INFO_DATA));
                jobId = (int)d.Id;
                if (d.Field == JOB_NOTIFY_FIELD_STATUS)
                {
                    status = (JOBSTATUS)d.NotifyData.adwData0;
                }
                else if (d.Field == JOB_NOTIFY_FIELD_DOCUMENT)
                {
                    jobName = Marshal.PtrToStringUni(d.NotifyData.Data.pBuf);
                }
            }
            if (jobId < 0)
            {
                return;
            }
            PrintSystemJobInfo jobInfo = null;
            try
            {
                jobInfo = new LocalPrintServer().GetPrintQueue(m_printerName).GetJob(jobId);
                jobName = jobName ?? jobInfo.Name;
            }
            catch
            {
                //作业已离开队列
            }
            OnJobStatusChange?.Invoke(this, new PrintJobChangeEventArgs(jobId, jobName, status, jobInfo));
        }

        public void Stop()
        {
            m_stop = true;
            JobCanMonitor = false;
            try
            {
                if (m_hChange != IntPtr.Zero) FindClosePrinterChangeNotification(m_hChange);
                if (m_hPrinter != IntPtr.Zero) ClosePrinter(m_hPrinter);
            }
            catch
            {
            }
            m_hChange = IntPtr.Zero;
            m_hPrinter = IntPtr.Zero;
        }
    }
}
