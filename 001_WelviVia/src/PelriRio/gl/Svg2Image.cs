/*
 * Renders SVG markup or SVG files to GDI+ bitmaps with the Svg library and turns those bitmaps
 * into WPF ImageSource objects. Each conversion parses the text into an SvgDocument and draws it
 * to a System.Drawing.Bitmap. It then hands that bitmap to ToImageSource, which copies the pixels
 * out through a GDI bitmap handle. A using block disposes the intermediate bitmap once the copy
 * exists. SaveSVGImg instead writes the drawn bitmap to disk.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Windows.Interop;

namespace WelviVia.gl
{
    public class Svg2Image
    {
        /// <summary>
        /// Frees the GDI handle that GetHbitmap creates. Without this call, each ToImageSource call
        /// would keep one GDI object allocated.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public static Bitmap SVGContent2Bitmap(string svgContent, int Width, int Height)
        {
            var svg = Svg.SvgDocument.FromSvg<Svg.SvgDocument>(svgContent);
            // Draws at the requested pixel size. The caller owns the returned bitmap and must
            // dispose it, as ConvertSvgStrToDrawingImage does.
            Bitmap bmp = svg.Draw(Width, Height);
            
            return bmp;
        }
        public static ImageSource ConvertSvgStrToDrawingImage(string svgContent, int Width, int Height)
        {
            ImageSource source;
            using (Bitmap bmp = SVGContent2Bitmap(svgContent, Width, Height))
                source = ToImageSource(bmp);
            return source;


        }
        public static void SaveSVGImg(string svgpath, string imgPath)
        {
            string svgContent = File.ReadAllText(svgpath);
            var svg = Svg.SvgDocument.FromSvg<Svg.SvgDocument>(svgContent);
            // Draw with no arguments uses the size declared in the SVG document itself.
            using (Bitmap bmp = svg.Draw())
                bmp.Save(imgPath);
        }
        public static ImageSource ConvertSvgFileToDrawingImage(string svgpath)
        {
            string svgContent = File.ReadAllText(svgpath);
            var svg = Svg.SvgDocument.FromSvg<Svg.SvgDocument>(svgContent);
            ImageSource source;
            using (Bitmap bmp = svg.Draw())
                source = ToImageSource(bmp);
            return source;
        }



        public static ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr ip = bitmap.GetHbitmap();
            System.Windows.Media.ImageSource bitmapSource =
        System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap
        (ip, IntPtr.Zero, System.Windows.Int32Rect.Empty,
        BitmapSizeOptions.FromEmptyOptions());

            // A false return means the handle was not freed. The parameterless Win32Exception
            // picks up the last Win32 error, which SetLastError = true on the import keeps
            // available.
            if (!DeleteObject(ip))
            {
                throw new System.ComponentModel.Win32Exception();
            }
            return bitmapSource;
        }
    }
}
