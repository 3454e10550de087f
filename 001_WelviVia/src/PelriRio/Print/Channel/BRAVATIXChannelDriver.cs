/*
 * Builds a shared, name-keyed table of printers known to Windows and fills in a DPI value for
 * each. It takes the installed printers first, then the network printers from EnumPrinters. Names
 * containing "!!" are looked up again by name. A search runs on a worker thread. It clears the
 * static dictionary, refills it, posts window message 2049, then reads each printer's largest
 * resolution. It caps that value at 300, saves it to the PRN settings section, and posts 2049
 * again. The instance channel methods do no I/O and report success.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using PelriRio.core;
using PelriRio.Utils;

namespace PelriRio.Print.Channel
{
    public class BRAVATIXChannelDriver : BRAVATIXChannelBase
    {
        /// <summary>
        /// Set only by SearchDriverPrinterThread before it starts the search.
        /// SearchDriverPrinterWithThread leaves it as it was.
        /// </summary>
        private static IntPtr m_mainwnd;
        /// <summary>
        /// Cleared and refilled by every search. Get scans it by PrinterName.
        /// </summary>
        public static readonly Dictionary<string, BRAVATIXChannelDriver> GListPrinterDriver = new Dictionary<string, BRAVATIXChannelDriver>();
        public BRAVATIXChannelDriver()
        {
        }
        /// <summary>
        /// Reports success without writing anything. Output for these printers goes through the
        /// Windows driver.
        /// </summary>
        public override bool SendData(byte[] buffer)
        {
            return true;
        }
        public override bool SendData(byte[] buffer, int offset, int len)
        {
            return true;
        }

        /**
         * 打开打印机的传输通道，windows驱动实现的情况下，只进行判断
         */
        public override bool OpenPrinter(bool bOnlyCheck = false)
        {
            // Always succeeds; bOnlyCheck is not used.
            return true;
        }
        public override void OpenPrinterTest()
        {
        }

        /**
         * 关闭打印机的通讯通道，windows驱动实现的情况下，只进行判断
         */
        public override void ClosePrinter()
        {
        }

        /// <summary>
        /// The handle is stored before the thread starts so that the search posts its messages to
        /// it.
        /// </summary>
        public static void SearchDriverPrinterThread(IntPtr handle)
        {
            m_mainwnd = handle;
            new Thread(SearchDriverPrinter).Start();
        }
        /**
         * 搜索普通驱动打印机
         */
        public static void SearchDriverPrinter()
        {
            // Always true here. Together with query, it gates the second message after the
            // resolution pass.
            bool notifyCaller = true;
            // Clearing first drops printers that were removed since the last search.
            GListPrinterDriver.Clear();
            //查找所有打印机, 这个可以查蓝牙打印机 注意！！发票打印机，cups提供的虚拟打印机也会在其中
            try
            {
                PrinterSettings.StringCollection printers;
                printers = PrinterSettings.InstalledPrinters;
                Clog.V("系统打印机共有" + printers.Count + "台");
                foreach (string printername in printers)
                {
                    // DPI starts from the stored key "DPI"+name in section PRN, defaulting to 203.
                    // The resolution pass below overwrites it.
                    var mt = new BRAVATIXChannelDriver
                    {
                        PrinterName = printername,
                        PrinterID = printername,
                        m_RFID = false,
                        m_DPI = IMJini.GetInstance().GetInt("PRN", "DPI" + printername, 203)
                    };
                    // Add throws on a duplicate name. The empty catch swallows that and any
                    // enumeration error, so this phase stops with whatever was added so far.
                    GListPrinterDriver.Add(printername, mt);
                }
            }
            catch
            {
            }
            //超星蓝牙打印机 蓝牙打印机
            List<PRINTER_INFO_1> mlist = PrinterHelper.GetEnumPrinters(PrinterEnumFlags.PRINTER_ENUM_NETWORK);
            foreach (PRINTER_INFO_1 temp in mlist)
            {
                // IndexOf returns -1 when "!!" is absent. Such names are stored directly. Names
                // containing it are resolved with a second EnumPrinters call by name.
                if (temp.pName.IndexOf("!!") == -1)
                {
                    var mt = new BRAVATIXChannelDriver
                    {
                        PrinterName = temp.pName,
                        PrinterID = temp.pName,
                        m_RFID = false,
                        m_DPI = IMJini.GetInstance().GetInt("PRN", "DPI" + temp.pName, 203)
                    };
                    // The indexer replaces an installed-printer entry with the same name instead
                    // of throwing.
                    GListPrinterDriver[temp.pName] = mt;
                    continue;
                }
                uint cbNeeded = 0;
                uint NoPrinters = 0;
                uint cbBuf = 0;
                string printername = temp.pName;
                //查找名称为printername的打印机需要分配的字节数
                PrinterHelper.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_NAME, printername, 1, IntPtr.Zero, cbBuf, ref cbNeeded, ref NoPrinters);
                //如果需要非0字节
                if (cbNeeded != 0)
                {
                    //分配所需大小的内存
                    IntPtr pAddr = Marshal.AllocHGlobal((int)cbNeeded);
                    cbBuf = cbNeeded;
                    //获取打印机信息
                    PrinterHelper.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_NAME, printername, 1, pAddr, cbBuf, ref cbNeeded, ref NoPrinters);
                    // The second call fills pAddr, and NoPrinters gives how many PRINTER_INFO_1
                    // records it holds.
                    PRINTER_INFO_1[] Info = new PRINTER_INFO_1[NoPrinters];
                    long offset = pAddr.ToInt64();
                    Type type = typeof(PRINTER_INFO_1);
                    int increment = Marshal.SizeOf(type);
                    //逐一获取各个返回的打印机信息并付给PRINTER_INFO结构实例
                    for (int i = 0; i < NoPrinters; i++)
                    {
                        // Records are read one after another. For example, if increment were 16,
                        // the second record would be read at pAddr+16.
                        Info[i] = (PRINTER_INFO_1)Marshal.PtrToStructure(new IntPtr(offset), type);
                        offset += increment;
                        // Each returned record writes the same key, so one entry per name remains,
                        // built without a DPI value.
                        var mt = new BRAVATIXChannelDriver
                        {
                            PrinterName = temp.pName,
                            PrinterID = temp.pName,
                            m_RFID = false
                        };
                        GListPrinterDriver[temp.pName] = mt;
                    }
                    //释放内存
                    Marshal.FreeHGlobal(pAddr);
                }
            }

            if (m_mainwnd != null)
            {
                MsgAny msg = new MsgAny();
                WinUtils.PostMessage(m_mainwnd, 2049, 0, ref msg);
                // 创建打印文档对象  
                bool query = false;
                foreach (var item in GListPrinterDriver)
                {
                    var pd = new PrintDocument();
                    pd.PrinterSettings.DefaultPageSettings.PrinterSettings.PrinterName = item.Key;
                    // The DPI becomes the horizontal resolution of the largest-area mode, capped
                    // at 300. For example, 600x600 gives 300, while 203x203 stays 203.
                    item.Value.m_DPI = GetMaxResolution(pd).X;
                    if (item.Value.m_DPI >= 300)
                    {
                        item.Value.m_DPI = 300;
                    }
                    IMJini.GetInstance().PutInt("PRN", "DPI" + item.Key, item.Value.m_DPI).Commit();
                    // Becomes true only if the table has at least one printer, so an empty table
                    // skips the second message.
                    query = true;
                }
                if (m_mainwnd != null && notifyCaller && query)
                {
                    MsgAny msg2 = new MsgAny();
                    WinUtils.PostMessage(m_mainwnd, 2049, 0, ref msg2);
                }
            }
        }

        public static PrinterResolution GetMaxResolution(PrintDocument pd)
        {
            PrinterSettings ps = pd.PrinterSettings;
            return GetMaxResolution(ps);
        }
        public static PrinterResolution GetMaxResolution(PrinterSettings ps)
        {
            // Copies all resolutions, sorts them largest area first, and returns the first one, or
            // null when the printer reports none.
            PrinterResolution pkResolution = null;
            List<PrinterResolution> Reso = new List<PrinterResolution>();
            for (int j = 0; j < ps.PrinterResolutions.Count; j++)
            {
                PrinterResolution rs = ps.PrinterResolutions[j];
                Reso.Add(rs);
            }
            Reso.Sort(CompareResolutions);
            if (Reso.Count > 0)
            {
                pkResolution = Reso[0];
            }
            Reso.Clear();
            Reso = null;
            return pkResolution;
        }
        /// <summary>
        /// Orders by X*Y descending. For example, A=203x203 (41209) and B=300x300 (90000) returns
        /// 1, so B sorts first. Equal areas return 0.
        /// </summary>
        public static int CompareResolutions(PrinterResolution A, PrinterResolution B)
        {
            if (B.X * B.Y > A.X * A.Y)
            {
                return 1;
            }
            else
            {
                if (B.X * B.Y < A.X * A.Y)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
        /**
         * 异步搜索打印机，结果通过消息返回
         */
        public static void SearchDriverPrinterWithThread()
        {
            // Does not set m_mainwnd, so messages go to whatever handle an earlier call stored.
            new Thread(() =>
            {
                SearchDriverPrinter();
            }).Start();
        }

        /**
         * 通过打印机名称获取已搜索的打印机实例列表
         */
        public static BRAVATIXChannelDriver Get(string printer)
        {
            // Linear, case-sensitive match on PrinterName, returning null when nothing matches.
            // The printer argument must not be null.
            foreach (var item in GListPrinterDriver)
            {
                if (printer.Equals(item.Value.PrinterName))
                {
                    return item.Value;
                }
            }
            return null;
        }
    }

}
