/*
 * Renders a table into a bitmap. It draws an outer border, then walks the grid row by row, and for
 * each cell found there it renders the element the cell points to, positions it by its alignment,
 * and draws the divider lines on the cell's bottom and right edges. BuildBitmap converts the
 * millimetre settings to print pixels and stores them in private fields that DrawCell reads, so
 * DrawCell depends on BuildBitmap having set them first. Row and column sizes are in millimetres,
 * and cells spanning several columns make the column loop skip the spanned columns.
 */
using source_Table = PelriRio.core.KMCellArray;
using source_Element = PelriRio.core.ElementBase;
using source_LabelModel = PelriRio.core.LabelModel;
using PelriRio.core;
using PelriRio.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
namespace PelriRio.draws
{
    public class DrawsTable : DrawsFont
    {
        /// <summary>
        /// 行
        /// </summary>
        public int rowcount;
        /// <summary>
        /// 列
        /// </summary>
        public int colcount;
        /// <summary>
        /// Stroke widths and cell padding are in millimetres; BuildBitmap converts them into the
        /// private print-pixel fields below.
        /// </summary>
        public float strokeInner;
        public float strokeOuter;
        public float cellMargin;
        /// <summary>
        /// Row heights and column widths in millimetres, indexed by row and column; each list needs
        /// at least rowcount and colcount entries.
        /// </summary>
        public List<float> rowsizes;
        public List<float> colsizes;

        public source_Table cells;
        /// <summary>
        /// Label model searched by each cell's E value to find the element drawn inside that cell.
        /// </summary>
        public source_LabelModel m_lb;

        /// <summary>
        /// When false, only cells whose Q flag is set rebuild their element bitmap; the others draw
        /// the element's existing rotated bitmap.
        /// </summary>
        public bool DrawAll;

        /// <summary>
        /// Full padding in print pixels; hfmargin, half of it, is the inset applied on the left and
        /// top.
        /// </summary>
        private float margin; // px 单元格留白
        private float hfmargin; // px 单元格留白
        private float mmStrokeInner;
        private float mmStrokeOuter;

        public DrawsTable(int bkgColor, float dip, float width, float height,bool drawAll = true) : base(bkgColor, dip, width, height)
        {
            // Defaults are a 3x3 grid, 0.5 mm strokes and 0.4 mm padding; rowsizes, colsizes,
            // cells and m_lb are not set here and must be assigned before BuildBitmap.
            this.rowcount = 3;
            this.colcount = 3;
            this.strokeInner = 0.5f;
            this.strokeOuter = 0.5f;
            this.cellMargin = 0.4f;
            this.DrawAll = drawAll;
        }

