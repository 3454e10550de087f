/*
 * Implements a table element on a label: a grid of RowCount × ColCount cells whose column widths
 * and row heights, in millimetres, are kept in ColSizes and RowSizes, with an outer border of
 * StrokeWidthOut and inner lines of StrokeWidth. Cell content is not stored in the table; a cell's
 * E field holds the ID of another element that the owning LabelModel finds through
 * InnerElementFindById, and the evaluate, selection and content methods all reach cells that way.
 * Rendering hands the sizes and the KMCellArray to DrawsTable. Resizing scales every row and
 * column by one ratio, while row and column edits change one list entry, update the KMCellArray,
 * then recompute the element size from the lists in RejustSizeByCell, so the lists, the counts and
 * the cell grid must change together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml;
using PelriRio.draws;
using PelriRio.Utils;
using static PelriRio.core.ElementBase;

namespace PelriRio.core
{
    /// <summary>
    /// 表格区
    /// </summary>
    public class ElementTable : ElementBase
    {
        /// <summary>
        /// Row heights in mm, one per row; the element height is their sum plus both outer strokes
        /// and one inner stroke between each pair of rows.
        /// </summary>
        [BRAVATIXField(Name = "rowsizes", Type = "ListFloat")]
        public List<float> RowSizes { get; set; }


        [BRAVATIXField(Name = "colsizes", Type = "ListFloat")]
        public List<float> ColSizes { get; set; }

        [BRAVATIXField(Name = "cells", Type = "KMCellArray")]
        public KMCellArray Cells { get; set; }


        [BRAVATIXField(Name = "rowcount", Type = "Integer")]
        public int RowCount { get; set; } = 3;

        [BRAVATIXField(Name = "colcount", Type = "Integer")]
        public int ColCount { get; set; } = 3;

        [BRAVATIXField(Name = "strokeWidth", Type = "Float")]
        public float StrokeWidth { get; set; } = 0.5f;
        [BRAVATIXField(Name = "strokeWidthOut", Type = "Float")]
        public float StrokeWidthOut { get; set; } = 1.0f;

        /// <summary>
        /// Public flag that starts true; nothing in this class reads or changes it.
        /// </summary>
        public bool opened = true;


        // 从头创建的构造函数
        public ElementTable(LabelModel label):base(label, ELEMENTTYPE.TABLE, "", 0, 0, 15, 9 ,false)
        {
            // Builds a 3×3 grid over 15 × 9 mm with an outer stroke of 0.3 and inner strokes of
            // 0.15.
            Init(3, 3, 15, 9, 0.3f, 0.15f);
        }


        public ElementTable(LabelModel lb, int nrow, int ncol, float x, float y, float w, float h, float strokeWin, float strokeWout) : base(lb, ELEMENTTYPE.TABLE, "", x, y, w, h, true)
        {
            // Init takes columns before rows and the outer stroke before the inner one, so the
            // arguments are reordered from this constructor's signature.
            Init(ncol, nrow, w, h, strokeWout, strokeWin);
        }

        private void Init(int nCol, int nRow, float w, float h, float outStrokeW, float innerStrokeW)
        {
            // A zero or negative count becomes 1, which keeps the divisions below from using zero
            // or a negative count.
            if (nCol <= 0) { nCol = 1; }
            if (nRow <= 0) { nRow = 1; }

            RowCount = nRow;
            ColCount = nCol;
            RowSizes = new List<float>();
            ColSizes = new List<float>();

            StrokeWidth = innerStrokeW;
            StrokeWidthOut = outStrokeW;

            // Splits the space left after the strokes evenly: for 15 mm wide, 3 columns, outer 0.3
            // and inner 0.15, cw = (15 − 0.6 − 0.3) / 3 = 4.7 mm; the 9 mm height gives ch = (9 −
            // 0.6 − 0.3) / 3 = 2.7 mm.
            float cw = (w - 2 * StrokeWidthOut - (ColCount - 1) * StrokeWidth) / nCol;
            float ch = (h - 2 * StrokeWidthOut - (RowCount - 1) * StrokeWidth) / nRow;

            for (int i = 0; i < RowCount; i++)
            {
                RowSizes.Add(ch);
            }
            for (int i = 0; i < ColCount; i++)
            {
                ColSizes.Add(cw);
            }
            //初始化所有，默认3*3
            Cells = new KMCellArray(nCol, nRow);
        }


        public override bool BuildBitmap(bool buseDisplay = false)
        {
            // The base call always gets false, so the buseDisplay argument here has no effect on
            // it.
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            // The final true passed to DrawsTable is the only difference from BuildBitmapPart,
            // which passes false.
            DrawsTable dresult = new DrawsTable(BkgColor, m_owner.PageDpi, ElementWidth, ElementHeight, true)
            {
                m_lb = m_owner,
                strokeInner = StrokeWidth,
                strokeOuter = StrokeWidthOut,
                rowsizes = RowSizes,
                colsizes = ColSizes,
                rowcount = RowCount,
                colcount = ColCount,
                cells = Cells
            };
            dresult.BuildBitmap();
            // The rendered bitmap replaces normalBmp, which DrawInLabel in the base class then
            // draws.
            normalBmp = dresult.originBmp;
            return true;            
        }
        /// <summary>
        /// Same as BuildBitmap except that DrawsTable is constructed with false as its last
        /// argument.
        /// </summary>
        public bool BuildBitmapPart()
        {
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            DrawsTable dresult = new DrawsTable(BkgColor, m_owner.PageDpi, ElementWidth, ElementHeight, false)
            {
                m_lb = m_owner,
                strokeInner = StrokeWidth,
                strokeOuter = StrokeWidthOut,
                rowsizes = RowSizes,
                colsizes = ColSizes,
                rowcount = RowCount,
                colcount = ColCount,
                cells = Cells
            };
            dresult.BuildBitmap();
            normalBmp = dresult.originBmp;
            return true;
        }

        public override bool Eval_edit()
        {
            // Evaluates, in edit mode, each element referenced by a cell; if any of them has a
            // dirty bitmap, the table's own bitmap is marked dirty so it is rebuilt with the new
            // content.
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (!BRAVATIXString.IsNullOrEmpty(cell.E))
                    {
                        ElementBase el = m_owner.InnerElementFindById(cell.E);
                        if (el != null)
                        {
                            el.Eval_edit();
                            if (el.BmpIsDirty)
                            {
                                SetBmpDirty();
                            }
                        }
                    }
                }
            }

            return true;
        }

        public override bool Eval_preview(System.Data.DataRow dr, int instanceIDX)
        {
            // Same walk as Eval_edit, passing the data row and instance index on to each
            // referenced element.
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (!BRAVATIXString.IsNullOrEmpty(cell.E))
                    {
                        ElementBase el = m_owner.InnerElementFindById(cell.E);
                        if (el != null)
                        {
                            el.Eval_preview(dr, instanceIDX);
                            if (el.BmpIsDirty)
                            {
                                SetBmpDirty();
                            }
                        }
                    }
                }
            }
            return true;
        }

        public override bool Eval_print(System.Data.DataRow dr, int instanceIDX)
        {
            // Same walk as Eval_preview, calling Eval_print on each referenced element.
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (!BRAVATIXString.IsNullOrEmpty(cell.E))
                    {
                        ElementBase el = m_owner.InnerElementFindById(cell.E);
                        if (el != null)
                        {
                            el.Eval_print(dr, instanceIDX);
                            if (el.BmpIsDirty)
                            {
                                SetBmpDirty();
                            }
                        }
                    }
                }
            }
            return true;
        }


        public override void DrawInLabel(System.Drawing.Graphics g, BuildMode mode, bool bScreen)
        {
            // Rebuilds the bitmap before drawing when the element is being resized or none has
            // been built yet.
            if (isresize || normalBmp == null)
            {
                BuildBitmap();
            }
            base.DrawInLabel(g, mode, bScreen);
        }

        public override void FromXml(XmlNode node)
        {
            // If the loaded cell array has no row 0, it is replaced by an empty grid sized from
            // the loaded ColCount and RowCount.
            base.FromXml(node);
            // 重新扫描
            if (Cells.GetRow(0)==null)
            {
                Cells = new KMCellArray(ColCount, RowCount);
            }
            
        }

        /// <summary>
        /// Reverses the Init formula: the sum of the column widths plus 2 × outer stroke plus
        /// (ColCount − 1) × inner stroke gives ElementWidth, and the same for height; e.g. three
        /// 4.7 mm columns with 0.3/0.15 strokes give 14.1 + 0.6 + 0.3 = 15 mm.
        /// </summary>
        public void RejustSizeByCell()
        {
            if (RowCount < 1 || ColCount < 1)
            {
                return;
            }
            // Assumes each list holds at least ColCount or RowCount entries.
            float w = 0, h = 0;
            for (int i = 0; i < ColCount; i++)
            {
                w += ColSizes[i];
            }
            for (int i = 0; i < RowCount; i++)
            {
                h += RowSizes[i];
            }
            ElementWidth = w + StrokeWidthOut * 2 + (ColCount - 1) * StrokeWidth;
            ElementHeight = h + StrokeWidthOut * 2 + (RowCount - 1) * StrokeWidth;
        }

        public void IncSize(float dx, float dy)
        {
            // dx and dy are display-pixel deltas added to the current rendered size, then
            // converted to mm for SetSize.
            float neww = RWidth + dx;
            float newh = RHeight + dy;

            // When IsVertical() is true, the width and height passed to SetSize are swapped.
            if (IsVertical()) { SetSize(ViewPx2MM(newh), ViewPx2MM(neww)); }
            else { SetSize(ViewPx2MM(neww), ViewPx2MM(newh)); }
        }
        /// <summary>
        /// Takes an absolute size in display pixels and applies it like IncSize, including the
        /// width/height swap when IsVertical() is true.
        /// </summary>
        public void SetDisplaySize(float neww, float newh)
        {
            if (IsVertical()) { SetSize(ViewPx2MM(newh), ViewPx2MM(neww)); }
            else { SetSize(ViewPx2MM(neww), ViewPx2MM(newh)); }
        }

        /// <summary>
        /// Collects the elements of cells whose Q flag is set and whose E names an element the
        /// owner can find; cells with no element are skipped.
        /// </summary>
        public List<ElementBase> GetAllSelected()
        {
            List<ElementBase> ret = new List<ElementBase>();
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (cell.Q && !BRAVATIXString.IsNullOrEmpty(cell.E))
                    {
                        ElementBase el = m_owner.InnerElementFindById(cell.E);
                        if (el != null)
                        {
                            ret.Add(el);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches ID against each cell's element reference E, not a separate cell ID, and returns
        /// the first match in row-major order, or null.
        /// </summary>
        public KMCellBody GetCellByCellID(string ID)
        {
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (!BRAVATIXString.IsNullOrEmpty(cell.E))
                    {
                        if (cell.E.Equals(ID))
                        {
                            return cell;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scales every column by one ratio and every row by another so that the strokes keep their
        /// widths and the cells absorb the change.
        /// </summary>
        public override bool SetSize(float neww, float newh)
        {
            float w = 0;
            float h = 0;
            // 32767 is only a starting value that the first real size replaces.
            float minW = 32767;
            float minH = 32767;
            for (int i = 0; i < ColCount; i++)
            {
                float cw = ColSizes[i];
                w += cw;
                if (cw < minW)
                {
                    minW = cw;
                }
            }
            for (int i = 0; i < RowCount; i++)
            {
                float ch = RowSizes[i];
                h += ch;
                if (ch < minH)
                {
                    minH = ch;
                }
            }

            float ew = neww - ((ColCount - 1) * StrokeWidth + 2 * StrokeWidthOut);
            float eh = newh - ((RowCount - 1) * StrokeWidth + 2 * StrokeWidthOut);

            // Example: three 4.7 mm columns, strokes 0.3/0.15, neww = 30 → ew = 30 − 0.9 = 29.1,
            // wRatio = 29.1 / 14.1 ≈ 2.06, so each column becomes about 9.7 mm.
            float wRatio = ew / w;
            float hRatio = eh / h;

            // Rejects the whole resize if the smallest row or column would fall below 3 mm after
            // scaling; in that case no size is changed.
            if ((minW * wRatio) < 3 || (minH * hRatio) < 3)
            {
                Clog.V("********设置表尺寸：(" + neww.ToString() + "," + newh.ToString() + ") 失败");
                return false;
            }
            for (int i = 0; i < ColCount; i++)
            {
                ColSizes[i] = ColSizes[i] * wRatio;
            }
            for (int i = 0; i < RowCount; i++)
            {
                RowSizes[i] = RowSizes[i] * hRatio;
            }
            Clog.V("********设置表尺寸：(" + neww.ToString() + "," + newh.ToString() + ") 成功");

            // The element size is set to the requested values directly, not recomputed from the
            // scaled lists.
            ElementWidth = neww;
            ElementHeight = newh;
            return true;
        }

        internal static ElementBase NewElementTable(LabelModel label)
        {
            // Makes a table one third of the label's width and height, at least 15 × 10 mm,
            // centred on the label, with a 0.33 mm inner stroke and a 0.67 mm outer stroke.
            float w = (float)(label.Width );
            float h = (float)(label.Height );
            float nw = (float)(label.Width  / 3f);
            float nh = (float)(label.Height  / 3f);
            if (nh < 10) nh = 10;
            if (nw < 15) nw = 15;
            float x = (w - nw) / 2;
            float y = (h - nh) / 2;
            return new ElementTable(label, 3, 3, x,y, nw, nh, 0.33333334f, 0.66666670f);
        }

        /// <summary>
        /// 通过鼠标选择区域判断点击哪个格子
        /// </summary>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <returns></returns>
        public KMCellBody SelectCellByDispPos(float px, float py)
        {
            // px and py are display coordinates; they are made relative to the element's displayed
            // top-left corner.
            float dx = px - DispLeft;
            float dy = py - DispTop;
            int detecter = 6;
            float fuzz = 0.2f;
            // A click within 6 display pixels of any edge counts as the outer frame and selects no
            // cell.
            if (dx < detecter|| dy < detecter || dx> RWidth-detecter || dy > RHeight-detecter)
            {
                Clog.V("在外框上");
                return null;
            }
            //把原位置坐标转换为变形后的坐标dx,dy
            switch (Mirror)
            {
                case 1://左右镜像
                    dx = RWidth - dx;
                    break;
                case 2://上下镜像
                    dy = RHeight - dy;
                    break;
                case 3://移位镜像
                    dx = RWidth - dx;
                    dy = RHeight - dy;
                    break;
                default://0 无镜像
                    break;
            }
            // Converts to mm and removes the display scale, which gives the same units as ColSizes
            // and RowSizes.
            double dxmm = UnitConvert.Px2MM(dx) / scale;
            double dymm = UnitConvert.Px2MM(dy) / scale;

            //把变形后的dx，dy转换为原位置坐标 lx,ly
            double lx, ly;
            // Maps the point from the rotated view back to the unrotated table; at 90° and 270°
            // the displayed width and height are the unrotated height and width.
            switch (UnitConvert.Angle2Rotation(Rotation))
            {
                default://0
                    lx = dxmm;
                    ly = dymm;
                    break;
                case 1://90° 90°时的宽=旋转前的高 90°时的高=旋转前的宽
                    lx = dymm;
                    ly = UnitConvert.Px2MM(RWidth / scale) - dxmm;
                    break;
                case 2://180°
                    lx = UnitConvert.Px2MM(RWidth / scale) - dxmm;
                    ly = UnitConvert.Px2MM(RHeight / scale) - dymm;
                    break;
                case 3://270°
                    ly = dxmm;
                    lx = UnitConvert.Px2MM(RHeight / scale) - dymm;
                    break;
            }

            for (int r = 0; r < RowCount; r++)
            {
                // Walks the raw KMCell rows and tests only cells for which IsHeader() is true,
                // using the body's computed offset and span size.
                List<KMCell> cells = Cells.GetRow(r);
                int cc = cells.Count;
                for (int c = 0; c < cc; c++)
                {
                    KMCell cell = cells[c];
                    if (cell.IsHeader())
                    {
                        KMCellBody cellBody = cell.B;
                        System.Drawing.PointF cellOff = cellBody.CalcCellPos(ColSizes, RowSizes, StrokeWidthOut, StrokeWidth);
                        System.Drawing.PointF cellSize = cellBody.CalcCellSize(c, r, ColSizes, RowSizes, StrokeWidth);

                        // The 0.2 mm fuzz shrinks each cell on every side, so a click on or next
                        // to a grid line matches no cell.
                        if (lx >= cellOff.X + fuzz && lx < cellOff.X + cellSize.X - fuzz && ly >= cellOff.Y + fuzz && ly < cellOff.Y + cellSize.Y - fuzz)
                        {
                            return cellBody;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 给指定到单元格设置内容
        /// </summary>
        /// <param name="iCol"></param>
        /// <param name="iRow"></param>
        /// <param name="ss"></param>
        public void SetCellContent(int iCol, int iRow, string ss)
        {
            // Writes the text into the referenced element's Content and data; nothing happens if
            // the cell, its E or the element is missing.
            KMCellBody cell = Cells.GetCellOn(iCol, iRow);
            if (cell != null)
            {
                if (cell.E != null)
                {
                    ElementBase el = m_owner.InnerElementFindById(cell.E);
                    if (el != null)
                    {
                        el.Content = ss;
                        el.data = ss;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the cell is null, has no element reference, or the element
        /// cannot be found.
        /// </summary>
        public string CellContent(KMCellBody cell)
        {
            if (cell != null && cell.E != null)
            {
                ElementBase el = m_owner.InnerElementFindById(cell.E);
                if (el != null)
                {
                    return el.Content;
                }
            }
            return "";
        }

        /// <summary>
        /// The left edge is the outer stroke plus each earlier column and its inner stroke: with
        /// 0.3/0.15 strokes and 4.7 mm columns, X = 2 gives 0.3 + 2 × 4.85 = 10.0 mm, then
        /// converted to display pixels and truncated.
        /// </summary>
        public int CellPosX(KMCellBody cell)
        {
            float x = StrokeWidthOut;
            int cellIC = cell.X;
            // The column index is capped at ColCount so the loop reads no past the number of
            // columns.
            if (cellIC > ColCount)
            {
                cellIC = ColCount;
            }

            for (int i = 0; i < cellIC; i++)
            {
                x += (ColSizes[i] + StrokeWidth);
            }
            return (int)MM2ViewPx(x);
        }
        public int CellPosY(KMCellBody cell)
        {
            float y = StrokeWidthOut;
            int cellIR = cell.Y;
            if (cellIR > RowCount)
            {
                cellIR = RowCount;
            }

            for (int i = 0; i < cellIR; i++)
            {
                y += (RowSizes[i] + StrokeWidth);
            }
            return (int)MM2ViewPx(y);
        }
        /// <summary>
        /// Height of a cell spanning R rows: the first row plus each further row and the inner
        /// stroke above it; returns 5 if any spanned row lies past RowSizes.
        /// </summary>
        public int CellHeight(KMCellBody cell)
        {
            if (cell.Y >= RowSizes.Count)
            {
                Clog.V("越界了");
                return 5;
            }
            float h = RowSizes[cell.Y];
            for (int i = 1; i < cell.R; i++)
            {
                int yvalue = cell.Y + i;
                if (yvalue >= RowSizes.Count)
                {
                    return 5;
                }
                h += (RowSizes[yvalue] + StrokeWidth);
            }
            return (int)MM2ViewPx(h);
        }
        /// <summary>
        /// Width across the C columns the cell spans, in the same way as CellHeight but with no
        /// range check on the column indices.
        /// </summary>
        public int CellWidth(KMCellBody cell)
        {
            float w = ColSizes[cell.X];
            for (int i = 1; i < cell.C; i++)
            {
                w += (ColSizes[cell.X + i] + StrokeWidth);
            }
            return (int)MM2ViewPx(w);
        }
        public int CellWidthReal(KMCellBody cell)
        {
            float w = ColSizes[cell.X];
            for (int i = 1; i < cell.C; i++)
            {
                w += (ColSizes[cell.X + i] + StrokeWidth);
            }
            // Same as CellWidth but with 0.4 mm taken off before the conversion to display pixels.
            return (int)MM2ViewPx(w - 0.4f);
        }
        /// <summary>
        /// Draws a half-transparent blue rectangle over each cell whose Q flag is set, using the
        /// same rotation and then mirror mapping as the view so the highlight sits on the drawn
        /// cell.
        /// </summary>
        public void DrawCellSelected(DrawingContext dc)
        {
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColCount; c++)
                {
                    KMCellBody cell = Cells.GetCellAt(c, r);
                    if (cell == null)
                        continue;
                    if (cell.Q)
                    {
                        float x, y, w, h;
                        switch (UnitConvert.Angle2Rotation(Rotation))
                        {
                            default:
                                // The rectangle starts 2 pixels inside the cell's top-left corner
                                // and is 2 pixels smaller in width and height.
                                x = CellPosX(cell) + 2;
                                y = CellPosY(cell) + 2;
                                w = CellWidth(cell) - 2;
                                h = CellHeight(cell) - 2;
                                break;
                            case 1://90° 90°时的宽=旋转前的高 90°时的高=旋转前的宽
                                // At 90° the cell's unrotated Y becomes a distance from the right
                                // edge, and its width and height trade places.
                                x = RWidth - CellPosY(cell) - CellHeight(cell) + 2;
                                w = CellHeight(cell) - 2;
                                y = CellPosX(cell) + 2;
                                h = CellWidth(cell) - 2;
                                break;
                            case 2://180°
                                x = RWidth - CellPosX(cell) - CellWidth(cell) + 2;
                                w = CellWidth(cell) - 2;
                                y = RHeight - CellPosY(cell) - CellHeight(cell) + 2;
                                h = CellHeight(cell) - 2;
                                break;
                            case 3://270°
                                x = CellPosY(cell) + 2;
                                w = CellHeight(cell) - 2;
                                y = RHeight - CellPosX(cell) - CellWidth(cell) + 2;
                                h = CellWidth(cell) - 2;
                                break;
                        }
                        //处理镜像
                        switch (Mirror)
                        {
                            case 1:
                                // Mirroring is applied after rotation, flipping the finished
                                // rectangle within the displayed bounds.
                                x = RWidth - x - w;
                                break;
                            case 2:
                                y = RHeight - y - h;
                                break;
                            case 3:
                                x = RWidth - x - w;
                                y = RHeight - y - h;
                                break;
                            default:
                                break;
                        }
                        Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 131, 232));
                        dc.DrawRectangle(brush, null, new System.Windows.Rect(x, y, w, h));
                    }
                }
            }

        }

        public bool InsertRow(int at)
        {
            // Rows are capped at 10; the user is shown a toast and nothing changes.
            if (RowSizes.Count >= 10)
            {
                BRAVATIXToast.Show("已有10行，不能再添加", 2);
                return false;
            }
            // The new row copies the height of row at and is inserted before it, so at must be a
            // valid index.
            float size = RowSizes[at];
            RowSizes.Insert(at, size);
            RowCount += 1;
            Cells.IncRow(at);

            RejustSizeByCell();
            return true;
        }
        /// <summary>
        /// Appends after the last row spanned by the cell at (col, row), so a merged cell is not
        /// split.
        /// </summary>
        public bool AppendRow(int col, int row)
        {
            KMCellBody cell = Cells.GetCellAt(col, row);
            int at = row + cell.R - 1;
            return AppendRow(at);
        }
        public bool AppendRow(int at)
        {
            if (RowSizes.Count >= 10)
            {
                BRAVATIXToast.Show("已有10行，不能再添加", 2);
                return false;
            }
            // An index past the end is clamped to the last row.
            if (at >= RowSizes.Count)
            {
                at = RowSizes.Count - 1;
            }
            float size = RowSizes[at];
            RowSizes.Insert(at + 1, size);
            // RowCount is taken from the list size here, not incremented as in InsertRow.
            RowCount = RowSizes.Count;
            Cells.IncRow(at+1);

            RejustSizeByCell();
            return true;
        }

        public bool DeleteRow(int at)
        {
            if (at < 0 || at >= RowSizes.Count)
            {
                return false;
            }
            if (RowSizes.Count <= 1)
            {
                BRAVATIXToast.Show("只有一行，不能再删除", 2);
                return false;
            }

            // The size list and count change only when the cell array accepts the deletion;
            // otherwise the table stays as it was and false is returned.
            if (Cells.DecRow(at))
            {
                RowSizes.RemoveAt(at);
                RowCount -= 1;

                RejustSizeByCell();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Column counterpart of InsertRow: the 10-column cap, a copy of column at's width inserted
        /// before it, and the grid resized.
        /// </summary>
        public bool InsertCol(int at)
        {
            if (ColSizes.Count >= 10)
            {
                BRAVATIXToast.Show("已有10列，不能再添加", 2);
                return false;
            }
            float size = ColSizes[at];
            ColSizes.Insert(at, size);
            ColCount += 1;
            Cells.IncCol(at);

            RejustSizeByCell();
            return true;
        }
        /// <summary>
        /// Appends after the last column spanned by the cell at (col, row).
        /// </summary>
        public bool AppendCol(int col, int row)
        {
            KMCellBody cell = Cells.GetCellAt(col, row);
            int at = col + cell.C - 1;
            return AppendCol(at);
        }
        public bool AppendCol(int at)
        {
            if (ColSizes.Count >= 10)
            {
                BRAVATIXToast.Show("已有10列，不能再添加", 2);
                return false;
            }
            if (at >= ColSizes.Count)
            {
                at = ColSizes.Count - 1;
            }
            float size = ColSizes[at];
            ColSizes.Insert(at + 1, size);
            // Unlike AppendRow, the count is incremented rather than read from the list.
            ColCount += 1;
            Cells.IncCol(at+1);

            RejustSizeByCell();
            return true;
        }
        public bool DeleteCol(int at)
        {
            if (at < 0 || at >= ColSizes.Count)
            {
                return false;
            }
            if (ColSizes.Count <= 1)
            {
                BRAVATIXToast.Show("只有一列，不能再删除", 2);
                return false;
            }
            // As in DeleteRow, the width list and count change only if the cell array removes the
            // column.
            if (Cells.DecCol(at))
            {
                ColSizes.RemoveAt(at);
                ColCount -= 1;

                RejustSizeByCell();
                return true;
            }
            return false;
        }
    }


}
