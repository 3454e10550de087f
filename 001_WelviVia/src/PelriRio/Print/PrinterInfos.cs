using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using PelriRio.Utils;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印机设备信息
    /// </summary>
    public class PrinterInfos
    {
        /// <summary>
        /// 获取打印机DPI
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static float GetDPI(string printerName)
        {
            // With no printer name, the common 203 dpi is assumed.
            if (BRAVATIXString.IsNullOrEmpty(printerName))
                return 203;
            if (IsSystemPrinter(printerName))
            {
                // For a driver printer, the DPI is the X value of the highest resolution the
                // driver lists, capped at 300. For example, 600 becomes 300. If the driver lists
                // no resolutions, GetMaxResolution returns null and -1 is returned for unknown.
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
                var pps = GetMaxResolution(pd);
                if (pps == null)
                    return -1;
                var dpi = pps.X;
                if (dpi >= 300)
                    dpi = 300;
                return dpi;
            }
            else
            {
                BRAVATIXChannelUsb ch = BRAVATIXChannelUsb.Get(printerName);
                if (ch != null)
                {
                    // An m_DPI of 0 means the USB channel has not reported a DPI yet. In that case
                    // the model name decides between 300 and 203.
                    if (ch.m_DPI == 0)
                    {
                        if (printerName.Contains("900C") || printerName.Contains("C168") || printerName.Contains("PC300") || printerName.Contains("600B") || printerName.Contains("600b"))
                            return 300;
                        return 203;
                    }
                    return ch.m_DPI;
                }
            }
            // 自研，也不是打印机驱动，多数试简单的打印小票设备
            if (printerName.Contains("-300"))
                return 300;
            // Only non-system names with no open USB channel reach this point. Names containing
            // "-300" give 300, and anything else gives -1 for unknown.
            return -1;
        }

        /// <summary>
        /// 是否系统打印机设备
        /// </summary>
        public static bool IsSystemPrinter(string printerName)
        {
            // The comparison ignores case, so a name typed in a different case still counts as
            // installed.
            foreach (string strPrinterName in PrinterSettings.InstalledPrinters)
            {
                if (strPrinterName.Equals(printerName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 获取打印机支持的最高分辨率
        /// </summary>
        /// <param name="pd">打印文档类</param>
        /// <returns>最高分辨率，没有时为null</returns>
        public static PrinterResolution GetMaxResolution(PrintDocument pd)
        {
            return GetMaxResolution(pd.PrinterSettings);
        }

        /// <summary>
        /// 获取打印机支持的最高分辨率
        /// </summary>
        /// <param name="ps">打印机设置类</param>
        /// <returns>最高分辨率，没有时为null</returns>
        public static PrinterResolution GetMaxResolution(PrinterSettings ps)
        {
            //It retrieves the list of possible resolutions for the currently
            //selected printer, loads them into a list, and sorts them.
            PrinterResolution max_resolution = null;
            List<PrinterResolution> resolutions = new List<PrinterResolution>();
            for (int i = 0; i < ps.PrinterResolutions.Count; i++)
            {
                PrinterResolution res = ps.PrinterResolutions[i];

                resolutions.Add(res);
            }
            // CompareResolutions sorts in descending order, so index 0 holds the largest X*Y. An
            // empty list leaves the result null.
            resolutions.Sort(CompareResolutions);
            if (resolutions.Count > 0)
            {
                max_resolution = resolutions[0];
            }
            resolutions.Clear();
            resolutions = null;
            return max_resolution;
        }

        /// <summary>
        /// The operands are reversed (B before A), which gives descending order by pixel area. For
        /// example, 300x300 (90000) sorts ahead of 203x203 (41209). Equal areas compare as 0 and
        /// keep no defined order.
        /// </summary>
        public static int CompareResolutions(PrinterResolution A, PrinterResolution B)
        {
            if (B.X * B.Y > A.X * A.Y) return 1;
            if (B.X * B.Y < A.X * A.Y) return -1;
            return 0;
        }
    }
}
