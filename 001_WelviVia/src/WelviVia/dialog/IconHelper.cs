/*
 * Converts a System.Drawing icon into a frozen WPF ImageSource by way of a GDI bitmap handle,
 * which is released once WPF has copied it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;

namespace WelviVia.dialog
{
    public static class IconHelper
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);

        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            // GetHbitmap creates a GDI object that the caller must free, hence the DeleteObject
            // call below.
            IntPtr hICON;
            using (Bitmap bitmap = icon.ToBitmap())
            {
                hICON = bitmap.GetHbitmap();
            }
            ImageSource imageSource;
            try
            {
                imageSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hICON, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                DeleteObject(hICON);
                throw;
            }

            // SetLastError on the import lets Win32Exception pick up the failure code.
            if (!DeleteObject(hICON))
            {
                throw new System.ComponentModel.Win32Exception();
            }
            // A frozen image can be used from threads other than the one that made it.
            return imageSource.GetAsFrozen() as ImageSource;
        }
    }
}
