using System;
using System.Runtime.InteropServices;

namespace ToastNotifications
{
    internal static class NativeMethods
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern bool AnimateWindow(IntPtr hWnd, int dwTime, int dwFlags);

        [DllImport("Gdi32.dll")]
        internal static extern IntPtr CreateRoundRectRgn
      (
         int nLeftRect,     // x-coordinate of upper-left corner
         int nTopRect,      // y-coordinate of upper-left corner
         int nRightRect,    // x-coordinate of lower-right corner
         int nBottomRect,   // y-coordinate of lower-right corner
         int nWidthEllipse, // width of ellipse
         int nHeightEllipse // height of ellipse
      );
    }
}