		public override void BuildBitmap()
		{
            BRAVATIXClock clock = new BRAVATIXClock();
			base.BuildBitmap();

            Clog.V("画表:(" + this.m_width + "," + this.m_height + "):" + BRAVATIXString.ListFloatToStr(this.colsizes) + ":" + BRAVATIXString.ListFloatToStr(this.rowsizes));
            // These conversions must run before the loop because DrawCell reads margin, hfmargin
            // and both stroke fields.
            this.margin = UnitConvert.MM2PrintPX(this.cellMargin);
            this.hfmargin = this.margin / 2f;
            this.mmStrokeOuter = UnitConvert.MM2PrintPX(this.strokeOuter);
            this.mmStrokeInner = UnitConvert.MM2PrintPX(this.strokeInner);
			this.originBmp = new Bitmap((int)base.m_width, (int)base.m_height);
            using (Graphics graphics = Graphics.FromImage(this.originBmp))
            using (Pen pen = new Pen(Brushes.Black, 1f))
            {
            if (this.mmStrokeOuter > 0f)
            {
                pen.Width = this.mmStrokeOuter;
                // A pen draws centred on the rectangle edge, so the rectangle is inset by half the
                // stroke; e.g. a 5 px stroke gives offset floor(2.5)=2 and size width-5 by
                // height-5.
                int strokeOffset = (int)Math.Max(0.0, Math.Floor((double)(this.mmStrokeOuter / 2f)));
                Rectangle rect = new Rectangle(strokeOffset, strokeOffset, (int)(base.m_width - this.mmStrokeOuter), (int)(base.m_height - this.mmStrokeOuter));
                graphics.DrawRectangle(pen, rect);
            }
            pen.Width = this.mmStrokeInner;
            // posX and posY only feed the closing log line; DrawCell works out each cell's
            // position from the size lists itself.
            float posX = this.mmStrokeOuter;
            float posY = this.mmStrokeOuter;

            for (int irow = 0; irow < this.rowcount; irow++)
            {
                posX = this.mmStrokeOuter;
                float rowHeight = UnitConvert.MM2PrintPX(this.rowsizes[irow]);
                // There is no increment clause, because the step depends on whether a cell starts
                // at this column.
                for (int icol = 0; icol < this.colcount; )
                {
                    float colWidth = UnitConvert.MM2PrintPX(this.colsizes[icol]);
                    KMCellBody cellAt = this.cells.GetCellAt(icol, irow);
                    if (cellAt != null)
                    {
                        posX += this.DrawCell(graphics, cellAt, icol, irow, pen);
                        // Skip the columns covered by the cell's span C; e.g. a cell at column 0
                        // with C=2 continues the loop at column 2.
                        icol += cellAt.C;
                        continue;
                    }
                    // An empty slot draws nothing, not even divider lines; only the running
                    // position advances.
                    posX += colWidth + this.mmStrokeInner;
                    icol++;
                }
                posY += rowHeight + this.mmStrokeInner;
            }

            Clog.V("画表完成：" + posX.ToString() + "," + posY.ToString() + ":" + clock.Step());
            }
		}
		private float DrawCell(Graphics canvas, KMCellBody cell, int icol, int irow, Pen paint)
        {
            float cx = cell.CellPosX(this.colsizes, this.strokeOuter, this.strokeInner);
            float cy = cell.CellPosY(this.rowsizes, this.strokeOuter, this.strokeInner);
            // The cell's origin is computed in millimetres from the size lists, and bSize covers
            // the whole span including the inner strokes between spanned tracks.
            PointF bSize = cell.CalcCellSize(icol, irow, this.colsizes, this.rowsizes, this.strokeInner);
            float x = UnitConvert.MM2PrintPX(cx);
            float y = UnitConvert.MM2PrintPX(cy);
            float width = UnitConvert.MM2PrintPX(bSize.X);
            float height = UnitConvert.MM2PrintPX(bSize.Y);
            // Widths and heights are clamped to at least 10 px.
            if (width < 10)
                width = 10;
            if (height < 10)
                height = 10;

            source_Element ele = m_lb.InnerElementFindById(cell.E);
            if (ele != null)
            {
                bool drawAll = DrawAll || cell.Q;

                ele.SetScalePos(1);
                if (drawAll)
                {
                    // The element's size is set to the cell size minus padding, converted from
                    // print pixels, for the build only, then restored so its stored size stays
                    // unchanged.
                    if (ele.SizeAsCell)
                    {
                        float orgW = ele.RWidth;
                        float orgH = ele.RHeight;
                        float val = (float)UnitConvert.PrPX2PX(width - this.margin);
                        float getval = (float)UnitConvert.PrPX2PX(height - this.margin);
                        // 2D barcodes are kept square using the smaller side; e.g. 200 by 120
                        // becomes 120 by 120.
                        if (ele.Type == ELEMENTTYPE.BARCODE2D)
                        {
                            val = getval = Math.Min(val, getval);
                        }
                        ele.RWidth = val;
                        ele.RHeight = getval;
                        ele.BuildBitmap(false);
                        ele.RWidth = orgW;
                        ele.RHeight = orgH;
                    }
                    else
                    {
                        ele.BuildBitmap(false);
                    }
                    Clog.D("画单元("
                        + icol + "," + irow + "),坐标("
                        + cx + "," + cy + "),尺寸("
                        + width + "," + height + "),行列数:" + cell.C + "," + cell.R + ",类" + ele.Type + ",内容:[" + ele.Content + "],结果图(" + ele.normalBmp.Width + "," + ele.normalBmp.Height + ")");
                }

                Bitmap eleBmp = ele.GetRotatedBmp();

                if (eleBmp != null)
                {
                    int elew = eleBmp.Width;
                    int eleh = eleBmp.Height;
                    int detw = 0;
                    int deth = 0;
                    // The low nibble selects horizontal alignment: 0 left, 1 centre, 2 right,
                    // anything else left. E.g. width 100, element 40, margin 10: centre gives 25,
                    // and right with hfmargin 5 gives 55.
                    int Align = ele.ParentAlign & 0xf; // 水平
                    switch (Align)
                    {
                        case 0:
                            detw = 0;
                            break;
                        case 1:
                            detw = (int)(width - elew - this.margin) / 2;
                            break;
                        case 2:
                            detw = (int)(width - elew - this.hfmargin);
                            break;
                    }
                    // Bits 4 to 7 select vertical alignment using the same codes as the horizontal
                    // case.
                    Align = (ele.ParentAlign >> 4) & 0xf; // 垂直
                    switch (Align)
                    {
                        case 0:
                            deth = 0;
                            break;
                        case 1:
                            deth = (int)(height - eleh - this.margin) / 2;
                            break;
                        case 2:
                            deth = (int)(height - eleh - this.hfmargin);
                            break;
                    }
                    // An element larger than the cell gives a negative offset, which is clamped so
                    // it starts at the padded corner.
                    if (detw < 0)
                        detw = 0;
                    if (deth < 0)
                        deth = 0;

                    int px = (int)(x + this.hfmargin + detw);
                    int py = (int)(y + this.hfmargin + deth);
                    // The target area is the space left after padding and offset, capped at the
                    // element's own size; DrawImageUnscaledAndClipped never scales the image, so
                    // anything larger is cut off.
                    int pw = (int)(width - this.margin - detw);
                    int ph = (int)(height - this.margin - deth);
                    if (pw > elew)
                        pw = elew;
                    if (ph > eleh)
                        ph = eleh;
                    Rectangle destRect = new Rectangle(px, py, pw, ph);
                    canvas.DrawImageUnscaledAndClipped(eleBmp, destRect);
                }
                else
                {
                    Clog.W("单元格(" + icol + "," + irow + ")还未绘制");
                }
            }
            int hStroke = (int)Math.Ceiling(this.mmStrokeInner / 2);
            int oStroke = (int)Math.Ceiling(this.mmStrokeOuter / 2);
            if (this.mmStrokeInner > 0)
            {
                // A bottom line is drawn only when the cell's row span stops short of the last
                // row; the outer border closes the final edge.
                if (irow + cell.R < this.rowcount)
                {
                    // 画横线
                    float extw = x + width;
                    // In the last column the line is extended by a full outer stroke so it reaches
                    // the border; otherwise it is extended by a full inner stroke so it meets the
                    // next vertical line.
                    if (icol + cell.C == this.colcount)
                    {
                        extw = extw + oStroke + oStroke; // 在最右侧时的超出部分
                    }
                    else
                    {
                        extw = extw + hStroke + hStroke; // 横线的右端超过画布部分
                    }
                    // Starting 1 px to the left makes the line overlap the neighbouring vertical
                    // divider, so no gap is left at the junction.
                    float x1 = x - 1; 
                    float y1 = y + height + hStroke;
                    canvas.DrawLine(paint, new PointF(x1, y1), new PointF(extw, y1));
                }
                // A right line is drawn only when the column span stops short of the last column.
                if (icol + cell.C < this.colcount)
                {
                    // 画竖下  
                    float exth = y + height;
                    if (irow + cell.R == this.rowcount)
                    {
                        exth = exth + oStroke + oStroke; // 在最下方时的超出部分
                    }
                    else
                    {
                        exth = exth + hStroke + hStroke; // 竖线的下端超过画布部分
                    }
                    float x1 = x + width + hStroke;
                    float y1 = y - 1;
                    canvas.DrawLine(paint, new PointF(x1, y1), new PointF(x1, exth));
                }
            }

			// Returns the clamped pixel width without the stroke; the caller adds it to posX.
			return width;
        }
    }
}
