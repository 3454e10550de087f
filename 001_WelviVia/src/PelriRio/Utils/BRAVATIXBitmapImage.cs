using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace PelriRio.Utils
{
	/// <summary>
	/// GDI 位图转 WPF 图片
	/// </summary>
	public partial class BRAVATIXBitmapImage
	{
		/// <summary>
		/// 结果已冻结, 可在其他线程使用
		/// </summary>
		public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
		{
			if (bitmap == null) return null;
			var ms = new MemoryStream();
			bitmap.Save(ms, ImageFormat.Png);
			ms.Position = 0;
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = ms;
			image.EndInit();
			image.Freeze();
			return image;
		}
	}
}
