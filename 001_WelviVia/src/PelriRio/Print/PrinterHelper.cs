/*
 * The program's printer list: driver printers found by BRAVATIXChannelDriver, USB printers in
 * BRAVATIXChannelUsb.TUsbOnlinePrinter and Bluetooth printers in BRAVATIXChannelSpp.BluePrinterList
 * (plus the two test channels in debug runs), and the winspool lookups behind them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace PelriRio.Print
{
    [Flags]
    public enum PrinterEnumFlags : uint
    {
        PRINTER_ENUM_DEFAULT = 0x00000001,
        PRINTER_ENUM_LOCAL = 0x00000002,
        PRINTER_ENUM_CONNECTIONS = 0x00000004,
        PRINTER_ENUM_NAME = 0x00000008,
        PRINTER_ENUM_NETWORK = 0x00000040,
    }

    public class PrinterHelper
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumPrinters(PrinterEnumFlags Flags, string Name, uint Level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        public static List<BeanPrinter> GetPrinterList(bool debug = false)
        {
            List<BeanPrinter> list = new List<BeanPrinter>();
            foreach (var name in BRAVATIXChannelDriver.GListPrinterDriver.Keys)
            {
                list.Add(new BeanPrinter(name, PrintChannelType.CHANNEL_DRIVER));
            }
            foreach (var usb in BRAVATIXChannelUsb.TUsbOnlinePrinter.Values)
            {
                list.Add(new BeanPrinter(usb.PrinterName, PrintChannelType.CHANNEL_USB));
            }
            foreach (var name in BRAVATIXChannelSpp.BluePrinterList.Keys)
            {
                list.Add(new BeanPrinter(name, PrintChannelType.CHANNEL_SPP));
            }
            if (debug)
            {
                list.Add(new BeanPrinter("USBTEST", PrintChannelType.CHANNEL_USBTEST));
                list.Add(new BeanPrinter("SPPTEST", PrintChannelType.CHANNEL_SPPTEST));
            }
            return list;
        }

        /// <summary>
        /// 按名称取USB或蓝牙打印机的通道，驱动打印机为null
        /// </summary>
        public static BRAVATIXChannelBase GetSppOrUsb(bool debug, string name)
        {
            BRAVATIXChannelBase ch = BRAVATIXChannelUsb.Get(name);
            if (ch == null && name != null)
            {
                ch = BRAVATIXChannelSpp.Get(name);
            }
            return ch;
        }

        /// <summary>
        /// 驱动打印机的端口名
        /// </summary>
        public static string GetPrinterPort(string printerName)
        {
            foreach (PRINTER_INFO_2 info in EnumInfos<PRINTER_INFO_2>(PrinterEnumFlags.PRINTER_ENUM_LOCAL | PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, 2))
            {
                if (string.Equals(info.pPrinterName, printerName))
                {
                    return info.pPortName;
                }
            }
            return "";
        }

        public static List<PRINTER_INFO_1> GetEnumPrinters(PrinterEnumFlags flags)
        {
            return EnumInfos<PRINTER_INFO_1>(flags, 1);
        }

        private static List<T> EnumInfos<T>(PrinterEnumFlags flags, uint level)
        {
            List<T> list = new List<T>();
            try
            {
                uint cbNeeded = 0, cReturned = 0;
                EnumPrinters(flags, null, level, IntPtr.Zero, 0, ref cbNeeded, ref cReturned);
                if (cbNeeded == 0)
                {
                    return list;
                }
                IntPtr pAddr = Marshal.AllocHGlobal((int)cbNeeded);
                try
                {
                    if (EnumPrinters(flags, null, level, pAddr, cbNeeded, ref cbNeeded, ref cReturned))
                    {
                        int size = Marshal.SizeOf(typeof(T));
                        for (int i = 0; i < cReturned; i++)
                        {
                            list.Add((T)Marshal.PtrToStructure(IntPtr.Add(pAddr, i * size), typeof(T)));
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pAddr);
                }
            }
            catch (Exception e)
            {
                //没有winspool(非Windows)时无此类打印机
                Clog.W("EnumPrinters:" + e.Message);
            }
            return list;
        }
    }
}
