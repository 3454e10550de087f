/*
 * Converts a GDI icon into a frozen WPF ImageSource by way of a temporary GDI bitmap handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelnoRa
{
    public static class IconHelper
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(nint hObject);
        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            nint hicon;
            using (var bitmap = icon.ToBitmap())
            {
                hicon = bitmap.GetHbitmap();
            }
            BitmapSource bitmapSource;
            try
            {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hicon, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                DeleteObject(hicon);
                throw;
            }
            // The BitmapSource holds its own copy of the pixels, so the handle can be freed here.
            // A failed free throws with the last Win32 error.
            if (!DeleteObject(hicon))
            {
                throw new Win32Exception();
            }
            return bitmapSource.GetAsFrozen() as ImageSource;
        }
    }
}
