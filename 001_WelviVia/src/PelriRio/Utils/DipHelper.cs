using System;
using System.Windows;
using System.Windows.Media;

namespace PelriRio.Utils
{
    public static class DipHelper
    {
        /// <summary>
        /// DPI基准:96
        /// </summary>
        private const double DpiBase = 96d;

        /// <summary>
        /// 毫米转换为 device-independent pixels (DIP)
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double MmToDip(double mm)
        {
            return CmToDip(mm / 10);
        }

        /// <summary>
        /// 厘米转换为 device-independent pixels (DIP)
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public static double CmToDip(double cm)
        {
            return cm * DpiBase / 2.54;
        }

        /// <summary>
        /// 英寸转换为 device-independent pixels (DIP)
        /// </summary>
        /// <param name="inch"></param>
        /// <returns></returns>
        public static double InchToDip(double inch)
        {
            return inch * DpiBase;
        }

        /// <summary>
        /// 单位转换、device-independent pixels (DIP) 转英寸
        /// </summary>
        /// <param name="dip"></param>
        /// <returns></returns>
        public static double DipToInch(double dip)
        {
            return dip / DpiBase;
        }

        /// <summary>
        /// 磅转换为 device-independent pixels (DIP)
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static double PtToDip(double pt)
        {
            return pt * DpiBase / 72d;
        }

        /// <summary>
        /// device-independent pixels (DIP) 转磅
        /// </summary>
        /// <param name="dip"></param>
        /// <returns></returns>
        public static double DipToPt(double dip)
        {
            return dip * 72d / DpiBase;
        }

        /// <summary>
        /// device-independent pixels (DIP)转厘米
        /// </summary>
        /// <param name="dip"></param>
        /// <returns></returns>
        public static double DipToCm(double dip)
        {
            return dip * 2.54 / DpiBase;
        }

        /// <summary>
        /// device-independent pixels (DIP)转毫米
        /// </summary>
        /// <param name="dip"></param>
        /// <returns></returns>
        public static double DipToMm(double dip)
        {
            return DipToCm(dip) * 10;
        }

        /// <summary>
        /// 获取系统DPI配置因子，返回真实DPI与标准DPI的倍数
        /// </summary>
        /// <returns></returns>
        private static Point GetSystemDpiFactor()
        {
            Matrix m =
                PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget
                    .TransformToDevice;
            return new Point(m.M11, m.M22);
        }

        /// <summary>
        /// 获取当前系统DPI
        /// </summary>
        /// <returns></returns>
        public static Point GetSystemDpi()
        {
            Point dpiFactor = GetSystemDpiFactor();
            return new Point(dpiFactor.X * DpiBase, dpiFactor.Y * DpiBase);
        }

        /// <summary>
        /// 获取屏幕物理DPI
        /// </summary>
        /// <param name="diagonalScreenSize">屏幕对角线尺寸（单位：英寸）</param>
        /// <returns></returns>
        public static Point GetPhysicalDpi(double diagonalScreenSize)
        {
            Point systemDpiFactor = GetSystemDpiFactor();
            double realWidth = SystemParameters.PrimaryScreenWidth * systemDpiFactor.X;
            double realHeight = SystemParameters.PrimaryScreenHeight * systemDpiFactor.Y;
            double screenRatio = realWidth / realHeight;
            double height = diagonalScreenSize / Math.Sqrt(screenRatio * screenRatio + 1);
            double width = screenRatio * height;
            double dpiX = Math.Round(realWidth / width);
            double dpiY = Math.Round(realHeight / height);
            Point physicalDpi = new Point(dpiX, dpiY);
            return physicalDpi;
        }

        /// <summary>
        /// 根据DPI获取缩放因子
        /// </summary>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static Point DpiToScaleFactor(Point dpi)
        {
            Point systemDpi = GetSystemDpi();
            double factorX = dpi.X / systemDpi.X;
            double factorY = dpi.Y / systemDpi.Y;
            return new Point(factorX, factorY);
        }

        /// <summary>
        /// 获取系统的物理DPI，并且返回当前DPI与物理DPI的比例
        /// </summary>
        /// <param name="diagonalScreenSize">屏幕对角线尺寸（单位：英寸）</param>
        /// <returns></returns>
        public static Point GetScreenIndependentScaleFactor(double diagonalScreenSize)
        {
            Point physicalDpi = GetPhysicalDpi(diagonalScreenSize);
            Point factor = DpiToScaleFactor(physicalDpi);
            return factor;
        }
    }
}
