using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace PelriRio.Utils
{
	/// <summary>
	/// 位图工具。图片内容(content)是 base64 的 PNG("iV..."), 或 SVG 文本("&lt;svg...")
	/// </summary>
	public partial class BRAVATIXBitmap
	{
		public static bool IsSvgStr(string s)
		{
			return s != null && s.TrimStart().StartsWith("<") && s.Contains("<svg");
		}

		public static Bitmap Svg2Bitmap(string svg, float w = 0, float h = 0, int dpi = 96)
		{
			try
			{
				var doc = Svg.SvgDocument.FromSvg<Svg.SvgDocument>(svg);
				if (w > 0 && h > 0) return doc.Draw((int)w, (int)h);
				return doc.Draw();
			}
			catch (Exception ex)
			{
				Clog.W("SVG错误:{0}", ex.Message);
				return null;
			}
		}

		/// <summary>
		/// 由图片内容得到位图; bScale 且 w,h 大于0 时缩放到 w x h
		/// </summary>
		public static Bitmap GetImageFromContent(string content, float w = 0, float h = 0, bool bScale = false)
		{
			if (string.IsNullOrEmpty(content)) return null;
			Bitmap bmp = IsSvgStr(content) ? Svg2Bitmap(content, w, h) : Base64ToBitmap(content);
			if (bmp != null && bScale && w > 0 && h > 0 && (bmp.Width != (int)w || bmp.Height != (int)h))
			{
				bmp = ToScale(bmp, (int)w, (int)h);
			}
			return bmp;
		}

		public static Bitmap Base64ToBitmap(string base64)
		{
			if (string.IsNullOrEmpty(base64)) return null;
			try
			{
				using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64.Trim())))
				{
					return new Bitmap(Image.FromStream(ms));
				}
			}
			catch (Exception ex)
			{
				Clog.W("图片数据错误:{0}", ex.Message);
				return null;
			}
		}

		public static string BitmapToBase64String(Bitmap bmp)
		{
			if (bmp == null) return "";
			using (MemoryStream ms = new MemoryStream())
			{
				bmp.Save(ms, ImageFormat.Png);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// 读图片文件(不锁定文件), 失败时返回 null
		/// </summary>
		public static Bitmap LoadBmpFromFile(string path)
		{
			try
			{
				if (!File.Exists(path)) return null;
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					return new Bitmap(Image.FromStream(fs));
				}
			}
			catch (Exception ex)
			{
				Clog.W("读图片失败:{0}:{1}", path, ex.Message);
				return null;
			}
		}

		public static string LoadBmpContentFromFile(string path)
		{
			return BitmapToBase64String(LoadBmpFromFile(path));
		}

		public static Bitmap LoadSvgFile(string path, float w, float h, bool bScale)
		{
			return File.Exists(path) ? GetImageFromContent(File.ReadAllText(path), w, h, bScale) : null;
		}

		/// <summary>
		/// 读图片文件, 返回其内容(base64 PNG)
		/// </summary>
		public static string LoadBitmapContentFromFile(string path, out Bitmap bmp)
		{
			bmp = LoadBmpFromFile(path);
			return bmp == null ? null : BitmapToBase64String(bmp);
		}

		public static Bitmap LoadBmpFromUrl(string url)
		{
			try
			{
				using (WebClient wc = new WebClient())
				using (MemoryStream ms = new MemoryStream(wc.DownloadData(url)))
				{
					return new Bitmap(Image.FromStream(ms));
				}
			}
			catch (Exception ex)
			{
				Clog.W("下载图片失败:{0}:{1}", url, ex.Message);
				return null;
			}
		}

		public static string LoadBitmapContentFromUrl(string url, out Bitmap bmp)
		{
			bmp = LoadBmpFromUrl(url);
			return bmp == null ? null : BitmapToBase64String(bmp);
		}

		/// <summary>
		/// 选择图片文件, 返回路径; 取消时为 null
		/// </summary>
		public static string SelectBitmapFile()
		{
			using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Image|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.svg|*.*|*.*" })
			{
				return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
			}
		}

		/// <summary>
		/// 选择图片文件, 返回其内容; 取消时为 null
		/// </summary>
		public static string SelectBitmapFile(out Bitmap bmp)
		{
			bmp = null;
			string path = SelectBitmapFile();
			return path == null ? null : LoadBitmapContentFromFile(path, out bmp);
		}

		/// <summary>
		/// 验证码图片
		/// </summary>
		public static Bitmap BuildRandomPic(string code)
		{
			Random rnd = new Random();
			Bitmap bmp = new Bitmap(code.Length * 20 + 10, 32);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold))
			{
				g.Clear(Color.White);
				for (int i = 0; i < 6; i++)
				{
					g.DrawLine(Pens.Silver, rnd.Next(bmp.Width), rnd.Next(bmp.Height), rnd.Next(bmp.Width), rnd.Next(bmp.Height));
				}
				for (int i = 0; i < code.Length; i++)
				{
					g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 5 + i * 20, rnd.Next(0, 6));
				}
			}
			return bmp;
		}

		/// <summary>
		/// 灰度不低于阈值的点变为透明
		/// </summary>
		public static Bitmap ToTransparent(Bitmap bmp, int threshold)
		{
			if (bmp == null) return null;
			return MapPixels(bmp, c => ToGrayColor(c.R, c.G, c.B) >= threshold ? Color.Transparent : c);
		}

		public static Bitmap CreateBitmap(int w, int h, PixelFormat format)
		{
			try
			{
				return new Bitmap(Math.Max(w, 1), Math.Max(h, 1), format);
			}
			catch (Exception ex)
			{
				Clog.W("创建位图失败:{0}x{1}:{2}", w, h, ex.Message);
				return null;
			}
		}

		public static Bitmap ToCopy(Bitmap bmp)
		{
			Bitmap ret = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(ret))
			{
				g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
			}
			return ret;
		}

		/// <summary>
		/// 旋转 rotation(0~3 表示 90 度的倍数, 其他按角度) 顺时针
		/// </summary>
		public static Bitmap BmpRotate(Bitmap bmp, int rotation)
		{
			int r = UnitConvert.NormalDirection(rotation);
			if (bmp == null || r == 0) return bmp;
			Bitmap ret = ToCopy(bmp);
			ret.RotateFlip(r == 1 ? RotateFlipType.Rotate90FlipNone : r == 2 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.Rotate270FlipNone);
			return ret;
		}

		/// <summary>
		/// 镜像: 1=左右, 2=上下, 其他=两者
		/// </summary>
		public static Bitmap BmpMirror(Bitmap bmp, int mirror)
		{
			Bitmap ret = ToCopy(bmp);
			ret.RotateFlip(mirror == 1 ? RotateFlipType.RotateNoneFlipX : mirror == 2 ? RotateFlipType.RotateNoneFlipY : RotateFlipType.RotateNoneFlipXY);
			return ret;
		}

		public static Bitmap ToScale(Bitmap bmp, int w, int h)
		{
			return Scale(bmp, w, h, InterpolationMode.HighQualityBicubic);
		}

		public static Bitmap ToScaleNoAntialias(Bitmap bmp, int w, int h)
		{
			return Scale(bmp, w, h, InterpolationMode.NearestNeighbor);
		}

		/// <summary>
		/// 按比例 sx, sy 缩放
		/// </summary>
		public static Bitmap ToScaleCenter(Bitmap bmp, float sx, float sy)
		{
			return ToScale(bmp, (int)Math.Ceiling(bmp.Width * sx), (int)Math.Ceiling(bmp.Height * sy));
		}

		private static Bitmap Scale(Bitmap bmp, int w, int h, InterpolationMode mode)
		{
			if (bmp == null) return null;
			Bitmap ret = new Bitmap(Math.Max(w, 1), Math.Max(h, 1), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(ret))
			{
				g.InterpolationMode = mode;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.DrawImage(bmp, new Rectangle(0, 0, ret.Width, ret.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
			}
			return ret;
		}

		public static int ToGrayColor(int r, int g, int b)
		{
			return (r * 299 + g * 587 + b * 114) / 1000;
		}

		// 逐点变换, 透明点按白色处理
		private static Bitmap MapPixels(Bitmap bmp, Func<Color, Color> f)
		{
			Bitmap ret = ToCopy(bmp);
			BitmapData bd = ret.LockBits(new Rectangle(0, 0, ret.Width, ret.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] px = new int[ret.Width * ret.Height];
			System.Runtime.InteropServices.Marshal.Copy(bd.Scan0, px, 0, px.Length);
			for (int i = 0; i < px.Length; i++)
			{
				Color c = Color.FromArgb(px[i]);
				if (c.A < 128) c = Color.White;
				px[i] = f(c).ToArgb();
			}
			System.Runtime.InteropServices.Marshal.Copy(px, 0, bd.Scan0, px.Length);
			ret.UnlockBits(bd);
			return ret;
		}

		/// <summary>
		/// 灰度低于阈值为黑, 其余为白
		/// </summary>
		public static Bitmap ToWhiteBlackBmp(Bitmap bmp, int threshold)
		{
			return MapPixels(bmp, c => ToGrayColor(c.R, c.G, c.B) < threshold ? Color.Black : Color.White);
		}

		public static Bitmap ToWhiteBlackBmpCheck(string tag, Bitmap bmp)
		{
			return bmp == null ? null : ToWhiteBlackBmp(bmp, 192);
		}

		public static Bitmap ToGray(Bitmap bmp)
		{
			return MapPixels(bmp, c => { int v = ToGrayColor(c.R, c.G, c.B); return Color.FromArgb(v, v, v); });
		}

		/// <summary>
		/// 颜色反转
		/// </summary>
		public static Bitmap ToReverse(Bitmap bmp)
		{
			return MapPixels(bmp, c => Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B));
		}

		/// <summary>
		/// 反白打印: 白底黑字变为黑底白字
		/// </summary>
		public static Bitmap ToBWReverseBmp(Bitmap bmp)
		{
			return ToReverse(bmp);
		}

		/// <summary>
		/// 霓虹效果: 与右、下相邻点的色差
		/// </summary>
		public static Bitmap ToNeonBmp(Bitmap bmp)
		{
			Bitmap src = ToGray(bmp);
			Bitmap ret = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
			for (int y = 0; y < src.Height; y++)
			{
				for (int x = 0; x < src.Width; x++)
				{
					int p = src.GetPixel(x, y).R;
					int dx = p - src.GetPixel(Math.Min(x + 1, src.Width - 1), y).R;
					int dy = p - src.GetPixel(x, Math.Min(y + 1, src.Height - 1)).R;
					int v = 255 - Math.Min(255, (int)(2 * Math.Sqrt(dx * dx + dy * dy)));
					ret.SetPixel(x, y, Color.FromArgb(v, v, v));
				}
			}
			return ret;
		}

		/// <summary>
		/// 取左上角 width x height 的部分(不超出原图)
		/// </summary>
		public static Bitmap CropAsSize(Bitmap bmp, int width, int height)
		{
			if (bmp == null) return null;
			var rect = new Rectangle(0, 0, Math.Max(1, Math.Min(width, bmp.Width)), Math.Max(1, Math.Min(height, bmp.Height)));
			return bmp.Clone(rect, bmp.PixelFormat);
		}

		/// <summary>
		/// 遮罩: 遮罩图深色处的点被去掉(透明)
		/// </summary>
		public static Bitmap SubBitmap(Bitmap bmp, Bitmap mask)
		{
			if (bmp == null || mask == null) return bmp;
			Bitmap m = ToScaleNoAntialias(mask, bmp.Width, bmp.Height);
			Bitmap ret = ToCopy(bmp);
			for (int y = 0; y < ret.Height; y++)
			{
				for (int x = 0; x < ret.Width; x++)
				{
					Color c = m.GetPixel(x, y);
					if (c.A >= 128 && ToGrayColor(c.R, c.G, c.B) < 128)
					{
						ret.SetPixel(x, y, Color.Transparent);
					}
				}
			}
			return ret;
		}
	}
}
