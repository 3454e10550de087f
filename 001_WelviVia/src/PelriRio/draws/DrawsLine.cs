/*
 * Renders one line element into the inherited originBmp bitmap. BuildBitmap clamps the size,
 * builds a single pen from the stroke width and dash settings, then uses m_lineType to pick a
 * drawing routine. The choices are a horizontal line, a diagonal, a polyline scaled from JSON
 * points in m_data, a curve got by evaluating a JScript expression from m_data, or path data
 * handed to HzGraph. Every routine draws with the Graphics and pen that BuildBitmap disposes
 * afterwards, so none of them may keep either. DrawArrow and RotateVec are public helpers that
 * draw an outlined arrowhead on a given Graphics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PelriRio.core;
using PelriRio.json;
using PelriRio.Utils;

namespace PelriRio.draws
{
    public class DrawsLine : DrawsBase
    {
        /// <summary>
        /// Stroke width as passed in; BuildBitmap converts it with UnitConvert.MM2PrintPXFloat
        /// before use, and for type 0 the bitmap height replaces it.
        /// </summary>
        private readonly float m_lineThick;
        /// <summary>
        /// Selects the routine in BuildBitmap: 1 diagonal, 2 polyline, 3 script curve, 4 HzGraph
        /// path; 0 and every other value draw the horizontal line, and 99 also turns on
        /// high-quality pixel offset.
        /// </summary>
        private readonly int m_lineType;
        /// <summary>
        /// Zero gives a solid pen; any other value gives a dashed pen, using m_dashFormat when it
        /// is not empty.
        /// </summary>
        private readonly int m_lineStyle;
        /// <summary>
        /// Comma-separated dash and gap lengths in millimetres, e.g. "2,1"; each entry goes through
        /// UnitConvert.MM2PrintPX.
        /// </summary>
        private readonly string m_dashFormat;
        /// <summary>
        /// Fallback path data that DrawScript draws when m_data is empty.
        /// </summary>
        private string testHz;

        /// <summary>
        /// Only stores the raw settings; unit conversion and parsing wait until BuildBitmap, so a
        /// bad dash format or point list only shows up there.
        /// </summary>
        public DrawsLine(int bkgColor, float dpi, float width, float height, int lineType, float lineStroke,
            int lineStyle, string dashFormat, string data) :
            base(bkgColor, dpi, width, height, data)
        {
            m_lineThick = lineStroke;
            m_lineType = lineType;
            m_lineStyle = lineStyle;
            m_dashFormat = dashFormat;

            testHz =
                "M255,397.3c-3.1,21.9-5.1,55.9-5.9,102c-0.8,46.1-1.6,77.7-2.3,94.9c-0.8,17.2-3.5,33.2-8.2,48s-11.4,12.9-19.9-5.9c-8.6-18.8-10.5-34.8-5.9-48c4.7-13.3,9-41.4,12.9-84.4c3.9-43,4.7-76.5,2.3-100.8c-2.3-24.2-5.1-38.7-8.2-43.4c-9.4,12.5-19.9,25.4-31.6,38.7c-11.7,13.3-25.4,25.8-41,37.5c-15.6,11.7-19.2,11.7-10.5,0c8.6-11.7,18.3-25.4,29.3-41c10.9-15.6,26.1-40.6,45.7-75c19.5-34.4,31.2-59,35.2-73.8c3.9-14.8,4.7-27.3,2.3-37.5c-2.3-10.1,0.8-14.1,9.4-11.7c8.6,2.3,17.6,7.4,27,15.2c9.4,7.8,13.3,14.1,11.7,18.8c-1.6,4.7-4.7,9.8-9.4,15.2c-4.7,5.5-12.5,17.6-23.4,36.3c-10.9,18.8-23.4,40.6-37.5,65.6C248.8,359,258.1,375.4,255,397.3z M410.9,329.3c11.7-3.1,21.1-1.5,28.1,4.7c7,6.3,1.9,12.5-15.2,18.8c-17.2,6.3-34.4,11.7-51.6,16.4c-1.6,20.3-4.7,48.4-9.4,84.4c9.4-3.1,16.8-6.6,22.3-10.5c5.5-3.9,12.1-4.7,19.9-2.3c7.8,2.3,16.4,6.3,25.8,11.7c9.4,5.5,9.7,12.9,1.2,22.3c-8.6,9.4-16,26.6-22.3,51.6c10.9,12.5,9.4,19.6-4.7,21.1c-14.1,1.6-40.6,6.3-79.7,14.1c-3.1,14.1-6.3,19.6-9.4,16.4c-3.1-3.1-7-12.1-11.7-27c-4.7-14.8-9-29.3-12.9-43.4c-3.9-14.1-7.8-25.4-11.7-34c-3.9-8.6-2-12.5,5.9-11.7c7.8,0.8,14.1,2,18.8,3.5c4.7,1.6,16.4,0,35.2-4.7c3.1-42.2,5.5-71.1,7-86.7c-17.2,3.1-31.3,4.3-42.2,3.5c-10.9-0.8-19.2-2.7-24.6-5.9c-5.5-3.1-2.3-6.2,9.4-9.4c11.7-3.1,31.6-8.6,59.8-16.4v-82c0-15.6-2.7-28.5-8.2-38.7c-5.5-10.1-4.7-14.8,2.3-14.1c7,0.8,18.3,4.3,34,10.5c15.6,6.3,20.7,14.1,15.2,23.4c-5.5,9.4-11.4,40.6-17.6,93.8C387.1,335.6,399.2,332.5,410.9,329.3z M388.6,530.9c3.1-31.2,4.3-50,3.5-56.3c-0.8-6.2-7.8-7.8-21.1-4.7c-13.3,3.1-32.4,7-57.4,11.7c4.7,21.9,8.6,43,11.7,63.3C345.6,540.3,366.7,535.6,388.6,530.9z M567.9,315.3c25.8-10.9,46.1-12.1,60.9-3.5c14.8,8.6,12.5,16-7,22.3c-19.6,6.3-44.9,13.3-76.2,21.1c17.2,9.4,24.2,17.2,21.1,23.4c-3.1,6.3-7.4,25.4-12.9,57.4c-5.5,32-12.1,58.2-19.9,78.5c15.6,18.8,34,37.9,55.1,57.4c21.1,19.6,37.1,32,48,37.5c10.9,5.5,21.5,10.9,31.6,16.4c10.1,5.5,8.2,9.4-5.9,11.7S633.1,641,616,641c-17.2,0-30.1-5.9-38.7-17.6c-8.6-11.7-19.2-28.5-31.6-50.4l-23.4-35.2c-17.2,26.6-35.6,46.9-55.1,60.9c-19.6,14.1-37.9,23.1-55.1,27c-17.2,3.9-17.6,0.8-1.2-9.4c16.4-10.1,34-25,52.7-44.5c18.8-19.5,32-38.7,39.8-57.4c-21.9-37.5-43-68-63.3-91.4c-9.4,10.9-15.6,15.6-18.8,14.1c-3.1-1.5-0.8-9.7,7-24.6c7.8-14.8,17.6-36.3,29.3-64.5s20.3-55.4,25.8-82c5.5-26.6,6.2-46.1,2.3-58.6c-3.9-12.5,0-16.8,11.7-12.9c11.7,3.9,21.5,8.6,29.3,14.1c7.8,5.5,9.4,11.7,4.7,18.8s-8.6,14.9-11.7,23.4c-3.1,8.6-14.9,38.7-35.2,90.2C514.4,334.8,542.1,326.2,567.9,315.3z M529.3,420.7c3.1-25,3.1-46.9,0-65.6c-21.9,3.1-38.3,2.3-49.2-2.3c-9.4,21.9-20.3,43-32.8,63.3c15.6,12.5,26.6,23.8,32.8,34c6.2,10.2,17.9,24.6,35.2,43.4C521.4,469.9,526.1,445.7,529.3,420.7z";
        }

        public override void BuildBitmap()
        {
            base.BuildBitmap();

            // Bitmap needs positive dimensions, so sizes below one pixel are raised to 1; the
            // routines below scale to these same fields.
            if (m_height < 1) m_height = 1;
            if (m_width < 1) m_width = 1;

            var lineThick = UnitConvert.MM2PrintPXFloat(m_lineThick);

            // For type 0 the pen is as thick as the bitmap is tall, e.g. height 12 gives a 12 px
            // pen that DrawHorzLine centres at y = 6, filling rows 0 to 12.
            lineThick = m_lineType == 0 ? m_height : lineThick;
            var pen = new Pen(Brushes.Black, lineThick);

            // Fractional sizes are truncated, e.g. 40.9 x 12.6 gives a 40 x 12 bitmap, while the
            // routines keep drawing with the float sizes.
            originBmp = new Bitmap((int)m_width, (int)m_height);
            var g = Graphics.FromImage(originBmp);
            try
            {

            // Only background 0 paints white; otherwise the new bitmap keeps its initial
            // transparent pixels.
            if (bkgColor == 0)
            {
                g.Clear(Color.White);
            }
            // Type 99 has no case of its own and is drawn by the default horizontal-line branch.
            if (m_lineType == 99)
            {
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            }

            if (m_lineStyle != 0)
            {
                // An empty format falls back to the built-in Dash pattern.
                if (BRAVATIXString.IsNullOrEmpty(m_dashFormat))
                {
                    pen.DashStyle = DashStyle.Dash;
                }
                else
                {
                    ////-自定义虚线格式  单位：毫米
                    try
                    {
                        // Each comma-separated entry is parsed as a float and converted to pixels,
                        // so "2,1" yields a two-element dash/gap pattern.
                        var s = m_dashFormat.Split(',');
                        var AB = new float[s.Length];
                        for (var i = 0; i < s.Length; i++)
                             AB[i] = UnitConvert.MM2PrintPX(float.Parse(s[i]));
                        // The pattern is assigned only after every entry parses, so a parse
                        // failure goes to the empty catch and the pen keeps its default solid
                        // style.
                        pen.DashPattern = AB;
                        // Round caps are applied to each dash only for custom patterns.
                        pen.DashCap = DashCap.Round;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                pen.DashStyle = DashStyle.Solid;
            }

            // The default branch handles 0, 99 and any unlisted type.
            switch (m_lineType)
            {
                default:
                    DrawHorzLine(g, pen, lineThick);
                    break;

                case 1:
                    DrawSlantLine(g, pen, lineThick);
                    break;

                case 2:
                    DrawPolygon(g, pen, lineThick);
                    break;

                case 3: // 打印数学曲线
                    DrawCurveLine(g, pen, m_data);
                    break;

                case 4: // 打印数据
                    DrawScript(g, pen);
                    break;
            }
            }
            finally
            {
                // Runs even if a routine throws; only originBmp outlives this method.
                g.Dispose();
                pen.Dispose();
            }
        }

        /// <summary>
        ///     打印水平直线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="lineThick"></param>
        private void DrawHorzLine(Graphics g, Pen pen, float lineThick)
        {
            // Offsetting by half the stroke keeps the band inside the bitmap, e.g. stroke 4 draws
            // at y = 2 covering rows 0 to 4; strokes under one pixel are centred vertically
            // instead.
            var offset = lineThick < 1 ?
                (int)(m_height / 2) : (int)(lineThick / 2); 
            g.DrawLine(pen, 0, offset, m_width, offset);
        }

        /// <summary>
        ///     打印斜点线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="lineThick"></param>
        private void DrawSlantLine(Graphics g, Pen pen, float lineThick)
        {
            // Runs from the top-left to the bottom-right, inset by half the stroke at each end,
            // e.g. height 20 and stroke 4 go from (0,2) to (m_width,18).
            var offset = lineThick < 1 ?
                (int)(m_height / 2) : (int)(lineThick / 2);
            g.DrawLine(pen, 0, offset
                , m_width, m_height - offset
            );
        }

        /// <summary>
        ///     画多边形
        /// </summary>
        private void DrawPolygon(Graphics g, Pen pen, float lineThick)
        {
            // m_data holds a JSON array of [x,y] pairs; an empty value falls back to a three-point
            // sample.
            var strPointArr = m_data;
            if (BRAVATIXString.IsNullOrEmpty(strPointArr)) strPointArr = "[[1,1],[10,70],[100,40]]";

            var arr = new JSONArray(strPointArr);
            // The bounding box is found in one pass so the second pass can stretch it over the
            // whole bitmap.
            var minY = float.MaxValue;
            var maxY = float.MinValue;
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var ptList = new List<PointF>();
            for (var i = 0; i < arr.Length(); i++)
            {
                var _arr = arr.GetJSONArray(i);

                var x = BRAVATIXString.Str2Float(_arr.Get(0).ToString());
                var y = BRAVATIXString.Str2Float(_arr.Get(1).ToString());

                if (y < minY) minY = y;
                if (y > maxY) maxY = y;

                if (x < minX) minX = x;
                if (x > maxX) maxX = x;

                var pf = new PointF(x, y);
                ptList.Add(pf);
            }
            // Scales differ per axis, so aspect is not kept. E.g. with the sample, x spans 1 to
            // 100; on a 198 px wide bitmap the scale is 2 and x = 10 maps to 18. When all x or all
            // y values are equal, that scale is 0 and the points collapse onto the top or left
            // edge.
            var width_intval = maxX > minX ? m_width / (maxX - minX) : 0;
            var height_intval = maxY > minY ? m_height / (maxY - minY) : 0;

            var p = new GraphicsPath();

            // -1 marks "no previous point"; scaled coordinates are never negative, so the sentinel
            // cannot clash with a real point.
            float ptPreX = -1, ptPreY = 0;
            foreach (var pt in ptList)
            {
                var x = (pt.X - minX) * width_intval;
                // Y is not flipped, so larger data values land lower on the bitmap.
                var y = (pt.Y - minY) * height_intval;

                if (ptPreX != -1) p.AddLine(ptPreX, ptPreY, x, y);
                ptPreX = x;
                ptPreY = y;
            }

            // Consecutive points are joined, but the last is not joined back to the first, so the
            // outline stays open; a single point yields an empty path.
            g.DrawPath(pen, p);
            p.Dispose();
        }

        /// <summary>
        /// 画数学曲线
        /// </summary>
        private void DrawCurveLine(Graphics g, Pen pen, string m_data)
        {
            // m_data is a JScript expression in x; the default traces a sine wave whose offset and
            // amplitude are half of [H].
            var m_path = m_data;
            if (BRAVATIXString.IsNullOrEmpty(m_path)) m_path = "([H]/2)*Math.sin(x*3.14/10)+([H]/2)";

            // [H] is replaced textually with o_height before the expression is wrapped as the body
            // of MyFunc.
            m_path = m_path.Replace("[H]", o_height.ToString());
            //注册脚本语言引擎 
            var jscriptEngine = new ScriptEngine("jscript");
            //添加函数
            var parsedScript = jscriptEngine.Parse("function MyFunc(x){return " + m_path + "}");

            var ptList = new List<PointF>();
            float minY = float.MaxValue, maxY = float.MinValue;
            // Samples x from 0 up to o_width in steps of 0.3, e.g. o_width 30 gives about 100
            // points.
            for (float i = 0; i < o_width; i += 0.3f)
            {
                // The script result is converted through its string form, so the expression must
                // return something Str2Float can read.
                var y = BRAVATIXString.Str2Float(parsedScript.CallMethod("MyFunc", i).ToString());
                var pf = new PointF(i, y);

                if (y < minY) minY = y;
                if (y > maxY) maxY = y;

                ptList.Add(pf);
            }

            //实际值 x 在 实际width 和 o_width 的比例下 成比例
            var width_intval = m_width / o_width;
            // Y is normalised so the lowest sample touches the top edge and the highest the
            // bottom; a constant expression gives scale 0 and a flat line at y = 0.
            var height_intval = maxY > minY ? m_height / (maxY - minY) : 0;

            var p = new GraphicsPath();
            float ptPreX = -1, ptPreY = 0;
            foreach (var pt in ptList)
            {
                // X keeps its proportion to o_width, e.g. o_width 30 on a 300 px bitmap maps x =
                // 15 to 150.
                var x = (pt.X - 0) * width_intval;
                var y = (pt.Y - minY) * height_intval;
                if (ptPreX != -1)
                    p.AddLine(ptPreX, ptPreY, x, y);
                ptPreX = x;
                ptPreY = y;
            }

            g.DrawPath(pen, p);
        }

        /// <summary>
        /// 自定义图形 
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="pen"></param>
        private void DrawScript(Graphics canvas, Pen pen)
        {
            // An empty m_data falls back to the testHz path data.
            var hzData = BRAVATIXString.IsNullOrEmpty(m_data) ? testHz : m_data;
            var iscanEmp = BRAVATIXBitmap.IsSvgStr(hzData);
            // Nothing is drawn when BRAVATIXBitmap.IsSvgStr returns true; only other data goes to
            // HzGraph with the bitmap size truncated to whole pixels.
            if (!iscanEmp)
            {
                var hzGraph = new HzGraph();
                hzGraph.DrawHz(canvas, hzData, (int)m_width, (int)m_height, pen);
            }
        }

        /// <summary>
        /// 抛物线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        private void DrawParabola(Graphics g, Pen pen)
        {
            var p = new GraphicsPath();

            var lineThick = m_lineThick / 2;
            var width = m_width - m_lineThick;
            var height = m_height - m_lineThick;

            //---------------------------------------提取抛物线方程
            //系数 = 4*A/(w*w);
            //b_X = -系数 * BW;
            //C = A
            //A = height;

            var fX = height * 4 / (width * width);
            var fB = -fX * width;
            var fC = height;
            var BX = 0;
            var BY = 0;
            var yn = (int)m_height;
            while (BX <= width)
            {
                var fY = fX * BX * BX + fB * BX + fC + lineThick;
                p.AddLine(BY, yn, BX, fY);
                BY = BX;
                yn = (int)fY;
                BX++;
            }
            g.DrawPath(pen, p);
        }

        /// <summary>
        /// 波浪线
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="pen"></param>
        private void DrawWaveLine(Graphics canvas, Pen pen)
        {
            var p = new GraphicsPath();
            float r = 4; //半径
            if (r < 10) r = 10;
            var x = 0F;
            var y = 0 + 2 * m_lineThick;
            var h = m_height - 2 * m_lineThick;
            if (y >= h) return;
            while (x <= m_width)
            {
                p.AddArc(x, y, r, h, 180, 180);
                x += r;
                p.AddArc(x, y, r, h, 180, -180);
                x += r;
            }

            canvas.DrawPath(pen, p);
        }

        /// <summary>
        /// 正弦
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="pen"></param>
        private void DrawSinLine(Graphics canvas, Pen pen)
        {
            var defX = m_lineThick / 2;
            var ofx = m_width - m_lineThick;
            double oy = (m_height - m_lineThick) / 2;
            double R = 8; //半径
            if (R < 1) R = 10;
            float x = 0;
            var y = (int)oy;
            double lineX = 6.283185307179586 / R;
            var p = new GraphicsPath();
            var pointlist = new List<PointF>();
            //前置点
            pointlist.Add(new PointF(x + defX, y + defX));
            for (var i = 0; i <= ofx; i++)
            {
                var m_x = i * lineX;
                var m_y = (int)(oy + oy * Math.Sin(m_x));
                pointlist.Add(new PointF(i + defX, m_y + defX));
            }

            var arrPts = pointlist.ToArray();
            p.AddLines(arrPts);

            canvas.DrawPath(pen, p);
        }

        //空心箭头矢量
        public void DrawArrow(Graphics canvas, Pen pen, int sx, int sy, int ex, int ey)
        {
            // The arrowhead reaches 8 units back from the tip and 3.5 units to each side of the
            // shaft.
            double topL = 8;
            double topW = 3.5;

            double ylen = topW;
            double xlen = topL;

            // ang ≈ 0.413 rad (about 23.6°) and newLen ≈ 8.73, so each back corner lies 8 units
            // back along the shaft and 3.5 units to one side.
            var ang = Math.Atan(ylen / xlen);
            var newLen = Math.Sqrt(ylen * ylen + xlen * xlen);

            // The shaft vector is rotated both ways by ang and rescaled to newLen, giving the two
            // edges of the head.
            var v1 = RotateVec(ex - sx, ey - sy, ang, true, newLen);
            var v2 = RotateVec(ex - sx, ey - sy, -ang, true, newLen);

            // E.g. a shaft from (0,0) to (100,0) gives v1 ≈ (8, 3.5), so the corners are (92,-3.5)
            // and (92,3.5), truncated to (92,-3) and (92,3).
            var x3 = ex - v1[0];
            var y3 = ey - v1[1];
            var x4 = ex - v2[0];
            var y4 = ey - v2[1];

            var tx3 = (int)x3;
            var ty3 = (int)y3;
            var tx4 = (int)x4;
            var ty4 = (int)y4;

            // The shaft is drawn directly; the head is a separate closed triangle, outlined and
            // not filled.
            canvas.DrawLine(pen, sx, sy, ex, ey);
            var gp = new GraphicsPath();
            //结束点
            gp.AddLine(ex, ey, tx3, ty3);
            gp.AddLine(tx3, ty3, tx4, ty4);
            gp.CloseFigure();
            canvas.DrawPath(pen, gp);
        }

        /// <summary>
        /// Rotates (px,py) by ang radians counter-clockwise in standard axes; with isChLen true the
        /// result is rescaled to length newLen.
        /// </summary>
        public double[] RotateVec(int px, int py, double ang, bool isChLen, double newLen)
        {
            var mathstr = new double[2];
            //矢量旋转函数，输入终点坐标（px，py）与旋转角，输出矢量旋转后坐标
            var vx = px * Math.Cos(ang) - py * Math.Sin(ang);
            var vy = px * Math.Sin(ang) + py * Math.Cos(ang);
            if (isChLen)
            {
                var d = Math.Sqrt(vx * vx + vy * vy);
                vx = vx / d * newLen;
                vy = vy / d * newLen;
                mathstr[0] = vx;
                mathstr[1] = vy;
            }
            return mathstr;
        }

        // 绘制蝴蝶线形 (a * Math.sin(t) * (Math.exp(Math.cos(t)) - 2 * Math.cos(4*t) + Math.pow(Math.sin(t / 12), 5)), a * Math.cos(t) * (Math.exp(Math.cos(t)) - 2 * Math.cos(4 * t) + Math.pow(Math.sin(t / 12), 5))) a = 15/50
        private void DrawButterfly(Graphics gc, Pen pen, int beginX, int beginY, float a, float end)
        {
            double lastX = beginX / 2;
            double lastY = beginY / 2;
            for (var t = 0.0; t < end; t += 0.1f)
            {
                var x = a * Math.Sin(t) *
                        (Math.Exp(Math.Cos(t)) - 2 * Math.Cos(4 * t) + Math.Pow(Math.Sin(t / 12), 5));
                var y = a * Math.Cos(t) *
                        (Math.Exp(Math.Cos(t)) - 2 * Math.Cos(4 * t) + Math.Pow(Math.Sin(t / 12), 5));

                gc.DrawLine(pen, (int)lastX, (int)lastY, (int)x, (int)y);
                lastX = x;
                lastY = y;
            }
        }
    }
}
