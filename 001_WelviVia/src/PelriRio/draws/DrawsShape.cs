/*
 * Renders an outlined or filled rectangle, rounded rectangle, ellipse or circle into originBmp.
 * The constructor converts the radius and stroke width with UnitConvert.MM2PrintPX and keeps a
 * copy of the fill image. BuildBitmap builds one pen, insets the outline by half the stroke so it
 * stays inside the bitmap, then branches on ShapeType and fillStyle. Each branch either strokes
 * the outline, clips to the shape and stretches the fill image into it, or fills with black. The
 * rounded-rectangle helpers share CreateRoundedRectanglePath.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using PelriRio.Utils;

namespace PelriRio.draws
{
    public class DrawsShape : DrawsBase
    {
        /// <summary>
        /// 2 is an ellipse, 3 a circle, 4 draws nothing, and every other value is a rectangle,
        /// rounded when it is not 0 and the radius is positive.
        /// </summary>
        private readonly int ShapeType;
        private readonly float roundRadius;
        /// <summary>
        /// 0 strokes the outline only; any other value fills with bmpFill, or with black when there
        /// is no fill image.
        /// </summary>
        private readonly int fillStyle;
        /// <summary>
        /// Holds its own clone, separate from the caller's bitmap; if cloning throws it stays null
        /// and fills fall back to black.
        /// </summary>
        private readonly Bitmap bmpFill;
        private readonly float lineStrokeWidth;
        /// <summary>
        /// Non-zero selects a dashed pen built by MkDashStyle from DashStyle.
        /// </summary>
        private readonly int lineFormat;
        private readonly string DashStyle;
        public string zGraph;

        public DrawsShape(int bkgColor, float dip, float width, float height, int shapeType, float roundRadius,
            int fillstyle, Bitmap bmpFill, float lineStrokeWidth, int lineFormat, string dashStyle) :
            base(bkgColor, dip, width, height)
        {
            ShapeType = shapeType;
            this.roundRadius = UnitConvert.MM2PrintPX(roundRadius);
            fillStyle = fillstyle;
            if (bmpFill != null)
                try
                {
                    this.bmpFill = (Bitmap)bmpFill.Clone();
                }
                catch
                {
                    // ignored
                }

            this.lineStrokeWidth = UnitConvert.MM2PrintPX(lineStrokeWidth);
            this.lineFormat = lineFormat;
            DashStyle = dashStyle;
        }

        public override void BuildBitmap()
        {
            base.BuildBitmap();

            var thick = lineStrokeWidth;
            // Half the stroke, rounded up, e.g. stroke 3 gives offset 2, so a 100 x 50 shape
            // strokes rectOffset (2,2,97,47).
            var offset = (float)System.Math.Ceiling(thick / 2);
            var radius = roundRadius;

            // Sizes below one pixel return before any bitmap is created.
            if (m_width < 1 || m_height < 1)
                return;

            originBmp = new Bitmap((int)m_width, (int)m_height, PixelFormat.Format32bppArgb);
            var g = Graphics.FromImage(originBmp);
            // Other background values keep the 32-bit ARGB bitmap's initial transparent pixels.
            if (bkgColor == 0) g.Clear(Color.White);

            g.PixelOffsetMode = PixelOffsetMode.HighQuality;

            var rect = new Rectangle(0, 0, (int)m_width, (int)m_height);
            var rectOffset = new Rectangle((int)offset, //start 
                (int)offset, (int)(m_width - thick),
                (int)(m_height - thick));

            var pen = new Pen(Brushes.Black, thick);

            if (lineFormat != 0) MkDashStyle(pen, DashStyle);
            else pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            //长方形、圆角矩形
            if (ShapeType != 2 && ShapeType != 3 && ShapeType != 4)
            {
                // A plain rectangle is drawn for type 0 or when the converted radius is not
                // positive.
                if (ShapeType == 0 || radius <= 0)
                {
                    if (fillStyle == 0)
                    {
                        // A zero stroke width draws nothing in outline mode.
                        if (thick > 0)
                            g.DrawRectangle(pen, rectOffset);
                    }
                    else
                    {
                        ////-填充图片
                        if (bmpFill != null)
                        {
                            var gp = new GraphicsPath();
                            gp.AddRectangle(rect);
                            // The clip stays set for the rest of the method.
                            g.SetClip(gp);
                            gp.Dispose();

                            var rectSrc = new RectangleF(0, 0, bmpFill.Width, bmpFill.Height);
                            // The whole fill image is stretched to the target rectangle, without
                            // keeping its aspect.
                            g.DrawImage(bmpFill, rect, rectSrc, GraphicsUnit.Pixel);
                        }
                        else //--纯黑填充
                        {
                            g.FillRectangle(Brushes.Black, rect);
                        }
                    }
                }
                else
                {
                    ////-圆角矩形
                    if (fillStyle == 0)
                    {
                        if (thick > 0)
                        {
                            // 拟合出最优内部半径
                            var minRadius = System.Math.Min(rectOffset.Width, rectOffset.Height);
                            // The radius is capped at a third of the shorter inner side using
                            // integer division, e.g. a 97 x 47 rectangle with radius 30 uses 47 /
                            // 3 = 15.
                            radius = System.Math.Min(radius, minRadius / 3);
                            DrawRoundRectangle(g, pen, rectOffset, (int)radius);
                        }
                    }
                    else
                    {
                        ////-填充图片
                        if (bmpFill != null)
                        {
                            // Image fill uses rectOffset and the unclamped radius.
                            var gp = CreateRoundedRectanglePath(rectOffset, (int)radius);
                            g.SetClip(gp);
                            gp.Dispose();

                            var rectSrc = new RectangleF(0, 0, bmpFill.Width, bmpFill.Height);
                            g.DrawImage(bmpFill, rectOffset, rectSrc, GraphicsUnit.Pixel);
                        }
                        else //--纯黑填充
                        {
                            // Black fill uses the full bitmap rectangle rather than the inset one.
                            FillRoundRectangle(g, Brushes.Black, rect, (int)radius);
                        }
                    }
                }
            }

            //椭圆 
            if (ShapeType == 2)
            {
                if (fillStyle == 0)
                {
                    if (thick > 0)
                        g.DrawEllipse(pen, offset, offset, m_width - thick, m_height - thick);
                }
                else
                {
                    ////-填充图片
                    if (bmpFill != null)
                    {
                        var gp = new GraphicsPath();
                        gp.AddEllipse(rectOffset);
                        g.SetClip(gp);
                        gp.Dispose();
                        var rectSrc = new RectangleF(0, 0, bmpFill.Width, bmpFill.Height);
                        g.DrawImage(bmpFill, rectOffset, rectSrc, GraphicsUnit.Pixel);
                    }
                    else //--纯黑填充
                    {
                        g.FillEllipse(Brushes.Black, rect);
                    }
                }
            }

            //圆形 
            if (ShapeType == 3)
            {
                // The diameter is the shorter side minus the stroke, centred; e.g. 100 x 60 with
                // stroke 4 gives edge 56 at (22,2).
                var edge = (int)System.Math.Min((int)m_width - thick, (int)m_height - thick);
                var x = (int)((m_width - edge) / 2);
                var y = (int)((m_height - edge) / 2);
                rectOffset = new Rectangle(x, y, edge, edge);
                if (fillStyle == 0)
                {
                    if (thick > 0)
                        g.DrawEllipse(pen, x, y, edge, edge);
                }
                else
                {
                    ////-填充图片
                    if (bmpFill != null)
                    {
                        var gp = new GraphicsPath();
                        gp.AddEllipse(rectOffset);
                        g.SetClip(gp);
                        gp.Dispose();
                        var rectSrc = new RectangleF(0, 0, bmpFill.Width, bmpFill.Height);
                        g.DrawImage(bmpFill, rectOffset, rectSrc, GraphicsUnit.Pixel);
                    }
                    else //--纯黑填充
                    {
                        g.FillEllipse(Brushes.Black, rect);
                    }
                }
            }

            // Only originBmp is kept once the pen and Graphics are released.
            pen.Dispose();
            g.Dispose();
        }

        /// <summary>
        ///     虚线格式转图片格式
        /// </summary>
        /// <param name="pen"></param>
        /// <param name="dashStyle"></param>
        private void MkDashStyle(Pen pen, string dashStyle)
        {
            // An empty string falls back to the built-in Dash; otherwise comma-separated lengths
            // are parsed and converted like the stroke width.
            if (BRAVATIXString.IsNullOrEmpty(dashStyle))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            }
            else
            {
                try
                {
                    var s = dashStyle.Split(',');
                    var AB = new float[s.Length];
                    for (var i = 0; i < s.Length; i++)
                        AB[i] = UnitConvert.MM2PrintPX(float.Parse(s[i]));
                    // The pattern is set only when every entry parses; a failure goes to the empty
                    // catch and the pen keeps its default solid style.
                    pen.DashPattern = AB;
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        ///     创建圆角矩形
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="rect"></param>
        /// <param name="cornerRadius"></param>
        public void DrawRoundRectangle(Graphics g, Pen pen, Rectangle rect, int cornerRadius)
        {
            // The using block disposes the temporary path once it is drawn.
            using (var path = CreateRoundedRectanglePath(rect, cornerRadius))
            {
                g.DrawPath(pen, path);
            }
        }

        public void FillRoundRectangle(Graphics g, Brush brush, Rectangle rect, int cornerRadius)
        {
            using (var path = CreateRoundedRectanglePath(rect, cornerRadius))
            {
                g.FillPath(brush, path);
            }
        }

        /// <summary>
        ///     拿到圆角矩形
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="cornerRadius"></param>
        /// <returns></returns>
        public GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int cornerRadius)
        {
            // Each corner is an arc in a square of side twice the radius, added clockwise from the
            // top-left; GraphicsPath joins consecutive segments, and CloseFigure links the last
            // edge back to the first arc.
            var path = new GraphicsPath();
            path.AddArc(rect.X, rect.Y, cornerRadius * 2, cornerRadius * 2, 180, 90);
            path.AddLine(rect.X + cornerRadius, rect.Y, rect.Right - cornerRadius * 2, rect.Y);
            path.AddArc(rect.X + rect.Width - cornerRadius * 2, rect.Y, cornerRadius * 2, cornerRadius * 2, 270, 90);
            path.AddLine(rect.Right, rect.Y + cornerRadius * 2, rect.Right, rect.Y + rect.Height - cornerRadius * 2);
            path.AddArc(rect.X + rect.Width - cornerRadius * 2, rect.Y + rect.Height - cornerRadius * 2, cornerRadius * 2,
                cornerRadius * 2, 0, 90);
            path.AddLine(rect.Right - cornerRadius * 2, rect.Bottom, rect.X + cornerRadius * 2, rect.Bottom);
            path.AddArc(rect.X, rect.Bottom - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 90, 90);
            path.AddLine(rect.X, rect.Bottom - cornerRadius * 2, rect.X, rect.Y + cornerRadius * 2);
            path.CloseFigure();
            return path;
        }
    }
}
