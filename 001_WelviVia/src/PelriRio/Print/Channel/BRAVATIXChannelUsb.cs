/*
 * Finds connected USB label printers through Windows SetupAPI and keeps them in a shared table
 * keyed by device path. Each found device path is matched against the keys of
 * LorviriaConfig.USB_vids to choose a printer type. SearchUsbDevice is the only writer of that
 * table, runs under a lock, and closes devices that disappeared and opens new ones. OpenPrinter
 * wraps an exclusive overlapped handle in an async FileStream, picks a device object for the type,
 * starts the ReceiveData thread and sends the initial commands. SendData writes to that stream;
 * ClosePrinter closes it and reports the disconnect to MCallback.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using PelriRio.Print.Device;
using PelriRio.Utils;

namespace PelriRio.Print.Channel
{
    public class BRAVATIXChannelUsb : BRAVATIXChannelBase
    {
        /// <summary>
        /// Keyed by the device path returned by SetupAPI. Entries are added and removed only inside
        /// SearchUsbDevice under lock_SearchUsbDevice; Get and CloseAll read it under that lock.
        /// </summary>
        public static Dictionary<string, BRAVATIXChannelUsb> TUsbOnlinePrinter = new Dictionary<string, BRAVATIXChannelUsb>();

        public String DevPath
        {
            get;
            set;
        }

        /// <summary>
        /// Raw handle from CreateFile; once OpenPrinter succeeds, the SafeFileHandle built over it
        /// owns it, so closing fDevStream also closes this handle.
        /// </summary>
        private IntPtr hFile;

        /// <summary>
        /// Null whenever the channel is closed; SendData checks it and returns false while it is
        /// null.
        /// </summary>
        private Stream fDevStream;

        private const string USBTest = "USBTest";

        private const uint GENERIC_READ = 0x80000000;

        private const uint GENERIC_WRITE = 0x40000000;

        private const uint OPEN_EXISTING = 0x00000003;

        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Requested so the handle supports overlapped I/O, which is why the FileStream is later
        /// created with isAsync set to true to match.
        /// </summary>
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        private const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Returned by GetLastError when interface enumeration has run past the last device, which
        /// ends the loop normally.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 0x00000103;

        public BRAVATIXChannelUsb()
        {
        }

        public BRAVATIXChannelUsb(string path)
        {
            DevPath = path;
        }

        /**
		 * 最近的报错
		 */

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateFile(
                string lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                IntPtr lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                IntPtr hTemplateFile
        );

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEVICE_INTERFACE_DATA
        {
            public uint cbSize;
            public System.Guid interfaceClassGuid;
            public uint flags;
            public IntPtr reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct DEVICE_INTERFACE_DETAIL_DATA
        {
            public int cbSize;
            public char DevicePath;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs(
           ref Guid ClassGuid,
           string Enumerator,
           IntPtr HwndParent,
           DIGCF Flags
        );

        public enum DIGCF
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetupDiEnumDeviceInterfaces(
           IntPtr deviceInfoSet,
           IntPtr deviceInfoData,
           ref Guid interfaceClassGuid,
           uint memberIndex,
           ref DEVICE_INTERFACE_DATA deviceInterfaceData
        );

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetupDiEnumDeviceInfo(
           IntPtr deviceInfoSet,
           uint memberIndex,
           ref DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetupDiGetDeviceInterfaceDetail(
          IntPtr deviceInfoSet,
          ref DEVICE_INTERFACE_DATA deviceInterfaceData,
          IntPtr deviceInterfaceDetailData,
          int deviceInterfaceDetailDataSize,
          ref int requiredSize,
          IntPtr deviceInfoData
        );

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetupDiDestroyDeviceInfoList(
           IntPtr deviceInfoSet
        );

        /// <summary>
        /// Serializes whole searches, so two SearchUsbPrinterWithThread calls cannot reconcile
        /// TUsbOnlinePrinter at the same time.
        /// </summary>
        private static readonly object lock_SearchUsbDevice = new object();

        /**
         * 查找USB设备
         * 查到的USB设备，打开设置电量和缺纸 状态回调
         */
        public static void SearchUsbDevice()
        {
            List<BRAVATIXChannelUsb> gone = new List<BRAVATIXChannelUsb>();
            lock (lock_SearchUsbDevice)
            {
                Guid classGuid = Guid.Parse(@"28D78FAD-5A12-11D1-AE5B-0000F803A8C2");

                // Asks only for present devices that expose this interface class; the same GUID is
                // passed again to each SetupDiEnumDeviceInterfaces call.
                IntPtr hDevInfo = SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE);
                // When no device set is returned the method leaves before the final window
                // notification, so the UI hears about a change only when a search has completed.
                if (hDevInfo == new IntPtr(INVALID_HANDLE_VALUE))
                {
                    Clog.W("USB搜索：无USB驱动");
                    return;
                }

                // SetupAPI checks cbSize on entry, so both structures must carry their own size
                // before the first call.
                DEVICE_INTERFACE_DATA did = new DEVICE_INTERFACE_DATA
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(DEVICE_INTERFACE_DATA))
                };
                DEVINFO_DATA din = new DEVINFO_DATA
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(DEVINFO_DATA))
                };

                // Starts as every matching path found now; after the reconciliation below it holds
                // only the newly arrived paths.
                List<String> listStrAddSerial = new List<string>();
                List<String> listStrDelSerial;

                // No upper bound: the loop stops only when SetupDiEnumDeviceInterfaces fails,
                // whether at the normal end of the list or on another error, which is logged.
                for (uint memberIndex = 0; ; memberIndex++)
                {
                    if (!SetupDiEnumDeviceInterfaces(
                                hDevInfo,
                                IntPtr.Zero,
                                ref classGuid,
                                memberIndex,
                                ref did
                            )
                        )
                    {
                        int error = GetLastError();
                        if (error != ERROR_NO_MORE_ITEMS)
                        {
                            Clog.V("枚举接口错误：" + (memberIndex + 1) + ":" + error);
                        }
                        break;

                    }

                    // Uses the same index to fetch the device info; a failure here skips this
                    // interface and does not end the enumeration.
                    if (!SetupDiEnumDeviceInfo(
                                hDevInfo,
                                memberIndex,
                                ref din
                            )
                        )
                    {
                        continue;
                    }

                    int requiredSize = 0;
                    // First call passes no buffer only to learn requiredSize; its false return is
                    // expected and discarded.
                    _ = SetupDiGetDeviceInterfaceDetail(
                        hDevInfo,
                        ref did,
                        IntPtr.Zero,
                        0,
                        ref requiredSize,
                        IntPtr.Zero
                        );

                    // The detail block is a 4-byte cbSize followed by the path, so a size of 4 or
                    // less holds no path characters.
                    if (requiredSize <= 4)
                    {
                        continue;
                    }
                    IntPtr pDetailData = Marshal.AllocHGlobal(requiredSize);
                    // cbSize must be the size of the fixed detail structure, not the buffer: 8 on
                    // a 64-bit process, and 4 plus one character (4 + 2 = 6 with Unicode) on a
                    // 32-bit one.
                    int cbSize = IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize;
                    Marshal.WriteInt32(pDetailData, cbSize);
                    try
                    {
                        // If this second call fails the error is only logged; the path is still
                        // read from the buffer, and an empty result is skipped below.
                        if (!SetupDiGetDeviceInterfaceDetail(
                                    hDevInfo,
                                    ref did,
                                    pDetailData,
                                    requiredSize,
                                    ref requiredSize,
                                    IntPtr.Zero
                                )
                            )
                        {
                            int error = GetLastError();
                            Clog.V("读接口错误：" + memberIndex + ":" + error);

                        }

                        //如果是 //\\?\usb#vid_1cbe&pid_0022#5&24304248&0&1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}
                        string DevPath = Marshal.PtrToStringAuto(IntPtr.Add(pDetailData, 4));
                        // The continue still runs the finally block, so the buffer is freed on
                        // every path.
                        if (string.IsNullOrEmpty(DevPath))
                        {
                            continue;
                        }

                        //USB_vids
                        foreach (var vid in LorviriaConfig.USB_vids.Keys)
                        {
                            // A substring test: any device path containing a configured key counts
                            // as a printer. Duplicate paths are kept once.
                            if (DevPath.Contains(vid))
                            {
                                if (listStrAddSerial.Contains(DevPath))
                                {
                                    break;
                                }
                                else
                                {
                                    listStrAddSerial.Add(DevPath);
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pDetailData);
                    }
                }

                // Releases the device set before the table is changed; nothing above holds
                // pointers into it after this.
                SetupDiDestroyDeviceInfoList(hDevInfo);

                //掉线的
                listStrDelSerial = new List<string>();
                //找出要删除的
                foreach (var devPath in TUsbOnlinePrinter.Keys)
                {
                    if (!listStrAddSerial.Contains(devPath))
                    {
                        listStrDelSerial.Add(devPath);
                    }
                    else
                    {
                        //尚存的不需要处理
                        listStrAddSerial.Remove(devPath);
                    }
                }
                foreach (var serialnum in listStrDelSerial)
                {
                    // Each gone device is closed after the lock, so its stream is released and its
                    // callback, which may wait on the UI thread, is told while Get can run there.
                    gone.Add(TUsbOnlinePrinter[serialnum]);
                    TUsbOnlinePrinter.Remove(serialnum);

                }
                foreach (var devPath in listStrAddSerial)
                {
                    var printer = new BRAVATIXChannelUsb(devPath);
                    // No break here, so if several keys occur in the path, the last one in the
                    // dictionary's order sets the ID and type.
                    foreach (var vid in LorviriaConfig.USB_vids.Keys)
                    {
                        if (devPath.Contains(vid))
                        {
                            printer.PrinterID = vid;
                            printer.MDefPrinterType = LorviriaConfig.USB_vids.Get(vid);
                            printer.MUsePrinterType = printer.MDefPrinterType;
                        }
                    }

                    // T10 devices stay open with a name read through WMI and 203 DPI. Every other
                    // type is opened with bOnlyCheck, which closes it again after four seconds.
                    if (printer.MDefPrinterType == core.PrinterType.T10)
                    {
                        printer.OpenPrinter(false);
                        printer.PrinterName = GetUSBDeviceName(printer.PrinterID);

                        //set default DPI
                        printer.m_DPI = 203;
                    }
                    else
                    {
                        printer.OpenPrinter(true);
                    }

                    // Added even when OpenPrinter returned false, so a device that could not be
                    // opened is still listed, with Connected left false.
                    TUsbOnlinePrinter.Add(devPath, printer);
                }

                Clog.V("USB搜索完成：新增 " + listStrAddSerial.Count + ",减少 " + listStrDelSerial.Count + ",连线 "
                    + TUsbOnlinePrinter.Count);
            }
            foreach (var printer in gone)
            {
                printer.ClosePrinter();
            }

            //通知界面USB有变动
            WinUtils.SendMessageToAll(Utils.BRAVATIXString.StrToListStr(Clang.Get("ALLWINDOWS")), 2049, new MsgAny());

        }

        /// <summary>
        /// 不查
        /// </summary>
        public override void OpenPrinterTest()
        {
            Connected = true;
            switch (MUsePrinterType)
            {
                case core.PrinterType.T10:
                    MPrinterDev = new DeviceT10(this);
                    break;
                case core.PrinterType.T20:
                    MPrinterDev = new DeviceT20(this);
                    break;
                case core.PrinterType.DPrinter:
                    MPrinterDev = new DeviceDPrinter(this);
                    break;
                default:
                    MPrinterDev = new DeviceT20(this);
                    break;
            }
        }

        /// <summary>
        /// Opens DevPath for reading and writing; null when CreateFile fails. The stream is
        /// what the channel writes the device bytes to and reads the printer's replies from.
        /// </summary>
        protected virtual Stream OpenDevStream()
        {
            //USB设备是有读有写的，所以这里要使用FileAccess.ReadWrite
            this.hFile = CreateFile(
                      DevPath,
                      GENERIC_READ | GENERIC_WRITE,
                      0,
                      IntPtr.Zero,
                      OPEN_EXISTING,
                      FILE_ATTRIBUTE_NORMAL | FILE_FLAG_OVERLAPPED,
                      IntPtr.Zero);

            if ((int)this.hFile == INVALID_HANDLE_VALUE)
            {
                return null;
            }

            SafeFileHandle hSFile = new SafeFileHandle(this.hFile, true);
            // Buffer size 1 leaves the stream with no useful buffering, and isAsync true
            // matches the overlapped flag on the handle.
            return new FileStream(hSFile, FileAccess.ReadWrite, 1, true);
        }

        /// <summary>
        /// Opens the device, binds it to a stream and reader thread, and sends the initial
        /// commands. Returns false if CreateFile fails or any step throws.
        /// </summary>
        public override Boolean OpenPrinter(Boolean bOnlyCheck = false)
        {
            try
            {
                fDevStream = OpenDevStream();
                if (fDevStream == null)
                {
                    return false;
                }

                // The device object must exist before the reader thread starts, because
                // ReceiveData passes every read to MPrinterDev.
                switch (this.MUsePrinterType)
                {
                    case core.PrinterType.T10:
                        MPrinterDev = new DeviceT10(this);
                        break;
                    case core.PrinterType.T20:
                        MPrinterDev = new DeviceT20(this);
                        break;
                    case core.PrinterType.KP100:
                        MPrinterDev = new DeviceT10(this);
                        break;
                    case core.PrinterType.DPrinter:
                        MPrinterDev = new DeviceDPrinter(this);
                        break;
                    default:
                        MPrinterDev = new DeviceT20(this);
                        break;
                }


                this.threadReceiveData = new Thread(new ThreadStart(ReceiveData));
                // A newly created Thread is never alive, so Start always runs here.
                if (!this.threadReceiveData.IsAlive)
                {
                    this.threadReceiveData.Start();
                }
                Connected = true;

                // True for every type but T10, so T10 devices get the variant chosen by false.
                MPrinterDev.SendInitialCmds(this.MUsePrinterType != core.PrinterType.T10);

                // Check-only opens close themselves after four seconds on a separate thread; the
                // method still returns true at once.
                if (bOnlyCheck)//4秒后断开
                {
                    new Thread(() =>
                    {
                        Utils.BRAVATIXTask.Sleep(1000 * 4);
                        this.ClosePrinter();
                    }).Start();
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Releases the stream and reports state 2 to the callback. Safe to call twice, since the
        /// stream is nulled after closing.
        /// </summary>
        public override void ClosePrinter()
        {
            try
            {
                if (this.threadReceiveData != null)
                {
                    if (this.threadReceiveData.IsAlive)
                    {
                        // Clearing the field does not stop the thread; ReceiveData leaves its loop
                        // only when a read or DoAnalysisRespond throws.
                        this.threadReceiveData = null;
                    }
                }
            }
            catch (Exception e)
            {
                Clog.W("USB-ClosePrinter:" + e.Message);
            }

            if (this.fDevStream != null)
            {
                fDevStream.Close();
                fDevStream.Dispose();
                fDevStream = null;
            }

            Connected = false;
            MCallback?.OnPrintRespond(MDoPrint, 2, "断开");
        }

        /// <summary>
        /// Closes every listed device but leaves them in TUsbOnlinePrinter, so a later search sees
        /// them as still present and does not reopen them.
        /// </summary>
        internal static void CloseAll()
        {
            List<BRAVATIXChannelUsb> printers;
            lock (lock_SearchUsbDevice)
            {
                printers = new List<BRAVATIXChannelUsb>(TUsbOnlinePrinter.Values);
            }
            foreach (var item in printers)
            {
                item.ClosePrinter();
            }
        }

        /// <summary>
        /// Runs on its own thread for as long as the channel is open, blocking on each read and
        /// passing the bytes to the device parser.
        /// </summary>
        private void ReceiveData()
        {
            Clog.V("USB接收:线程启动");
            try
            {
                int len1;

                while (true)
                {
                    byte[] buff1 = new byte[128];
                    //读端口返回来的数据					 
                    len1 = fDevStream.Read(buff1, 0, 0x40);
                    fDevStream.Flush();

                    try
                    {
                        MPrinterDev.DoAnalysisRespond(buff1, len1);
                    }
                    catch (Exception e)
                    {
                        Clog.V("USB接收:" + e.Message);
                        // A parser failure ends the loop just as a read failure does; either way
                        // the status call below runs.
                        break;
                    }

                }

            }
            catch (Exception e)
            {
                Clog.V("USB接收：" + e.Message);
            }
            Clog.V("USB接收:线程离开-要告知当前设备已关闭！！！");
            // Reported on every exit from the loop, so the device object learns the reader has
            // stopped.
            MPrinterDev.SetDeviceStatus(1024);


        }

        /// <summary>
        /// Writes the whole buffer and flushes it at once. Only the first 20 bytes are logged as
        /// hex.
        /// </summary>
        public override Boolean SendData(byte[] buffer)
        {
            if (this.fDevStream == null)
            {
                Clog.W("发送数据，文件句柄为空");
                return false;
            }

            try
            {
                Clog.D("SENDDATA:" + BRAVATIXString.ByteToHexStr(buffer, 0, Math.Min(buffer.Length, 20)));
                this.fDevStream.Write(buffer, 0, buffer.Length);
                fDevStream.Flush();
                return true;
            }
            catch (Exception e)
            {

                Clog.W("发送数据:" + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Same as the single-buffer overload but writes len bytes from offset; the log shows at
        /// most the first 20 of them.
        /// </summary>
        public override bool SendData(byte[] buffer, int offset, int len)
        {

            if (this.fDevStream == null)
            {
                Clog.W("发送数据，文件句柄为空");
                return false;
            }

            try
            {
                Clog.D("SENDDATA:" + BRAVATIXString.ByteToHexStr(buffer, offset, Math.Min(len, 20)));
                this.fDevStream.Write(buffer, offset, len);
                fDevStream.Flush();
                return true;
            }
            catch (Exception e)
            {

                Clog.W("发送数据:" + e.Message);
                return false;
            }
        }


        /**
         * 根据打印机名字,查对应的USB打印机
         * 
         */
        public static BRAVATIXChannelUsb Get(string printer)
        {
            if (printer == null)
            {
                return null;
            }
            lock (lock_SearchUsbDevice)
            {
                foreach (var item in TUsbOnlinePrinter)
                {
                    if (printer.Equals(item.Value.PrinterName))
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }


        /**
         * 获取USB设备的名字
         * 比如 T200-USBSUPPORT
         */
        private static string GetUSBDeviceName(string ID)
        {
            ID = ID.ToUpper();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBHub"))
            {
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    if (((String)queryObj.GetPropertyValue("DeviceID")).Contains(ID))
                    {
                        foreach (var item in queryObj.Properties)
                        {
                            Clog.D(item.Name + "->" + item.Value);
                        }
                        return (String)queryObj.GetPropertyValue("Name");
                    }
                }
                return "T10_USBPRINTER";
            }
        }

        /**
         * 使用线程调用
         */
        public static void SearchUsbPrinterWithThread()
        {
            new Thread(() => SearchUsbDevice()).Start();
        }
    }
}
