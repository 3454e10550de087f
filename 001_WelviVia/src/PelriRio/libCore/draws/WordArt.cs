/*
 * Draws text effects with GDI+ onto a Graphics the caller supplies: sheared shadow text, a
 * one-pixel overlay, a stacked offset shadow, a mirrored reflection, a drop shadow, image-filled
 * text, slanted text, gradient text, a ring of rotated text, and a glow bitmap. Most methods
 * measure the string with MeasureString and subtract its size from the given Width and Height to
 * place it. Several methods change g's transform. DrawProject and the rotating method reset it,
 * but DrawDaoyin and Slide leave a translation on g, so later drawing on the same Graphics
 * inherits it. ImageLightEffect is static and returns a new Bitmap instead of drawing on a
 * caller's surface.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WelviVia.libCore.draws
{
    internal class WordArt
    {
        public WordArt()
        {

        }

        /// <summary>
        /// 画矩阵变形文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="tex"></param>
        public void DrawProject(Graphics g, int Width, int Height, string tex)
        {
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;//文字高质量和使它平滑
            g.SmoothingMode = SmoothingMode.AntiAlias;//高质量和低速度呈现
            Font font = new Font("Times New Roman", 48);//对象
            // Shear, Scale and Translate are each prepended by default, so a point is translated
            // first, then scaled, then sheared. Example: (0,30) is translated to (130,118), scaled
            // to (130,59), then sheared to x = 130 - 1.5*59 = 41.5, giving (41.5,59).
            Matrix matrix = new Matrix();//参数Matrix，它指定应用于绘制图像的转换
                                         //第一个位置是X轴，第二个参数是Y轴。
                                         //Matrix.Shear 从PointF对象的 X 或 Y 值，截去某个角度
            matrix.Shear(-1.5f, 0f);//实例化矩阵   
            //WidthScaleArg, HeightScaleArg：
            matrix.Scale(1f, (float)0.5);//将 X 乘以 WidthScaleArg，将 Y 乘以 HeightScaleArg
            //将 X 方向上的平移和 Y 方向上的平移添加到当前矩阵，添加在矩阵上
            matrix.Translate(130, 88);
            // Assigning Transform replaces any transform g already had.
            g.Transform = matrix;//图形专业绘图    
            //实例化画笔,阴影效果
            SolidBrush solidBrushTransparent = new SolidBrush(Color.Gray);
            SolidBrush solidBrushBlue = new SolidBrush(Color.BlueViolet);
            string drawStr = "博客园";
            //绘制文字
            g.DrawString(drawStr, font, solidBrushTransparent, new PointF(0f, 30f));
            // Resetting before the second draw keeps the violet copy untransformed at (0,30), over
            // the squashed gray copy, and leaves g with the identity transform on return.
            g.ResetTransform();//重置
            g.DrawString(drawStr, font, solidBrushBlue, new PointF(0, 30));
            font.Dispose();
            matrix.Dispose();
            solidBrushTransparent.Dispose();
            solidBrushBlue.Dispose();
        }
        /// <summary>
        /// 复叠图像文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        public void DrawFUd(Graphics g, int Width, int Height, string text)
        {
            var blackBrush = Brushes.Black;
            var whiteBrush = Brushes.White;
            var font = new Font("宋体", Convert.ToInt16(40), FontStyle.Regular);
            var length = g.MeasureString(text, font);
            //居中
            float txtLeft = (Width - Convert.ToInt16(length.Width)) / 2;
            float txtTop = (Height - Convert.ToInt16(length.Height)) / 2;
            //复叠
            g.DrawString(text, font, blackBrush, txtLeft + 1, txtTop + 1);
            g.DrawString(text, font, whiteBrush, txtLeft, txtTop);
        }
        /// <summary>
        /// 偏移的阴影文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        public void DrawYinb(Graphics g, int Width, int Height, string text)
        {
            int i = 0;
            var blackBrush = Brushes.Black;
            var whiteBrush = Brushes.Violet;
            var font = new Font("Times New Roman", Convert.ToInt16(40), FontStyle.Regular);
            // Clearing to white wipes anything the caller has already drawn on g.
            g.Clear(Color.White);//清空 
            var length = g.MeasureString(text, font);
            //居中
            float txtLeft = (Width - Convert.ToInt16(length.Width)) / 2;
            // Dividing the vertical slack by 3 puts the text in the upper part of the area, and
            // the shadow grows downward from there.
            float txtTop = (Height - Convert.ToInt16(length.Height)) / 3;
            //偏移
            for (; i < Convert.ToInt16(20); i++)
            {
                g.DrawString(text, font, blackBrush, txtLeft - i, txtTop + i);
            }
            // The violet copy drawn last at the original point covers the i=0 black copy, so only
            // the extrusion shows around it.
            g.DrawString(text, font, whiteBrush, txtLeft, txtTop);
        }
        /// <summary>
        /// 倒影效果
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        public void DrawDaoyin(Graphics g, int Width, int Height, string text)
        {
            var grayBrush = Brushes.Gray;
            var blackBrush = Brushes.Black;
            var font = new Font("幼圆", Convert.ToInt16(40), FontStyle.Regular);
            var length = g.MeasureString(text, font);
            //居中
            int txtLeft = (Width - Convert.ToInt16(length.Width)) / 2;
            int txtTop = (Height - Convert.ToInt16(length.Height)) / 2;

            // This translation stays on g after return, because only the later flip is saved and
            // restored.
            g.TranslateTransform(txtLeft, txtTop);//偏移指定
            int cellAscent = font.FontFamily.GetCellAscent(font.Style);
            int lineSpacing = font.FontFamily.GetLineSpacing(font.Style);
            // dx is the ascent in pixels: line height times cell ascent over line spacing.
            // Multiplying before dividing keeps the integer result from truncating to zero; for
            // example 53*1854/2355 = 41.
            int dx = Convert.ToInt16(font.GetHeight(g)) * cellAscent / lineSpacing;
            GraphicsState stage = g.Save();//图形状态
            // Flipping y mirrors the text about y=0. The gray copy drawn at -dx in flipped space
            // puts its baseline on 0, and the glyphs hang below it upside down as a reflection.
            g.ScaleTransform(1.0f, -1.0f);//缩放大小
            g.DrawString(text, font, grayBrush, 0, -dx);
            // Restoring removes only the flip and keeps the translation, so the black text drawn
            // at -dx has its baseline on y=0, touching the reflection's baseline.
            g.Restore(stage);
            g.DrawString(text, font, blackBrush, 0, -dx);
        }
        /// <summary>
        /// 阴影文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        private void 阴影文字(Graphics g, int Width, int Height, string text)
        {
            var grayBrush = Brushes.Gray;
            var blackBrush = Brushes.Black;
            var font = new Font("幼圆", Convert.ToInt16(40), FontStyle.Regular);
            //C# Gdiplus 文字获取坐标 DrawString 居中第起始点
            var length = g.MeasureString(text, font);
            // Dividing the slack by 4 and 3 puts the text left of and above center. The gray copy
            // is drawn first, 20 pixels right and down, so the black text covers part of it.
            float txtLeft = (Width - Convert.ToInt16(length.Width)) / 4;
            float txtTop = (Height - Convert.ToInt16(length.Height)) / 3;

            g.DrawString(text, font, grayBrush, txtLeft + Convert.ToInt16(20), txtTop + Convert.ToInt16(20));
            g.DrawString(text, font, blackBrush, txtLeft, txtTop);
        }
        /// <summary>
        /// 填充图像文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        private void FillImage(Graphics g, int Width, int Height, string text)
        {
            // The image is loaded from the startup folder on every call; Image.FromFile throws
            // FileNotFoundException if the file is absent. TextureBrush tiles the image through
            // the glyph shapes.
            var img = Image.FromFile(Application.StartupPath + "\\myPicture.jpg");
            var brush = new TextureBrush(img);
            var font = new Font("隶书", 60);
            g.DrawString(text, font, brush, new PointF(0, 0));
            font.Dispose();
            brush.Dispose();
            img.Dispose();
        }
        /// <summary>
        /// 斜切文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        private void Slide(Graphics g, int Width, int Height, string text)
        {
            var brush = Brushes.Blue;
            var font = new Font("幼圆", Convert.ToInt16(40), FontStyle.Regular);
            var length = g.MeasureString(text, font);
            float txtLeft = (Width - Convert.ToInt16(length.Width)) / 2;
            float txtTop = (Height - Convert.ToInt16(length.Height)) / 2;//竖线位置 
            g.TranslateTransform(txtLeft, txtTop);//平移

            // The Transform getter returns a copy, so the shear must be written back through the
            // setter. Because the copy already holds the translation, the shear pivots around the
            // text's top-left corner.
            Matrix saveMatrix = g.Transform;

            // Example: a local point (0,40) moves 0.55*40 = 22 pixels right, and a point (100,0)
            // moves 0.1*100 = 10 pixels down.
            float xp = 0.55f;//横向的变化
            float yp = 0.1f;//纵向的变化

            saveMatrix.Shear(xp, yp);
            g.Transform = saveMatrix;
            g.DrawString(text, font, brush, 0, 0);
            saveMatrix.Dispose();
            font.Dispose();
        }
        /// <summary>
        /// 渐变文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="text"></param>
        private void Gradient(Graphics g, int Width, int Height, string text)
        {
            var nLTBrush = Brushes.Gray;
            var nRBBrush = Brushes.Black;
            var font = new Font("幼圆", Convert.ToInt16(40), FontStyle.Regular);
            g.Clear(Color.White);

            var point = new PointF(0, 0);
            var length = g.MeasureString(text, font);
            // The red-to-green band spans a rectangle of the measured text size anchored at (0,0),
            // not at the centered drawing position.
            Brush brush = new LinearGradientBrush(new RectangleF(point, length), Color.Red, Color.Green, LinearGradientMode.Horizontal);
            int txtLeft = (Width - Convert.ToInt16(length.Width)) / 2;
            int txtTop = (Height - Convert.ToInt16(length.Height)) / 2;
            g.DrawString(text, font, brush, txtLeft, txtTop);
            brush.Dispose();
            font.Dispose();
        }
        private void 旋转显示文字(Graphics g, int Width, int Height, string text)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;//平滑效果
            // Angles run from 0 to 360 in steps of 10, which gives 37 draws; the draws at 0 and
            // 360 land on the same spot.
            for (int angle = 0; angle <= 360; angle = angle + 10)//设置旋转角度
            {                                                     //重新定义图像的原点为图像的中心位置
                // Each pass moves the origin to the center and then rotates, so every string
                // starts at the center and points outward like a spoke. ResetTransform at the end
                // of each pass stops translations from piling up.
                g.TranslateTransform(Width / 2, Height / 2);
                g.RotateTransform(angle);//旋转图像
                Brush b = Brushes.DarkViolet;
                g.DrawString(".bo ke yuan\u00A0", new Font("Lucida Console", 11), b, 0, 0);
                g.ResetTransform();//复位图像
            }
        }
        /// <summary>
        /// Builds a glow. The text is drawn once in ColorBack at low alpha, that bitmap is stamped
        /// at every offset from 0 to BlurConsideration on both axes, and the ColorFore text is
        /// drawn centered on top.
        /// </summary>
        public static Image ImageLightEffect(string Text, Font Font, Color ColorFore, Color ColorBack, int BlurConsideration)
        {
            Bitmap bmpRes = null;
            // A Graphics for the zero window handle is used only to measure the string before any
            // bitmap exists.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                SizeF s = g.MeasureString(Text, Font);
                using (Bitmap bmpNoBlur = new Bitmap((int)s.Width, (int)s.Height))
                {
                    using (Graphics gz = Graphics.FromImage(bmpNoBlur))
                    {
                        // At alpha 16 each stamp is faint, and overlapping stamps add up, so the
                        // middle of the halo, covered by the most offsets, is denser than its
                        // edges.
                        using (SolidBrush sbFade = new SolidBrush(Color.FromArgb(16, ColorBack.R, ColorBack.G, ColorBack.B)))
                        {
                            using (SolidBrush sb = new SolidBrush(ColorFore))
                            {
                                gz.SmoothingMode = SmoothingMode.HighQuality;
                                gz.InterpolationMode = InterpolationMode.HighQualityBilinear;
                                gz.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                gz.DrawString(Text, Font, sbFade, 0, 0);
                                {
                                    // The result is BlurConsideration pixels larger in each
                                    // dimension so the farthest stamp fits. With BlurConsideration
                                    // 4 there are (4+1)^2 = 25 stamps at offsets 0 to 4.
                                    bmpRes = new Bitmap(bmpNoBlur.Width + BlurConsideration, bmpNoBlur.Height + BlurConsideration, bmpNoBlur.PixelFormat);
                                    using (Graphics gr = Graphics.FromImage(bmpRes))
                                    {
                                        gr.SmoothingMode = SmoothingMode.HighQuality;
                                        gr.InterpolationMode = InterpolationMode.HighQualityBilinear;
                                        gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                        for (int x = 0; x <= BlurConsideration; x++)
                                        {
                                            for (int y = 0; y <= BlurConsideration; y++)
                                            {
                                                gr.DrawImageUnscaled(bmpNoBlur, x, y);
                                            }
                                        }
                                        // Drawing at BlurConsideration/2 (integer division, so 2
                                        // for 4) puts the sharp text in the middle of the stamp
                                        // range, centered in the halo.
                                        gr.DrawString(Text, Font, sb, BlurConsideration / 2, BlurConsideration / 2);
                                        // The returned bitmap is outside every using block, so the
                                        // caller owns it and must dispose it.
                                        return bmpRes;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
