/*
 * Converts font point sizes to WPF device-independent units and reads the screen DPI from the main
 * window's device transform.
 */
using System.Windows;


namespace WelviVia.gl
{
    public static class DipHelper
    {
        //WpfDIP = TrueType字体的大小 × 96/72
        const double DpiBase = 96.0;
        /// <summary>
        /// 字号转化
        /// </summary>
        /// <param name="pt">字号大小</param>
        /// <returns></returns>
        public static double PtToDip(double pt)
        {
            // A point is 1/72 inch and a DIP is 1/96 inch, so 12 pt gives 16.
            return pt * DpiBase / 72.0;
        }

        private static Point GetSystemDpiFactor()
        {
            var src = PresentationSource.FromVisual(Application.Current.MainWindow);
            // M11 and M22 are the horizontal and vertical scale to device pixels, such as 1.5 at
            // 144 DPI.
            var matrix = src.CompositionTarget.TransformToDevice;
            return new Point(matrix.M11, matrix.M22);
        }

        public static Point GetSystemDpi()
        {
            var dpiFactor = GetSystemDpiFactor();
            return new Point(dpiFactor.X * DpiBase, dpiFactor.Y * DpiBase);
        }
    }
}
