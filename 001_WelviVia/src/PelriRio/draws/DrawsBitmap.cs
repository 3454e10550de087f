/*
 * Builds GDI+ outline paths (rounded rectangles, rings, and a rounded body with a tab on its right
 * edge) and uses them to clip and paint images and label backgrounds. CreateRoundRectPath is the
 * shared shape helper: CreateRoundRectImage clips a bitmap to it, and DrawBkg chooses between it,
 * CreateTailPath and CreateRingPath by style before filling, outlining and optionally overlaying
 * nested frames. A separate route passes an ArcRadius with four per-corner values through
 * CreateRoundPath into DrawRoundRectangle, which paints whatever a RoundRectangleArg switches on.
 * The factory methods return new paths that the caller must dispose, and the drawing methods
 * dispose the paths they create themselves.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelriRio.draws
{
    public class DrawsBitmap
    {
#region 2023年2月22日 新增按WPF方式创建圆角矩形图片

        /// <summary>
        /// Returns a new bitmap with the size and resolution of bmp that copies only the pixels
        /// inside the rounded outline. When Stroke is set, the band between that outline and a
        /// second one inset by StrokeWidth on every side, with the same Radius, is painted in
        /// StrokeColor. For example, a 200x100 image with StrokeWidth 4 gets a 4-pixel border that
        /// follows the corners. The caller owns the returned bitmap.
        /// </summary>
        public static Bitmap CreateRoundRectImage(Bitmap bmp, PelriRio.draws.RoundStyle style, int Radius,
          bool Stroke, Color StrokeColor, int StrokeWidth)
        {
            Bitmap dest = new Bitmap(bmp.Width, bmp.Height);
            dest.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            using (Graphics g = Graphics.FromImage(dest))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;

                // If Radius exceeds the image width or height, the path is empty, so the clip is
                // empty and none of bmp is copied.
                using (GraphicsPath clipPath = CreateRoundRectPath(new Rectangle(0, 0, bmp.Width, bmp.Height),
                    Radius, style, false))
                using (Region region = new Region(clipPath))
                {
                    g.Clip = region;
                    g.DrawImageUnscaled(bmp, 0, 0);
                    if (Stroke)
                    {
                        g.ResetClip();
                        using (GraphicsPath innerPath = CreateRoundRectPath
                            (new Rectangle(StrokeWidth, StrokeWidth, bmp.Width - StrokeWidth * 2, bmp.Height - StrokeWidth * 2), Radius, style, false))
                        using (Region region1 = new Region(innerPath))
                        using (SolidBrush strokeBrush = new SolidBrush(StrokeColor))
                        {
                            // Removing the inner outline from the outer region leaves only the
                            // edge band, which is then painted over the copied image.
                            region.Exclude(region1);
                            g.FillRegion(strokeBrush, region);
                        }
                    }
                }
            }
            return dest;
        }


        /// <summary>
        /// Adds the four corner arcs clockwise from the top-left, and GraphicsPath joins
        /// consecutive arcs with straight edges. A radius of zero or less gives the plain
        /// rectangle.
        /// </summary>
        public static GraphicsPath CreateRoundRectPath(Rectangle oRect, int radius, RoundStyle style, bool v)
        {
            GraphicsPath path = new GraphicsPath();
            
            float curveSize = radius;

            // For a 100x40 rectangle, radius 50 returns an empty path, and radius 30 passes this
            // check but is reduced below to 20, so the ends become fully round.
            if (curveSize > oRect.Width || curveSize > oRect.Height)
            {
                return path;
            }
            if (curveSize * 2 > oRect.Width || curveSize * 2 > oRect.Height)
            {
                curveSize = Math.Min(oRect.Width, oRect.Height) / 2f;
            }

            path.StartFigure();
            if (curveSize > 0)
            {
                path.AddArc(oRect.X, oRect.Y, curveSize * 2, curveSize * 2, 180, 90);
                path.AddArc(oRect.X + oRect.Width - curveSize * 2, oRect.Y, curveSize * 2, curveSize * 2, 270, 90);
                path.AddArc(oRect.X + oRect.Width - curveSize * 2, oRect.Y + oRect.Height - curveSize * 2, curveSize * 2, curveSize * 2, 0, 90);
                path.AddArc(oRect.X, oRect.Y + oRect.Height - curveSize * 2, curveSize * 2, curveSize * 2, 90, 90);
            }
            else path.AddRectangle(oRect);
            path.CloseFigure();            
            return path;
        }

        /// <summary>
        /// Paints a label background into g over px, py, pw, ph, clipped to a shape chosen by
        /// style. Style 0 and unknown values give a rounded rectangle, 1 gives a rounded body with
        /// a tab tw wide on the right, and 2 gives a ring whose band is rh thick. An original-size
        /// background image always uses the rounded rectangle. The clip is reset on return, which
        /// also removes any clip g had before the call.
        /// </summary>
        public static void DrawBkg(Graphics g, int style, int px, int py, int pw, int ph, int tw, int tp, int rh, int radius, Image backgroundimage,
            bool isOriginBMP, bool RfidUse)
        {
            // With the tab style the area is widened by tw, so the tab sits to the right of the
            // pw-wide body.
            Rectangle rectangle1 = new Rectangle(px, py, (style == 1 ? pw + tw : pw), ph);
            RoundStyle style1 = RoundStyle.None;
            GraphicsPath gp;
            if (backgroundimage != null & isOriginBMP)
            {
                gp = CreateRoundRectPath(rectangle1, radius, style1, false);
            }
            else
            {
                switch(style)
                {
                    case 0:
                        gp = CreateRoundRectPath(rectangle1, radius, style1, false);
                        break;
                    case 1:
                        // tp places the tab: 0 puts its top 2*radius below the body top, 1 puts it
                        // a third of the way down, and 2 puts its bottom 2*radius above the body
                        // bottom. Any other tp keeps (ph/3)*tp. For example, ph 90, radius 5 and
                        // tp 2 give tailheight 22 and tailpos 90 - 10 - 22 = 58.
                        int tailpos = (ph / 3) * tp;
                        int tailheight = ph / 4;
                        switch(tp)
                        {
                            case 0:
                                tailpos = 2 * radius;
                                break;
                            case 1:
                                tailpos = ph / 3 * tp;
                                break;
                            case 2:
                                tailpos = ph - 2 * radius - tailheight;
                                break;
                        }
                        gp = CreateTailPath(rectangle1, tailpos, tw, radius, tailheight);
                        break;
                    case 2:
                        gp = CreateRingPath(rectangle1, rh, style1, false);
                        break;
                    default:
                        gp = CreateRoundRectPath(rectangle1, radius, style1, false);
                        break;
                }
            }
            if (gp != null)
            {
                using (Region clipRegion = new Region(gp))
                {
                    g.Clip = clipRegion;
                }
            }
            if (backgroundimage != null)
            {
                // Without isOriginBMP the whole shape, tab included, is first filled white, and
                // the image is then stretched over the body width pw only. With isOriginBMP the
                // image covers the full rectangle.
                if (!isOriginBMP)
                {
                    g.FillRectangle(Brushes.White, rectangle1);
                    rectangle1.Width = pw;
                }
                g.DrawImage(backgroundimage, rectangle1);
            }
            else
            {
                // With no image, the shape is filled with the shared label background colour.
                using (SolidBrush bkgBrush = new SolidBrush(draws.DrawsConfig.kmcolorLabelBkg))
                {
                    g.FillRectangle(bkgBrush, rectangle1);
                }
            }

            if (gp != null)
            {
                // The 2-pixel outline is drawn while the clip is still set, so only the half of
                // the pen that lies inside the shape shows.
                using (Pen borderPen = new Pen(Color.FromArgb(225, 226, 227), 2))
                {
                    g.DrawPath(borderPen, gp);
                }
            }
            if (RfidUse)
            {
                Pen p = new Pen(Color.FromArgb(160, 204, 204, 243))
                {
                    Width = 10
                };
                style1 = RoundStyle.None;
                int rdius = 30;
                for (int i = 1; i <= 3; i++)
                {
                    // Three translucent 10-wide frames with 30-pixel corners are inset 30, 50 and
                    // 70 pixels from each side, so for pw 300 their widths are 240, 200 and 160. A
                    // frame narrower or shorter than 30 pixels gets an empty path and is not
                    // drawn.
                    rectangle1 = new Rectangle(px + 20 * i + 10, py + 20 * i + 10, pw - (40 * i) - 20, ph - (40 * i) - 20);
                    using (GraphicsPath gp1 = CreateRoundRectPath(rectangle1, rdius, style1, false))
                    {
                        g.DrawPath(p, gp1);
                    }
                }
                p.Dispose();
            }
            g.ResetClip();
            gp?.Dispose();
        }

        /// <summary>
        /// Adds the bounding ellipse and a second ellipse inset by ringheight on every side. Under
        /// the path's default alternate fill rule the inner area cancels, so clipping to the path
        /// keeps only the band between the two. For example, a 200x100 rectangle with ringheight 20
        /// gives a 160x60 inner ellipse. A zero-width or zero-height rectangle returns an empty
        /// path.
        /// </summary>
        internal static GraphicsPath CreateRingPath(Rectangle rect, int ringheight, RoundStyle style, bool v)
        {
            GraphicsPath path = new GraphicsPath();
            if (rect.Width == 0 || rect.Height == 0)
            {
                return path;
            }

            path.AddEllipse(rect);

            GraphicsPath path1 = new GraphicsPath();
            Rectangle rect1 = new Rectangle(rect.Left + ringheight, rect.Top + ringheight, rect.Width - ringheight * 2, rect.Height - ringheight * 2);
            path1.AddEllipse(rect1);
            path.AddPath(path1, true);
            path1.Dispose();
            return path;
        }
        /// <summary>
        /// Builds a body from rect.Left to rect.Right - taillen, with a tab that reaches rect.Right
        /// between tail_top and tail_top + tailheight. The radius is used as the corner radius, and
        /// zero becomes 2. The two arcs with negative sweep form concave fillets where the tab
        /// meets the body. For example, rect 0,0,120,90 with taillen 20, radius 5, tailpos 30 and
        /// tailheight 22 gives a body edge at x 100 and a tab from y 30 to 52.
        /// </summary>
        public static GraphicsPath CreateTailPath(Rectangle rect, int tailpos, int taillen,int radius, int tailheight)
        {
            GraphicsPath path = new GraphicsPath();

            int diameter = radius;
            if (diameter == 0)
            {
                diameter = 2;
            }
            int diameter2 = diameter + diameter;
            int tail_top = rect.Top + tailpos;     
            int tail_Right = rect.Right - taillen;
            #region 四角矩形
            ////左上角
            path.AddArc(rect.Left, rect.Top, diameter2, diameter2, 180, 90);
            // 上边线和右上角
            path.AddArc(tail_Right - diameter2, rect.Top, diameter2, diameter2, 270, 90);
            //后右上部
            path.AddArc(tail_Right, tail_top - diameter2, diameter2, diameter2, 180, -90);

            //后右
            path.AddArc(tail_Right + taillen - diameter2, tail_top, diameter2, diameter2, 270, 90);
            //后右下部
            path.AddArc(tail_Right + taillen - diameter2, tail_top+ tailheight - diameter2, diameter2, diameter2, 0, 90);

            //右下部
            path.AddArc(tail_Right, tail_top + tailheight, diameter2, diameter2, 270, -90);

            // 右下角和下边线
            path.AddArc(tail_Right  - diameter2, rect.Bottom - diameter2, diameter2, diameter2, 0, 90);
            // 左下角和左边线
            path.AddArc(rect.Left, rect.Bottom - diameter2, diameter2, diameter2, 90, 90);
            #endregion
           

            path.CloseFigure();
            return path;
        }
        #endregion
        /// <summary>
        /// Holds one value per corner, and both constructors and every setter clamp each value to
        /// zero or more. The default value and Empty both have all four values at zero and compare
        /// equal.
        /// </summary>
        public struct ArcRadius
        {
            public static readonly ArcRadius Empty = new ArcRadius(0);

            public ArcRadius(int radiusLength)
            {
                if (radiusLength < 0)
                {
                    radiusLength = 0;
                }
                _rightBottom = _rightTop = _leftBottom = _leftTop = radiusLength;
            }

            public ArcRadius(int leftTop, int rightTop, int leftBottom, int rightBottom)
            {
                _rightBottom = rightBottom < 0 ? 0 : rightBottom;
                _rightTop = rightTop < 0 ? 0 : rightTop;
                _leftBottom = leftBottom < 0 ? 0 : leftBottom;
                _leftTop = leftTop < 0 ? 0 : leftTop;
            }

            private bool IsAllEqual()
            {
                return (this.RightBottom == this.RightTop)
                       && (this.RightBottom == this.LeftBottom)
                       && (this.RightBottom == this.LeftTop);
            }

            /// <summary>
            /// Reads the shared value only when all four corners agree, and otherwise returns -1.
            /// Setting it writes every corner, with negative values becoming 0.
            /// </summary>
            public int All
            {
                get
                {
                    if (!IsAllEqual())
                    {
                        return -1;
                    }
                    return this.RightBottom;
                }
                set
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this.RightTop = this.RightBottom = this.LeftBottom = this.LeftTop = value;
                }
            }

            public int LeftTop
            {
                get
                {
                    return this._leftTop;
                }
                set
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this._leftTop = value;
                }
            }

            public int RightTop
            {
                get
                {
                    return this._rightTop;
                }
                set
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this._rightTop = value;
                }
            }

            public int LeftBottom
            {
                get
                {
                    return this._leftBottom;
                }
                set
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this._leftBottom = value;
                }
            }

            public int RightBottom
            {
                get
                {
                    return this._rightBottom;
                }
                set
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this._rightBottom = value;
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is ArcRadius)
                {
                    var p = (ArcRadius)obj;
                    return Equals(p);
                }
                return false;
            }

            public bool Equals(ArcRadius p)
            {
                return (this.RightTop == p.RightTop)
                       && (this.RightBottom == p.RightBottom)
                       && (this.LeftBottom == p.LeftBottom)
                       && (this.LeftTop == p.LeftTop);
            }

            public static bool operator ==(ArcRadius p1, ArcRadius p2)
            {
                return p1.Equals(p2);
            }

            public static bool operator !=(ArcRadius p1, ArcRadius p2)
            {
                return !p1.Equals(p2);
            }

            public override int GetHashCode()
            {
                return (this.LeftTop, this.LeftBottom, this.RightTop, this.RightBottom).GetHashCode();
            }

            /// <summary>
            /// Lists the corners in the four-argument constructor's order, so "5, 5, 0, 0" means
            /// only the top corners are rounded.
            /// </summary>
            public override string ToString()
            {
                return this.LeftTop.ToString() + ", " + this.RightTop.ToString() + ", " + this.LeftBottom.ToString() + ", " + this.RightBottom.ToString();
            }

            private int _rightBottom;
            private int _rightTop;
            private int _leftBottom;
            private int _leftTop;
        }

        /// <summary>
        /// Settings for DrawRoundRectangle: the Draw flags choose which of the gradient fill, outer
        /// border and inner border are painted, StartColor, EndColor and LinearGradientMode feed
        /// the fill, and the two widths are pen widths.
        /// </summary>
        public class RoundRectangleArg
        {
            public Rectangle Rectangle { get; set; }

            public ArcRadius ArcRadius { get; set; }

            public Color BorderColor { get; set; }

            public Color InnerBorderColor { get; set; }

            public Color StartColor { get; set; }

            public Color EndColor { get; set; }

            public LinearGradientMode LinearGradientMode { get; set; }

            public bool DrawInnerBorder { get; set; }

            public bool DrawBorder { get; set; }

            public bool DrawBackground { get; set; }

            public int BorderWidth { get; set; }

            public int InnerBorderWidth { get; set; }
        }

        /// <summary>
        /// Walks clockwise from the top-left, adding a corner arc only when its value is above
        /// zero, with straight edges between the corners. Each value is the width and height of its
        /// arc's bounding box, so LeftTop 20 draws a 10-pixel curve. Unlike CreateRoundRectPath,
        /// the values are used as given and are not limited by the rectangle's size.
        /// </summary>
        public static GraphicsPath CreateRoundPath(Rectangle rect, ArcRadius arcRadius)
        {
            GraphicsPath path = new GraphicsPath();
            if (rect.Width == 0 || rect.Height == 0)
            {
                return path;
            }
            if (arcRadius.LeftTop > 0)
            {
                path.AddArc(rect.Left, rect.Top, arcRadius.LeftTop, arcRadius.LeftTop, 180, 90);
            }
            path.AddLine(new Point(rect.Left + arcRadius.LeftTop, rect.Top), new Point(rect.Right - arcRadius.RightTop, rect.Top));
            if (arcRadius.RightTop > 0)
            {
                path.AddArc(rect.Right - arcRadius.RightTop, rect.Top, arcRadius.RightTop, arcRadius.RightTop, 270, 90);
            }
            path.AddLine(new Point(rect.Right, rect.Top + arcRadius.RightTop), new Point(rect.Right, rect.Bottom - arcRadius.RightBottom));
            if (arcRadius.RightBottom > 0)
            {
                path.AddArc(rect.Right - arcRadius.RightBottom, rect.Bottom - arcRadius.RightBottom, arcRadius.RightBottom, arcRadius.RightBottom, 0, 90);
            }
            path.AddLine(new Point(rect.Right - arcRadius.RightBottom, rect.Bottom), new Point(rect.Left + arcRadius.LeftBottom, rect.Bottom));
            if (arcRadius.LeftBottom > 0)
            {
                path.AddArc(rect.Left, rect.Bottom - arcRadius.LeftBottom, arcRadius.LeftBottom, arcRadius.LeftBottom, 90, 90);
            }
            path.AddLine(new Point(rect.Left, rect.Bottom - arcRadius.LeftBottom), new Point(rect.Left, rect.Top + arcRadius.LeftTop));
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Does nothing when g is null or the rectangle has zero width or height. Paints the fill
        /// first, then the outer border, then the inner border, so the borders lie over the
        /// gradient. The inner border follows a rectangle inset 2 pixels per side with the same
        /// corner values, so 100x40 becomes 96x36. The path is disposed in finally even if drawing
        /// throws.
        /// </summary>
        public static void DrawRoundRectangle(Graphics g, RoundRectangleArg arg)
        {
            if (g == null)
            {
                return;
            }
            if (arg.Rectangle.Width == 0 || arg.Rectangle.Height == 0)
            {
                return;
            }

            GraphicsPath path = CreateRoundPath(arg.Rectangle, arg.ArcRadius);
            try
            {
                if (arg.DrawBackground)
                {
                    using (LinearGradientBrush brush = new LinearGradientBrush(arg.Rectangle, arg.StartColor, arg.EndColor, arg.LinearGradientMode))
                    {
                        var blend = new ColorBlend(2);
                        blend.Positions[0] = 0.0f;
                        blend.Positions[1] = 1f;
                        blend.Colors[0] = arg.StartColor;
                        blend.Colors[1] = arg.EndColor;
                        brush.InterpolationColors = blend;
                        g.FillPath(brush, path);
                    }
                }
                if (arg.DrawBorder)
                {
                    using (SolidBrush borderBrush = new SolidBrush(arg.BorderColor))
                    using (Pen p = new Pen(borderBrush, arg.BorderWidth))
                    {
                        g.DrawPath(p, path);
                    }
                }

                if (arg.DrawInnerBorder)
                {
                    Rectangle innerRect = arg.Rectangle;
                    innerRect.Inflate(-2, -2);
                    using (var innerPath = DrawsBitmap.CreateRoundPath(innerRect, arg.ArcRadius))
                    using (SolidBrush innerBrush = new SolidBrush(arg.InnerBorderColor))
                    using (Pen p = new Pen(innerBrush, arg.InnerBorderWidth))
                    {
                        g.DrawPath(p, innerPath);
                    }
                }
            }
            finally
            {
                path?.Dispose();
            }
        }
    }
}
