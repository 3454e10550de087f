/*
 * Models a table as a grid in which each merged region is kept by one header cell: every cell
 * records its own position and its header's, and only the header holds a body with the span, the
 * bound element ID and the bodies it absorbed. Row and column inserts and deletes shift cells,
 * headers and absorbed bodies together, and refuse to cut through a merge. Join folds a rectangle
 * into one header and keeps the old headers for Split to restore; both bind the resulting header
 * to an element in the owner's inner element list. Bodies also compute cell pixel size and
 * position.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using PelriRio.Utils;

namespace PelriRio.core
{
    /// <summary>
    /// Grid stored row-major as Arr[row][col]; Nrow and Ncol must match its dimensions, and every
    /// mutating method updates them together.
    /// </summary>
    public class KMCellArray
    {

        [JsonProperty("nrow")]
        public int Nrow { get; set; }

        [JsonProperty("ncol")]
        public int Ncol { get; set; }

        /// <summary>
        /// Private but marked JsonProperty, so Newtonsoft.Json still writes and restores it along
        /// with the counts.
        /// </summary>
        [JsonProperty("arr")]
        private List<List<KMCell>> Arr { get; set; }



        /// <summary>
        /// 创建表格阵列
        /// </summary>
        public KMCellArray()
        {
            Nrow = 0;
            Ncol = 0;
            Arr = new List<List<KMCell>>();
        }

        /// <summary>
        /// Takes the column count first; each new cell is its own 1x1 header.
        /// </summary>
        public KMCellArray(int nCol, int nRow)
        {
            Nrow = nRow;
            Ncol = nCol;
            Arr = new List<List<KMCell>>();
            for (int iRow = 0; iRow < nRow; iRow++)
            {
                var rowarr = new List<KMCell>();
                Arr.Add(rowarr);
                for (int iCol = 0; iCol < nCol; iCol++)
                {
                    var cell = new KMCell(iCol, iRow);
                    rowarr.Add(cell);
                }
            }
        }

        public List<KMCell> GetRow(int irow)
        {
            // An empty grid yields null; a row index outside the grid throws.
            if (Arr.Count == 0) return null;
            return Arr[irow];
        }



        /// <summary>
        /// Inserts an empty row at index before (0 to Nrow; Nrow appends). A displaced cell whose
        /// header lies above it (H &lt; Y) is inside a vertical merge, so the new cell joins that
        /// merge with no body, the header's row span grows, and the old cell only moves down.
        /// Example: column 0 merged over rows 0-1 (R=2), IncRow(1): the new cell (0,1) points to
        /// header (0,0), R becomes 3, and the old row-1 cell gets Y=2.
        /// </summary>
        public  bool IncRow(int before)
        {
            if (before < 0 || before > this.Nrow) return false;




            var rowArr = new List<KMCell>();

            for (int iCol = 0; iCol < this.Ncol; iCol++)
            {
                var newcell = new KMCell(iCol, before);

                if(before< this.Nrow)
                {
                     
                    var targetcell = this.Arr[before][iCol];
                    if (targetcell.H < targetcell.Y)
                    {
                        newcell.F = targetcell.F;
                        newcell.H = targetcell.H;
                        newcell.B = null;
                        if (iCol == targetcell.F)
                        {
                            // Only the merge's leftmost column bumps R, so a merge several columns
                            // wide grows by one row, not by its width.
                            this.Arr[targetcell.H][targetcell.F].B.R++;
                        }
                        targetcell.Y++;
                    }
                    else
                    {
                        // IncRowNo moves both the cell's own row and its header row, and shifts
                        // its body and absorbed bodies too, keeping the header and later Split
                        // targets aligned.
                        targetcell.IncRowNo(1);
                    }
                }



                rowArr.Add(newcell);

            }

            this.Arr.Insert(before, rowArr);

            this.Nrow++;
            // Starts at before+2 because before+1 now holds the displaced row, which was handled
            // above; cells whose header is above the insertion keep H and only move down.
            for (int i = before + 2; i < this.Nrow; i++)
            {
                rowArr = this.Arr[i];

                for (int iCol = 0; iCol < this.Ncol; iCol++)
                {
                    if (rowArr[iCol].H < before)
                    {
                        rowArr[iCol].Y++;
                    }
                    else
                    {
                        rowArr[iCol].IncRowNo(1);
                    }
                }
            }

            


            return true;
        }


        /// <summary>
        /// Removes a row only when no merge crosses it: every cell's header must sit on this row
        /// with a one-row span. Otherwise a toast asks the user to split first and nothing changes.
        /// </summary>
        public bool DecRow(int index)
        {
            if(index<0 || index >= this.Nrow) return false;

 
            List<KMCell> rowArr = this.Arr[index];

            for (int iCol = 0; iCol < this.Ncol; iCol++)
            {

                var kmcell = rowArr[iCol];
                KMCell headerCell = this.Arr[kmcell.H][kmcell.F];
                // A header on this same row with R=1 passes, so cells merged only across columns
                // are deleted along with the row.
                if (headerCell.Y < index || (headerCell.B != null &&  headerCell.Y + headerCell.B.R - 1 > index)) //刚好滑到此行或者跨行
                {
                    BRAVATIXToast.Show("该行有多行单元格，请先拆分");
                    return false;
                }

            }

            this.Arr.RemoveAt(index);

            this.Nrow--;

            // Since no merge crosses the removed row, every later cell and its header move up
            // together, so IncRowNo(-1) is enough.
            for (int i = index; i < this.Nrow; i++)
            {
                rowArr = this.Arr[i];

                for (int iCol = 0; iCol < this.Ncol; iCol++)
                {
                    rowArr[iCol].IncRowNo(-1);
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts an empty column at index before. It is refused without a message when any cell
        /// in that column has its header to its left, since the insert would cut a horizontal
        /// merge. Appending at Ncol skips the check.
        /// </summary>
        public bool IncCol(int before)
        {
            if (before < 0 || before > this.Ncol) return false;


            if (before < this.Ncol) //最后一列不用判断
            {
                

                for (int i = 0; i < this.Nrow; i++)
                {
                    var targetcell = this.Arr[i][before];

                    if (targetcell.F < targetcell.X)
                    {
                        return false;
                    }
                }



            }




            for (int iRow = 0; iRow < this.Nrow; iRow++)
            {
                var rowArr = this.Arr[iRow];

                var newcell = new KMCell(before, iRow);
                rowArr.Insert(before, newcell);

                // The upper bound is Ncol+1 because the row already holds the inserted cell, while
                // Ncol is incremented only after the loop.
                for (int i = before + 1; i < this.Ncol + 1; i++)
                {
                    newcell = rowArr[i];
                    newcell.IncColNo(1);
                }

            }


            this.Ncol++;

            return true;
        }


        /// <summary>
        /// Mirrors DecRow for columns: refused with a toast when any covering header starts left of
        /// the column or spans past it.
        /// </summary>
        public bool DecCol(int index)
        {
            if (index < 0 || index >= this.Ncol) return false;



            for (int iRow = 0; iRow < this.Nrow; iRow++)
            {
                var rowArr = this.Arr[iRow];
                var kmcell = rowArr[index];

                KMCell header = this.Arr[kmcell.H][kmcell.F];
                if (header.X < index || (header.B !=null && header.B.C+header.X-1 > index)) //跨列
                {
                    BRAVATIXToast.Show("该列有多列单元格，请先拆分");
                    return false;
                }
            }


            for (int iRow = 0; iRow < this.Nrow; iRow++)
            {
                var rowArr = this.Arr[iRow];
                rowArr.RemoveAt(index);

                // Ncol-1 because the row has already lost one cell while Ncol still holds the old
                // count.
                for (int i = index; i < this.Ncol - 1; i++)
                {
                    var newcell = rowArr[i];
                    newcell.IncColNo(-1);
                }
            }


            this.Ncol--;

            return true;
        }


        /// <summary>
        /// Merges the rectangle from (iCol1,iRow1) to (iCol2,iRow2), both inclusive, into one
        /// header and returns the element bound to it. Returns null, with the grid untouched, when
        /// an existing merge crosses the rectangle's border.
        /// </summary>
        public ElementBase Join(ElementTable etable, int iCol1, int iRow1, int iCol2, int iRow2)
        {
            // Only border cells are checked. Top-row cells must not belong to a merge from above,
            // and bottom-row merges must not reach below. Each row's first cell must not belong to
            // a merge from the left, and its last cell's merge must not reach past iCol2.
            for (int iRow = iRow1; iRow <= iRow2; iRow++)
            {
                var rowArr = Arr[iRow];

                if (iRow == iRow1)
                {
                    //顶部
                    for (int iCol = iCol1; iCol <= iCol2; iCol++)
                    {
                        if (rowArr[iCol].H < iRow) //刚好滑到此行
                        {
                            return null;
                        }
                    }
                }
                if (iRow == iRow2)
                {
                    //底部
                    for (int iCol = iCol1; iCol <= iCol2; iCol++)
                    {
                        var kmcell = rowArr[iCol];
                        if (!kmcell.IsHeader())
                        {
                            kmcell = Arr[kmcell.H][kmcell.F];
                        }
                        if (kmcell.H + kmcell.B.R - 1 > iRow)//不够所有跨行
                        {
                            Clog.V("下跨行：" + (kmcell.H + kmcell.B.R - 1).ToString() + "," + iRow.ToString());
                            return null;
                        }
                    }
                }
                //左侧
                var kmfirstcell = rowArr[iCol1];

                if (kmfirstcell.F < iCol1)
                {
                    return null;
                }
                //右侧
                var kmendcell = rowArr[iCol2];

                if (!kmendcell.IsHeader())
                {
                    kmendcell = Arr[kmendcell.H][kmendcell.F];
                }

                if (kmendcell.F + kmendcell.B.C - 1 > iCol2)//不够所有的跨列
                {
                    Clog.V("右跨列：" + (kmendcell.F + kmendcell.B.C - 1).ToString() + "," + iCol2.ToString());
                    return null;
                }

            }


            // The new body spans the whole rectangle; for example, columns 1-3 and rows 0-1 give
            // C=3, R=2.
            var newheader = new KMCellBody(iCol1, iRow1);
            newheader.C = iCol2 - iCol1 + 1;
            newheader.R = iRow2 - iRow1 + 1;
            newheader.S = new List<KMCellBody>();

            ElementBase eleBase = null;
            for (int iRow = iRow1; iRow <= iRow2; iRow++)
            {
                var rowArr = Arr[iRow];

                for (int iCol = iCol1; iCol <= iCol2; iCol++)
                {
                    var kmcell = rowArr[iCol];  //当前

                    // IsHeader is tested before F and H are rewritten, so every header inside the
                    // rectangle, the top-left one included, gives its old body to S for Split to
                    // restore later.
                    if (kmcell.IsHeader())  //去掉此单元格
                    {
                        // The first old header in row-major order that has a bound element
                        // supplies it; the other cells' elements are not carried over.
                        if (eleBase == null && !kmcell.GetCellBody().E.IsNullOrEmpty())
                        {
                            eleBase = etable.m_owner.InnerElementFindById(kmcell.GetCellBody().E);
                        }
                        newheader.S.Add(kmcell.B);
                        kmcell.B = newheader; //替换表头属性
                    }

                    kmcell.F = iCol1;
                    kmcell.H = iRow1;

                    // After the rewrite, only the top-left cell is still a header and keeps the
                    // new body; all others drop theirs.
                    if (!kmcell.IsHeader())
                    {
                        kmcell.B = null;
                    }
                }
            }

            if (eleBase != null)
            {
                // The found element is cloned, re-parented to the table, bound to the new header
                // and handed to ReplaceElementsB under its ID.
                eleBase = (ElementBase)eleBase.Clone();
                eleBase.ParentID = etable.ID;
                newheader.E = eleBase.ID;

                etable.m_owner.ReplaceElementsB(eleBase.ID, eleBase);
            }
            else
            {
                // No old header had an element, so one is found by E or a text element sized to
                // the merged area is created.
                eleBase = newheader.GetorNewElement(etable.m_owner.ElementsInner, etable);
            }
            // The new merged cell becomes the selected one.
            newheader.Q = true;
            return eleBase;
        }

        /// <summary>
        /// Undoes one Join at the merge covering (iCol,iRow). Each body saved in the header's S
        /// goes back to the cell at its own X,Y, which becomes a header again with its old span. A
        /// 1x1 cell gives null. Otherwise the first restored body is marked selected, the rest are
        /// not, and its element is returned.
        /// </summary>
        public ElementBase Split(ElementTable eletble, int iCol, int iRow)
        {
            var kmcell = Arr[iRow][iCol];
            if (!kmcell.IsHeader())
            {
                kmcell = Arr[kmcell.H][kmcell.F];
            }
            if (kmcell.B.R == 1 && kmcell.B.C == 1) return null;  //不能拆分

            var startX = kmcell.F;
            var startY = kmcell.H;

            var headerCell = Arr[startY][startX];
            var oldList = headerCell.B.S;

            var count = oldList.Count;

            
            ElementBase eleBase = null;
            for (int i = 0; i < count; i++)
            {
                var subHeader = oldList[i];
                // These positions stay current because row and column shifts recurse into S.
                var subCol = subHeader.X;
                var subRow = subHeader.Y;

                subHeader.Q = (i == 0 ? true : false);

                var newcell = Arr[subRow][subCol];

                newcell.B = subHeader;
                newcell.F = subCol;
                newcell.H = subRow;
                if (i == 0)
                {
                    eleBase = subHeader.GetorNewElement(eletble.m_owner.ElementsInner, eletble);
                }


            }
            return eleBase;
        }

        /// <summary>
        /// Returns the body of the merge covering the cell, resolving a non-header to its header;
        /// gives null outside the grid.
        /// </summary>
        public KMCellBody GetCellOn(int iCol, int iRow)
        {
            if (iRow < 0 || iRow >= Nrow) return null;
            if (iCol < 0 || iCol >= Ncol) return null;
            var arr = Arr[iRow];
            var kmcell = arr[iCol];
            if (!kmcell.IsHeader())
            {
                kmcell = Arr[kmcell.H][kmcell.F];
            }
            return kmcell.B;
        }

        /// <summary>
        /// Unlike GetCellOn, returns a body only when the cell itself is a header, so positions
        /// inside a merge give null.
        /// </summary>
        public KMCellBody GetCellAt(int iCol, int iRow)
        {
            if (iRow < 0 || iRow >= Nrow) return null;
            if (iCol < 0 || iCol >= Ncol) return null;
            var arr = Arr[iRow];
            var kmcell = arr[iCol];
            if (!kmcell.IsHeader())
            {
              
                return null;
            }
            return kmcell.B;
        }

        /// <summary>
        /// Scans row by row, left to right, and returns the first header body marked selected;
        /// headers lacking a body get a fresh 1x1 one on the way.
        /// </summary>
        public KMCellBody FirstSelCell()
        {
            Clog.V("获取首个单元格");
            for (int row = 0; row < Nrow; row++)
            {
                var arr = Arr[row];
                for (int col = 0; col < Ncol; col++)
                {
                    var kmcell = arr[col];
                    if (kmcell.IsHeader())
                    {
                        if (kmcell.B == null) kmcell.B = new KMCellBody(col, row);
                        if (kmcell.B.Q)  //判断为选取状态
                        {
                            return (kmcell.B);
                        }
                     }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the selected flag on every header body, creating missing bodies the same way
        /// FirstSelCell does.
        /// </summary>
        public void UnSelecedAll()
        {
            Clog.V("取消所有单元格的选择");
            for (int row = 0; row < Nrow; row++)
            {
                var arr = Arr[row];
                for (int col = 0; col < Ncol; col++)
                {
                    var kmcell = arr[col];
                    if (kmcell.IsHeader())
                    {
                        if (kmcell.B == null) kmcell.B = new KMCellBody(col, row);
                        kmcell.B.Q = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fills this array with deep copies of cells, each bound element duplicated through
        /// KMCell.Nclone. Rows are appended to Arr, so this is meant for an array that is still
        /// empty.
        /// </summary>
        public void Nclone(ElementBase m_owner, KMCellArray cells)
        {
            Nrow = cells.Nrow;
            Ncol = cells.Ncol;
            for (int i = 0; i < Nrow; i++)
            {
                var row = new List<KMCell>();
                Arr.Add(row);
                var srcRow = cells.GetRow(i);
                for (int j = 0; j < Ncol; j++)
                {
                    var srcCell = srcRow[j].Nclone(m_owner);
                    row.Add(srcCell);
                }
            }
        }
    }

    /// <summary>
    /// One grid slot: X,Y are its own column and row, and F,H the column and row of the header of
    /// the merge it belongs to. Only a header normally carries a body.
    /// </summary>
    public class KMCell:ICloneable
    {
        /// <summary>
        /// A new cell is its own header with a 1x1 body.
        /// </summary>
        public KMCell(int x, int y)
        {
            X = x;
            Y = y;
            F = x;
            H = y;

            B = new KMCellBody(x, y);
        }

        /// <summary>
        /// 单元格锁定状态，0=正常，非0锁定
        /// </summary>
        [JsonProperty("k")]
        public int K { get; set; }

        /// <summary>
        /// 单个单能够的坐标
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]          //这个字段很容易放错
        public int Y { get; set; }

        /// <summary>
        /// 单个单能够的坐标
        /// </summary>
        [JsonProperty("F")]
        public int F { get; set; }

        [JsonProperty("H")]
        public int H { get; set; }

        /// <summary>
        /// 单元格的体，XY等于的时候是表头，否则
        /// </summary>
        [JsonProperty("B")]
        public KMCellBody B { get; set; }



        /// <summary>
        /// True for a lone cell or the top-left cell of a merge.
        /// </summary>
        public bool IsHeader()
        {
            return F == X && H == Y;
        }

        /// <summary>
        /// 该单元格是否锁定，单元格锁定优化级大于表格锁定，两者取其顶
        /// </summary>
        /// <returns></returns>
        public bool IsLocked()
        {
            return (K != 0);
        }

        /// <summary>
        /// Returns the header's position, not the cell's own.
        /// </summary>
        public System.Drawing.Point GetPos()
        {
            return new System.Drawing.Point(F, H);
        }



        public KMCellBody GetCellBody()
        {
            return B;
        }




        /// <summary>
        /// Moves the cell and its header reference by dy rows, and any body with its absorbed
        /// bodies; callers use it only when the header moves too.
        /// </summary>
        public void IncRowNo(int dy)
        {
            this.Y += dy;
            this.H += dy;
            if (this.B != null)
            {
                this.B.IncRowNo(dy);
            }
        }
        public void IncColNo(int dx)
        {
            this.X += dx;
            this.F += dx;
            if (this.B != null)
            {
                this.B.IncColNo(dx);
            }
        }

        /// <summary>
        /// Clone alone is shallow and would share the body; here the body, and through it the bound
        /// elements, are duplicated.
        /// </summary>
        public KMCell Nclone(ElementBase m_owner)
        {
            KMCell ret = (KMCell)this.Clone();
            if (B != null)
            {
                ret.B = B.Nclone(m_owner);
            }
            return ret;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }


    /// <summary>
    /// 表格不同单元格可以绑定对应数据属性
    /// </summary>
    public class KMCellBody :ICloneable
    {
        /// <summary>
        /// Starts as a 1x1 atom: S stays null until Join stores absorbed bodies in it.
        /// </summary>
        public KMCellBody(int X,int Y)
        {
            this.X = X;
            this.Y = Y;
            this.C = 1;
            this.R = 1;
        }

        /// <summary>
        /// 选中状态
        /// </summary>
        [JsonProperty("Q")]
        public bool Q { get; set; }  //选取状态

        [JsonProperty("x")]
        public int X { get; set; }
        [JsonProperty("y")]
        public int Y { get; set; }

        /// <summary>
        /// 跨列数目
        /// </summary>
        [JsonProperty("c")]
        public int C { get; set; }
        /// <summary>
        /// 跨行数目
        /// </summary>
        [JsonProperty("r")]
        public int R { get; set; }

        /// <summary>
        /// 对应数据对象的ID
        /// </summary>
        [JsonProperty("e")]
        public string E { get; set; }

        /// <summary>
        /// 下属单元格表头，用于解除合并
        /// </summary>
        [JsonProperty("s")]
        public List<KMCellBody> S { get; set; }


        /// <summary>
        /// A body created by Join always gets an S list, even for a single-cell rectangle, so it is
        /// never an atom.
        /// </summary>
        public bool IsAtom()
        {
            return S == null;   //元属性
        }


        public PointF CalcCellSize(int icol, int irow, ElementTable et)
        {
            return CalcCellSize(icol, irow, et.ColSizes, et.RowSizes, et.StrokeWidth);
        }


        /// <summary>
        /// Width adds the sizes of the C columns from icol, with one stroke between neighbours;
        /// height does the same for R rows. Spans past the table end are cut off, and a start
        /// outside the table gives (0,0). Example: column sizes 50,60,70, stroke 1, C=2 at column 1
        /// gives 60+1+70 = 131.
        /// </summary>
        public PointF CalcCellSize( int icol, int irow, List<float> colSizes,List<float> rowSizes,float strokeWidth)
        {
            if (icol < 0 || irow < 0 || icol >= colSizes.Count || irow >= rowSizes.Count)
            {
                return new PointF(0, 0);
            }

            var width = colSizes[icol];
            for (int i = 1; i < C; i++)
            {
                if (icol + i < colSizes.Count)
                {
                    width += strokeWidth; //不要浪费了线段的部分
                    width += colSizes[icol + i];
                }

            }

            var height = rowSizes[irow];

            for (int i = 1; i < R; i++)
            {
                if (irow + i < rowSizes.Count)
                {
                    height += strokeWidth; //不要浪费了线段的部分
                    height += rowSizes[irow + i];
                }
            }

            return new PointF(width, height);
        }

        /// <summary>
        /// Left edge offset: strokeOut plus, for each column before X, its size and one inner
        /// stroke. Example: sizes 50,60, strokeOut 0.5, strokeIn 1, X=2 gives 0.5+51+61 = 112.5.
        /// </summary>
        public float CellPosX(List<float> colsizes,float strokeOut,float strokeIn)
        {
            float retX = strokeOut;
            for (int i = 0; i < X; i++)
            {
                retX +=(colsizes[i] + strokeIn);
            }
            return retX;
        }

        /// <summary>
        /// Same as CellPosX for rows, using Y and the row sizes.
        /// </summary>
        public float CellPosY(List<float> rowsizes, float strokeOut, float strokeIn)
        {
            float retY = strokeOut;
            for (int i = 0; i < Y; i++)
            {
                retY +=(rowsizes[i] + strokeIn);
            }
            return retY;
        }

        /// <summary>
        /// 如果不存在对应的元素，则创建一个
        /// </summary>
        /// <returns></returns>
        public ElementBase GetorNewElement(List<ElementBase> InnerElementList, ElementTable eleTable)
        {
            if (!E.IsNullOrEmpty())
            {
                foreach (var oe in InnerElementList) 
                {
                    if (oe.ID.Equals(E)){
                        oe.ParentCol = X;
                        oe.ParentRow = Y;
                        oe.ParentID = eleTable.ID;
                        return oe;//直接返回
                    }
                }
            }
            
            var size = CalcCellSize(X, Y, eleTable);
            ElementText ecell = new ElementText(eleTable.m_owner, "", 0, 0, size.X, size.Y)
            {
                ID = BRAVATIXString.GenShortUuid(),
                ParentID = eleTable.ID,  //归属父类
                ParentCol = X,
                ParentRow = Y,

                AutoWidth = false,
                AutoHeight = false,
                ChkAdjust = 1,
                m_owner = eleTable.m_owner   //这个需要的，后面可以作为引用绑定和其他功能

            }; ;
            E = ecell.ID;
            InnerElementList.Add(ecell);
            return ecell;
        }


        /// <summary>
        /// Computes both offsets of CellPosX and CellPosY in one call.
        /// </summary>
        public PointF CalcCellPos(List<float> colsizes, List<float> rowsizes, float strokeOut, float strokeW)
        {
            var x = strokeOut;  //外线宽的一半
            for (int i = 0; i < X; i++)
            {
                x += (colsizes[i] + strokeW);
            }
            var y = strokeOut;  //外线宽的一半
            for (int i = 0; i < Y; i++)
            {
                y += (rowsizes[i] + strokeW);
            }
            return new PointF(x, y);
        }


        /// <summary>
        /// Absorbed bodies shift first, so their saved positions remain valid targets for Split.
        /// </summary>
        public void IncColNo(int dx)
        {
            if (this.S != null)
            {
                foreach (var subx in S)
                {
                    subx.IncColNo(dx);
                }

            }
            this.X += dx;
        }
        public void IncRowNo(int dy)
        {
            if (this.S != null)
            {
                foreach (var suby in S)
                {
                    suby.IncRowNo(dy);
                }

            }
            this.Y += dy;
        }

        /// <summary>
        /// Gives column, row and selected flag, for example "2,1,True".
        /// </summary>
        public override string ToString()
        {
            return X.ToString()+","+Y.ToString()+","+Q.ToString();
        }

        /// <summary>
        /// Copies the body. When it is bound, it clones the element found through the owner's
        /// owner, parents the clone to m_owner, points E at the clone's ID and adds it to the inner
        /// list. Absorbed bodies are copied the same way.
        /// </summary>
        public KMCellBody Nclone(ElementBase m_owner)
        {
            KMCellBody ret = (KMCellBody)this.Clone();
            if (!ret.E.IsNullOrEmpty())
            {
                var ele =  (ElementBase)m_owner.m_owner.InnerElementFindById(ret.E).Clone();
                ele.ParentID = m_owner.ID;
                ret.E = ele.ID;
                m_owner.m_owner.ElementsInner.Add(ele);
            }
            if (S != null)
            {
                ret.S = new List<KMCellBody>();

                for (int i = 0; i < S.Count; i++)
                {
                    var sub = S[i].Nclone(m_owner);
                    ret.S.Add(sub);
                }

            }
            return ret;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
