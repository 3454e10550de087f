using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelriRio.Utils
{
	/// <summary>
	/// GDI 位图、图片内容、文件转为 WPF 图像；结果已冻结，可在其他线程使用
	/// </summary>
	public static class BRAVATIXBitmapImage
	{
		public static BitmapImage BitmapToBitmapImage(this System.Drawing.Bitmap bmp)
		{
			if (bmp == null) return null;
			MemoryStream ms = new MemoryStream();
			bmp.Save(ms, ImageFormat.Png);
			ms.Position = 0;
			return FromStream(ms);
		}

		public static BitmapImage Base64StringToBitmapImage(string base64)
		{
			try
			{
				return FromStream(new MemoryStream(Convert.FromBase64String(base64)));
			}
			catch (Exception ex)
			{
				Clog.W("图片数据错误:{0}", ex.Message);
				return null;
			}
		}

		public static ImageSource GetImageSouceFromContent(string content)
		{
			return BitmapToBitmapImage(BRAVATIXBitmap.GetImageFromContent(content));
		}

		public static BitmapImage LoadBitmapImageByPath(string path)
		{
			return BitmapToBitmapImage(BRAVATIXBitmap.LoadBmpFromFile(path));
		}

		private static BitmapImage FromStream(Stream stream)
		{
			BitmapImage img = new BitmapImage();
			img.BeginInit();
			img.CacheOption = BitmapCacheOption.OnLoad;
			img.StreamSource = stream;
			img.EndInit();
			img.Freeze();
			return img;
		}
	}
}
