/*
 * Connects to label printers over Bluetooth serial (SPP) using the InTheHand library. It also
 * discovers nearby printers. A static search keeps devices with one class-of-device value, opens
 * each briefly as a check, and stores them in BluePrinterList by name. It then posts window
 * message 2065 with the count. For an instance, OpenPrinter must come first. It opens the stream,
 * picks a device object by MUsePrinterType, and starts a receive thread. That thread feeds replies
 * to the device parser and watches for silence. SendData writes to the stream, and ClosePrinter
 * tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using PelriRio.core;
using PelriRio.Print.Device;
using PelriRio.Utils;

namespace PelriRio.Print.Channel
{
    public class BRAVATIXChannelSpp : BRAVATIXChannelBase
    {
        private const string Tag = "BRAVATIXChannelSpp:";
        /// <summary>
        /// Replaced with a new client on every ConnectStream and set to null by ClosePrinter.
        /// sendBuf uses it directly.
        /// </summary>
        private BluetoothClient m_blueClient;
        /// <summary>
        /// The stream from ConnectStream. The receive thread reads it and SendData writes it. It is
        /// null after ClosePrinter.
        /// </summary>
        private NetworkStream myNetStream;
        /// <summary>
        /// Set only when a discovery loop completes. It lets SearchSppPrinterWithThread skip
        /// rescans unless a refresh is asked for.
        /// </summary>
        public static bool BluePrinterSearched;
        /// <summary>
        /// A search that finds this set returns at once instead of running a second scan.
        /// </summary>
        private static bool bOnSearching;
        private static IntPtr m_mainwnd;

        /// <summary>
        /// Keyed by device name. Add throws on a duplicate name, and the search's catch then ends
        /// that scan early.
        /// </summary>
        public static Dictionary<string, BRAVATIXChannelSpp> BluePrinterList = new Dictionary<string, BRAVATIXChannelSpp>();
        public BluetoothAddress MDeviceAddress { get; private set; }

        /// <summary>
        /// If the client cannot be created, the failure is only logged and m_blueClient stays null.
        /// ConnectStream retries creating it.
        /// </summary>
        public BRAVATIXChannelSpp()
        {
            try
            {
                m_blueClient = new BluetoothClient();
            }
            catch (Exception e)
            {
                Clog.W(Tag + e.Message);
            }
        }

        public BRAVATIXChannelSpp(BluetoothAddress addr)
        {
            MDeviceAddress = addr;
            try
            {
                m_blueClient = new BluetoothClient();
            }
            catch (Exception e)
            {
                Clog.W(Tag + e.Message);
            }
        }
        public void SetAddress(BluetoothAddress addr)
        {
            // Closing first tears down any connection to the old address. If one was open, this
            // waits 10 s.
            ClosePrinter();
            MDeviceAddress = addr;
        }
        public void DoSetPin()
        {
            // Requests pairing with a fixed PIN.
            BluetoothSecurity.PairRequest(MDeviceAddress, "0000");
        }

        /// <summary>
        /// 联接打印机的SPP服务，返回收发数据的流；无法分配蓝牙时为null
        /// </summary>
        protected virtual NetworkStream ConnectStream()
        {
            // Any existing connection is closed and a fresh client is made each time. Connect
            // failures are not caught here; they reach OpenPrinter's catch.
            if (m_blueClient != null && m_blueClient.Connected)
            {
                Clog.V("!!!!原处于连接，先关闭之");
                m_blueClient.Close();
            }
            try
            {
                m_blueClient = new BluetoothClient();
            }
            catch (Exception e)
            {
                Clog.V(Tag + "分配蓝牙：" + e.Message);
                // Null tells OpenPrinter that no Bluetooth client could be allocated.
                return null;
            }
            Guid serviceClass;
            serviceClass = Guid.Parse("00001101-0000-1000-8000-00805F9B34FB");
            m_blueClient.Connect(MDeviceAddress, serviceClass);
            return m_blueClient.GetStream();
        }

        public override bool OpenPrinter(bool bOnlyCheck = false)
        {
            // Cleared first so that any failed attempt leaves the channel marked disconnected.
            Connected = false;
            Clog.V(Tag + "联接蓝牙打印机");
            try
            {
                myNetStream = ConnectStream();
                if (myNetStream == null)
                {
                    return false;
                }
                // This sets Connected to true before the receive thread starts. The thread's loop
                // only runs while Connected is true.
                SetConnectionStatus(ConnectionState.Connect);
                Clog.V("联接成功");
                // Any printer type other than T10, KP100 or DPrinter uses DeviceT20.
                switch (MUsePrinterType)
                {
                    case PrinterType.T10:
                        MPrinterDev = new DeviceT10(this);
                        break;
                    case PrinterType.KP100:
                        MPrinterDev = new DeviceKP100(this);
                        break;
                    case PrinterType.DPrinter:
                        MPrinterDev = new DeviceDPrinter(this);
                        break;
                    default:
                        MPrinterDev = new DeviceT20(this);
                        break;
                }
                threadReceiveData = new Thread(FuncReceiveData);
                threadReceiveData.Start();

                // Sent after the receive thread is running so that replies are parsed.
                MPrinterDev.SendInitialCmds(true);
                // In check mode, a background thread closes the connection after 4 s. Discovery
                // uses this.
                if (bOnlyCheck)//4秒后断开
                {
                    new Thread(() =>
                    {
                        BRAVATIXTask.Sleep(1000 * 4);
                        ClosePrinter();
                    }).Start();
                }
                return true;
            }
            catch (Exception e)
            {
                Clog.V(Tag + "联接失败:" + e.Message);
                return false;
            }
        }

        public override void ClosePrinter()
        {
            Clog.V("断开蓝牙打印机");
            // Setting this to false ends the receive loop on its next pass.
            Connected = false;    // 强制此值等于 false 状态能再次唤来

            if (m_blueClient != null && m_blueClient.Connected)
            {
                m_blueClient.Close();
                myNetStream.Close();
                // 此处关闭最要硬件猛陶缓存需要一会才刷新，再关闭接口，
                // 否则很容易次日再打开时硬件无反映问题
                BRAVATIXTask.Sleep(10000);
            }
            if (threadReceiveData != null && threadReceiveData.IsAlive)
            {
                // Stops a receive thread that is still blocked or sleeping.
                threadReceiveData.Abort();
            }
            m_blueClient = null;
            myNetStream = null;
            Clog.V(Tag + "关闭成功");
        }
        /**
         * 如检测到已存在设备，则在再次实际联接，确定是否有OS占用
         */
        public bool CheckRealConnection(string RadioCnName)
        {
            // DiscoverDevices blocks while it scans. The method returns false if the name is not
            // nearby or if a connection succeeds. It returns true only when connecting throws,
            // which it treats as the device being held elsewhere.
            BluetoothClient cn = new BluetoothClient();
            var device = cn.DiscoverDevices();
            var nameList = new List<string>();
            var addressList = new List<BluetoothAddress>();
            foreach (var item in device)
            {
                nameList.Add(item.DeviceName);
                addressList.Add(item.DeviceAddress);
            }
            if (!nameList.Contains(RadioCnName))
            {
                Clog.D("周边无此设备:" + RadioCnName);
                return false;
            }
            try
            {
                // The two lists were filled in parallel, so the first matching name's index
                // selects its address.
                cn.Connect(addressList[nameList.FindIndex(x => x.Equals(RadioCnName))], BluetoothService.SerialPort);
                cn.Close();
                Clog.D("能再次联接:" + RadioCnName);
                return false;
            }
            catch (Exception e)
            {
                Clog.W(Tag + "再次去联接" + e.Message);
                return true;
            }
        }
        /**
         * 蓝牙发送字符串函数（中文经过GB2312转换）
         */
        public int sendString(string str)
        {
            // Encoding.Default uses the machine's default code page, so the bytes depend on the
            // system.
            byte[] data = System.Text.Encoding.Default.GetBytes(str);
            return sendBuf(data);
        }

        /**
         * 蓝牙发送Byte[]函数
         */
        public int sendBuf(byte[] sendData)
        {
            // Uses the client's stream rather than myNetStream. It returns the byte count on
            // success and 0 if the write throws. GetStream is outside the try, so its failure
            // propagates.
            NetworkStream ns = m_blueClient.GetStream();
            int ret;
            try
            {
                ns.Write(sendData, 0, sendData.Length);
                Clog.V("发送成功" + sendData.Length);
                return sendData.Length;
            }
            catch (Exception e)
            {
                Clog.V("发送失败" + e.Message);
                ret = 0;
            }
            return ret;
        }

        /**
         * 数据接收线程函数
         */
        private void FuncReceiveData()
        {
            Clog.V("BLUE-SPP接收：开始");
            try
            {
                // idle counts consecutive one-second waits with no data, and any data resets it.
                // The check compares the old value, so it fires from the 12th empty poll. On the
                // 16th, idle exceeds 15 and the loop ends, about 16 s of silence.
                int idle = 0;
                while (Connected)
                {
                    byte[] buffer = new byte[128];
                    if (myNetStream.DataAvailable)
                    {
                        idle = 0;
                        // Reads at most 64 bytes per pass into the 128-byte buffer.
                        int available = myNetStream.Read(buffer, 0, 64);
                        myNetStream.Flush();
                        Clog.D("RS:" + BRAVATIXString.ByteToHexStr(buffer, available));
                        MPrinterDev.DoAnalysisRespond(buffer, available);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                        if (idle++ > 10)    // 10秒为写的闲置时间
                        {
                            Clog.V("SPP接收：很久未通信，检查是否断开");
                            if (nIdleWrite > 10)
                            {
                                // A status query is sent only if writes have also been idle for
                                // more than 10.
                                QueryPrintingStatus();
                            }
                            if (idle > 15)
                            {
                                Clog.V("SPP接收：连接已断开,通知下线，结束循环");
                                Connected = false;
                            }
                        }
                    }
                }
            }
            catch (SocketException se)
            {
                Clog.V("SPP接收：连接被关闭: " + se.SocketErrorCode.ToString());
            }
            catch (Exception e)
            {
                Clog.V("SPP接收：意外-" + e.Message);
            }
            // Runs after a normal exit or an exception. It reports the disconnect through the
            // callback and passes status 1024 to the device.
            SetConnectionStatus(ConnectionState.Disconnect);
            MPrinterDev.SetDeviceStatus(1024);
            Clog.V("SPP接收：退出");
        }
        public override void SetConnectionStatus(ConnectionState status)
        {
            // Connected is derived from status. The callback receives MDoPrint and the status as
            // an int.
            Connected = status == ConnectionState.Connect;
            if (MCallback != null)
            {
                MCallback.OnPrintRespond(MDoPrint, (int)status, "");
            }
        }
        public override bool SendData(byte[] buffer)
        {
            // Logs at most the first 20 bytes.
            Clog.D("SEND:" + BRAVATIXString.ByteToHexStr(buffer, 20));
            try
            {
                if (myNetStream != null)
                {
                    myNetStream.Write(buffer, 0, buffer.Length);
                    myNetStream.Flush();
                    // Only this overload updates the write clock that the idle check reads. It
                    // returns false when there is no stream or the write throws.
                    UpdateWriteClock();
                    return true;
                }
            }
            catch (Exception e)
            {
                Clog.V("SendData：" + e.Message);
            }
            return false;
        }
        public override bool SendData(byte[] buffer, int offset, int len)
        {
            // Logs up to 20 bytes starting at offset. It does not update the write clock.
            Clog.D("SEND:" + BRAVATIXString.ByteToHexStr(buffer, offset, 20));
            try
            {
                if (myNetStream != null)
                {
                    myNetStream.Write(buffer, offset, len);
                    myNetStream.Flush();
                    return true;
                }
            }
            catch (Exception e)
            {
                Clog.V("SendData:" + e.Message);
            }
            return false;
        }
        /**
         * 检测系统蓝牙硬件是否启用
         */
        public static bool CheckBluetoothStatus()
        {
            // Uses a WMI query over plug-and-play entities whose name contains Bluetooth. It
            // returns true at the first one whose Status is OK, ignoring case, and false if none
            // is found.
            bool isBluetoothEnabled = false;
            // 创建一个ManagementObjectSearcher来查询蓝牙设备
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%Bluetooth%'");

            // 遍历查询结果
            foreach (var managementObject in searcher.Get().Cast<ManagementObject>())
            {
                if ((managementObject["Status"] != null && managementObject["Status"].ToString().Equals("OK", StringComparison.OrdinalIgnoreCase)))
                {
                    Console.WriteLine($"找到启用的蓝牙设备: {managementObject["Caption"]}");
                    return true;
                }
            }
            return isBluetoothEnabled;
        }
        //-----------------------------------------------------------------
        /**
         * 异步搜索打印机，结果通过消息返回
         */
        public static void SearchSppPrinterWithThread(IntPtr wndHandle, bool bRefresh)
        {
            // Skips a new scan after a completed one unless bRefresh is set.
            if (BluePrinterSearched && !bRefresh)
            {
                return;
            }
            // The handle is stored before the thread starts so that the result message reaches it.
            m_mainwnd = wndHandle;
            new Thread(DoSearchBluePrinter).Start();
        }

        /**
         * 搜索蓝牙打印机
         */
        static private void DoSearchBluePrinter()
        {
            if (bOnSearching)
            {
                return;
            }
            bOnSearching = true;
            Clog.V("蓝牙搜索:开始");
            int n;
            try
            {
                BluetoothClient cn = new BluetoothClient();
                BluetoothRadio.Default.Mode = RadioMode.Discoverable;
                BluetoothDeviceInfo[] devices = cn.DiscoverDevices().ToArray();
                // The list is cleared only after discovery returns, so the old list stays visible
                // during the scan.
                BluePrinterList.Clear();
                foreach (BluetoothDeviceInfo info in devices)
                {
                    // Only devices whose class-of-device Device value equals 1664 are kept.
                    if ((int)info.ClassOfDevice.Device != 1664)
                    {
                        continue;
                    }
                    BRAVATIXChannelSpp printer = new BRAVATIXChannelSpp
                    {
                        PrinterName = info.DeviceName,
                        MDeviceAddress = info.DeviceAddress,
                        m_DPI = 203,
                        m_RFID = false
                    };
                    // Connects, then schedules a close after 4 s. The result is ignored, so the
                    // device is listed even if connecting failed.
                    printer.OpenPrinter(true);
                    BluePrinterList.Add(printer.PrinterName, printer);
                }
                BluePrinterSearched = true;
            }
            catch (Exception e)
            {
                Clog.V("蓝牙搜索：" + e.Message);
            }
            Clog.V("蓝牙:发现" + (n = BluePrinterList.Count) + "台设备");
            // Reset even after an exception so later searches can run.
            bOnSearching = false;
            if (m_mainwnd != null)
            {
                MsgAny msgAny = default(MsgAny);
                // The device count goes in the message's numeric parameter.
                WinUtils.PostMessage(m_mainwnd, 2065, BluePrinterList.Count, ref msgAny);
            }
        }

        /**
         * 通过打印机名称获取已搜索的打印机实例
         */
        static public bool CheckBlueExist(string printer)
        {
            // Uses the same case-sensitive name match as Get. The printer argument must not be
            // null.
            foreach (var item in BluePrinterList)
            {
                if (printer.Equals(item.Value.PrinterName))
                {
                    return true;
                }
            }
            return false;
        }

        /**
         * 通过打印机名称获取已搜索的打印机实例
         */
        static public BRAVATIXChannelSpp Get(string printer)
        {
            foreach (var item in BluePrinterList)
            {
                if (printer.Equals(item.Value.PrinterName))
                {
                    return item.Value;
                }
            }
            return null;
        }

        public override void OpenPrinterTest()
        {
            // Marks the channel connected and attaches a DeviceT10 without opening a connection.
            Connected = true;
            MPrinterDev = new DeviceT10(this);
        }

        public string GetPortName()
        {
            // MDeviceAddress must be set; the parameterless constructor leaves it null.
            return MDeviceAddress.ToString();
        }
    }
}
