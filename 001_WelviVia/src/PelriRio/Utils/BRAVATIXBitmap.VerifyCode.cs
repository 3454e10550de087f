using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelriRio.Utils
{
	public partial class BRAVATIXBitmap
	{
		/// <summary>
		/// 图片验证码: 把 code 画在带干扰线和噪点的图上
		/// </summary>
		public static Bitmap BuildRandomPic(string code)
		{
			var rd = new Random();
			var bmp = new Bitmap(code.Length * 18 + 10, 32);
			using (var g = Graphics.FromImage(bmp))
			using (var font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold, GraphicsUnit.Pixel))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.Clear(Color.White);
				for (int i = 0; i < 6; i++)
				{
					using (var pen = new Pen(Color.FromArgb(rd.Next(120, 220), rd.Next(120, 220), rd.Next(120, 220))))
						g.DrawLine(pen, rd.Next(bmp.Width), rd.Next(bmp.Height), rd.Next(bmp.Width), rd.Next(bmp.Height));
				}
				for (int i = 0; i < code.Length; i++)
				{
					using (var brush = new SolidBrush(Color.FromArgb(rd.Next(0, 120), rd.Next(0, 120), rd.Next(0, 120))))
						g.DrawString(code[i].ToString(), font, brush, 5 + i * 18, rd.Next(2, 10));
				}
				for (int i = 0; i < 60; i++)
				{
					bmp.SetPixel(rd.Next(bmp.Width), rd.Next(bmp.Height), Color.FromArgb(rd.Next(256), rd.Next(256), rd.Next(256)));
				}
			}
			return bmp;
		}
	}
}
