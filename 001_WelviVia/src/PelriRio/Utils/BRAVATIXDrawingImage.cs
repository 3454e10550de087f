/*
 * Turns WPF DrawingImage vector content into pixel images. SvgToBitmap parses an SVG string with
 * the YinIDSVG reader and passes the result to ToBitmap. ToBitmap and ToBitmapImage both follow
 * the same steps. Each paints the image as a brush onto a DrawingVisual rectangle, renders that
 * into a 32-bit premultiplied RenderTargetBitmap, and encodes the result as PNG into a memory
 * stream. ToBitmap decodes that stream into a GDI+ Bitmap, and ToBitmapImage decodes it into a
 * frozen WPF BitmapImage.
 */
using System.Windows.Media;

namespace PelriRio.Utils
{
	public class BRAVATIXDrawingImage
	{
		public static System.Drawing.Bitmap SvgToBitmap
			(string svg, int width, int height, bool antialis = false, int dpi = 96)
		{
			//预览直接用库
			return ToBitmap(YinIDSVG.SvgReader.LoadFromStr(svg, new YinIDSVG.SvgReaderOptions(true)), width, height, dpi);

		}

		public static System.Drawing.Bitmap SvgToBitmapHigh(string svg)
		{

			return null;
		}

		public static System.Drawing.Bitmap ToBitmap(DrawingImage source, int width, int height, int dpi = 96)
		{
			if (source == null) return null;

			// A zero or negative size falls back to the image's own size, truncated to int, so a
			// Width of 24.7 becomes 24; a dpi of -1 means 96.
			width = width <= 0 ? (int)source.Width : width;
			height = height <= 0 ? (int)source.Height : height;
			if (dpi == -1) dpi = 96;

			// 渲染到 RenderTargetBitmap
			var drawing = new DrawingVisual();
			using (var dc = drawing.RenderOpen())
			{
				// Fill stretches the drawing to exactly width by height, so the aspect ratio can
				// change.
				dc.DrawRectangle(new ImageBrush(source) { Stretch = Stretch.Fill }, null, new System.Windows.Rect(0, 0, width, height));
			}

			var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
				width, height, dpi, dpi, PixelFormats.Pbgra32);
			rtb.Render(drawing);

			// 转为 PNG 字节流
			var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));

			using (var ms = new System.IO.MemoryStream())
			{
				encoder.Save(ms);
				// The stream is rewound so the GDI+ decoder reads the PNG from its start. The
				// returned Bitmap is copied from tmp because a Bitmap loaded from a stream keeps
				// depending on that stream.
				ms.Position = 0;

				// 返回 System.Drawing.Bitmap
				using (var tmp = new System.Drawing.Bitmap(ms))
					return new System.Drawing.Bitmap(tmp);
			}
		}
		//converting drawingimage to bitmapImage
		internal static System.Windows.Media.Imaging.BitmapImage ToBitmapImage
			(DrawingImage source, int width, int height, int dpi = 96)
		{
			if (source == null) return null;

			// Unlike ToBitmap, only exactly zero falls back to the source size, and only a dpi of
			// zero means 96.
			width = width == 0 ? (int)source.Width : width;
			height = height == 0 ? (int)source.Height : height;
			if (dpi == 0) dpi = 96;

			// 渲染到 RenderTargetBitmap
			var drawing = new DrawingVisual();
			using (var dc = drawing.RenderOpen())
			{
				// Uniform keeps the aspect ratio and leaves the unused part of the rectangle
				// transparent.
				dc.DrawRectangle(new ImageBrush(source) { Stretch = Stretch.Uniform }, null, new System.Windows.Rect(0, 0, width, height));
			}

			var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
				width, height, dpi, dpi, PixelFormats.Pbgra32);
			rtb.Render(drawing);

			// 转为 PNG 字节流
			var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));

			using (var ms = new System.IO.MemoryStream())
			{
				encoder.Save(ms);
				ms.Position = 0;
				var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = ms;
				// OnLoad decodes every pixel during EndInit, so the image no longer needs ms after
				// the using block disposes it. Freeze then makes it read-only and usable from
				// other threads.
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
				bitmapImage.Freeze();
				return bitmapImage;
			}
		}
	}
}
