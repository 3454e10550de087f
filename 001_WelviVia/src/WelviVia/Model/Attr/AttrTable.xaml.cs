/*
 * Edits a selected table element's row and column counts, row heights, column widths and line
 * thicknesses. SetAttrs fills the bound properties and the two RowColProp lists from the table
 * with IsNotify off. After that, count changes and spin-box edits in the lists go through
 * SaveAttr. SaveAttr writes every panel value into m_table, appends or deletes rows and columns to
 * match the counts, and resizes the element. Thickness changes skip SaveAttr and update only the
 * matching stroke width and the size. New sizes go out as LocationAttrWidth and
 * LocationAttrHeight, and table changes as TableAttr.
 */
using System.Windows.Controls;
using WelviVia.dialog;
using PelriRio.Utils;
using PelriRio.core;
using WelviVia.gl;
namespace WelviVia.Model.Attr
{
    using System;
    using System.Windows;
    using Stylet;
    using Application=System.Windows.Application;
    using TextBox=System.Windows.Controls.TextBox;

    public partial class AttrTable
    {
        /// <summary>
        /// 表格行数
        /// </summary>
        public int TableNumRow
        {
            // Unlike the other properties here, assigning the current row count does nothing; the
            // column count, lists and thicknesses run their handlers on every assignment.
            get { return m_numRow; }set
            {
                if (m_numRow != value)
                {
                    m_numRow = value;
                    this.OnTableNumRowChanged();
                    this.OnPropertyChanged(nameof(TableNumRow));
                }
            }
        }
        /// <summary>
        /// 表格列数
        /// </summary>
        public int TableNumCol
        {
            get { return m_numCol; }set
            {
                m_numCol = value;
                this.OnTableNumColChanged();
                this.OnPropertyChanged(nameof(TableNumCol));
            }
        }
        /// <summary>
        /// 每列宽度
        /// </summary>
        public BindableCollection<RowColProp> TableListColWidth
        {
            get { return m_listColWidth; }set
            {
                // Replacing a list only notifies the view; the table takes its sizes from the
                // lists later, in SaveAttr.
                m_listColWidth = value;
                this.OnTableListColWidthChanged();
                this.OnPropertyChanged(nameof(TableListColWidth));
            }
        }
        /// <summary>
        /// 每行高度
        /// </summary>
        public BindableCollection<RowColProp> TableListRowHeight
        {
            get { return m_listRowHeight; }set
            {
                m_listRowHeight = value;
                this.OnTableListRowHeightChanged();
                this.OnPropertyChanged(nameof(TableListRowHeight));
            }
        }
        /// <summary>
        /// 外框线厚度
        /// </summary>
        public float TableOutThick
        {
            get { return m_outThick; }
            set
            {
                m_outThick = value;
                this.OnTableOutThickChanged();
                this.OnPropertyChanged(nameof(TableOutThick));
            }
        }
        /// <summary>
        /// 内框线厚度
        /// </summary>
        public float TableInnerThick
        {
            get { return m_innerThick; }
            set
            {
                m_innerThick = value;
                this.OnTableInnerThickChanged();
                this.OnPropertyChanged(nameof(TableInnerThick));
            }
        }
        #region 属性改变事件
        public void OnTableNumRowChanged()
        {
            if (IsNotify)
            {
                // SaveAttr reads both counts and both lists, so a row-count change also rewrites
                // column widths and both thicknesses.
                SaveAttr ();
                AttrToView("TableAttr", true);
            }
        }
        public void OnTableNumColChanged()
        {
            if (IsNotify)
            {
                SaveAttr();
                AttrToView("TableAttr", true);
            }
        }
        public void OnTableOutThickChanged()
        {
            if (IsNotify)
            {
                // The value goes through GetValidValue with VOutThick's Minimum and Maximum (0 and
                // 5 in the markup), and nothing changes when the result already equals the table's
                // outer stroke width.
                var d = BRAVATIXInteger.GetValidValue(TableOutThick, VOutThick.Minimum, VOutThick.Maximum);
                if(m_table.StrokeWidthOut!=(float) d)
                {
                    m_table.StrokeWidthOut = (float) d;
                    // The table is resized from its cells after the stroke change, and the new
                    // width and height are sent to the location fields.
                    m_table.RejustSizeByCell();
                    AttrToView("LocationAttrWidth", m_table.ElementWidth);
                    AttrToView("LocationAttrHeight", m_table.ElementHeight);
                    AttrToView("TableAttr", true);
                    this.InvalidateVisual();
                }
            }
        }
        public void OnTableInnerThickChanged()
        {
            if (IsNotify)
            {
                // Same steps as the outer thickness, using VInnerThick's range and the table's
                // StrokeWidth.
                var d=BRAVATIXInteger.GetValidValue(TableInnerThick, VInnerThick.Minimum, VInnerThick.Maximum);
                if (m_table.StrokeWidth != (float) d)
                {
                    m_table.StrokeWidth=(float)d;
                    m_table.RejustSizeByCell();
                    AttrToView("LocationAttrWidth", m_table.ElementWidth);
                    AttrToView("LocationAttrHeight", m_table.ElementHeight);
                    AttrToView("TableAttr", true);
                    this.InvalidateVisual();
                }
            }
        }
        public void OnTableListColWidthChanged()
        {
            if (IsNotify)
            {
                AttrToView("TableAttr", true);
            }
        }
        public void OnTableListRowHeightChanged()
        {
            if (IsNotify)
            {
                AttrToView("TableAttr", true);
            }
        }
        #endregion
        #region 全局变量
        /// <summary> 表格行数 </summary>
        private int m_numRow;
        /// <summary> 表格列数 </summary>
        private int m_numCol;
        /// <summary> 每列宽度 </summary>
        private BindableCollection<RowColProp> m_listColWidth;
        /// <summary> 每行高度 </summary>
        private BindableCollection<RowColProp> m_listRowHeight;
        /// <summary> 外框线厚度</summary>
        private float m_outThick;
        /// <summary> 内框线厚度</summary>
        private float m_innerThick;
        /// <summary> 是否已经正在保存 </summary>
        private bool InSaving;
        /// <summary>
        /// Table being edited; set by SetAttrs and read by SaveAttr and the thickness handlers.
        /// </summary>
        private ElementTable m_table;
        #endregion
        /// <summary>
        /// 构造
        /// </summary>
        public AttrTable()
        {
            InitializeComponent();
            // The lists are created before DataContext is set so the ItemsControls bind to these
            // instances; later code clears and edits them in place instead of replacing them.
            TableListRowHeight = new BindableCollection<RowColProp>();
            TableListColWidth = new BindableCollection<RowColProp>();
            this.DataContext = this;
            // This panel accepts no attributes from the view, so every name that arrives is shown
            // as unknown in a toast.
            ViewToAttrEvent += (ViewToAttr);
            IsExpand = Global.g_AttrFormat_Expand;
        }
        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
            // Besides the shared global, the state is stored through IMJini under ATTREXPAND and
            // FORMAT and committed.
            IMJini.GetInstance().PutBoolean("ATTREXPAND", "FORMAT", IsExpand).Commit();
        }
        public override void Refresh()
        {
            IsExpand = Global.g_AttrFormat_Expand;
        }
        private void ViewToAttr(string attrName, object attrValue)
        {
            BRAVATIXToast.Show("未知属性:"+attrName,2);
        }
        /// <summary>
        /// 设置表格相关属性
        /// </summary>
        /// <param name="e"></param>
        /// <param name="Notified"></param>
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            // IsNotify stays off for the whole load, so setting counts and thicknesses does not
            // run SaveAttr or resize the table.
            IsNotify = false;
            m_table = (ElementTable)e;
            if (e != null)
            {
                // Clearing happens only in this branch; with a null element the lists keep the
                // previous table's entries.
                TableListRowHeight.Clear ();
                TableListColWidth.Clear ();
                this.TableNumCol =m_table.ColCount ;
                this.TableNumRow = m_table.RowCount;
                this.TableOutThick = m_table.StrokeWidthOut;
                this.TableInnerThick= m_table.StrokeWidth;
                for (int row = 0; row < this.TableNumRow; row++)
                {
                    var rc = new RowColProp ();
                    rc.RowColName = (row + 1) + "";
                    // Sizes are rounded to one decimal to match the spin boxes, so 12.34 shows as
                    // 12.3; names are 1-based, so row 0 is listed as 1.
                    rc.RowColVal =(float)Math.Round(m_table.RowSizes [row], 1);
                    this.TableListRowHeight.Add(rc);
                }
                for (int col = 0; col < this.TableNumCol; col++)
                {
                    RowColProp rc = new RowColProp();
                    rc.RowColName = (col + 1) + "";
                    rc.RowColVal = (float)Math.Round(m_table.ColSizes[col], 1);
                    this.TableListColWidth.Add(rc);
                }
            }
            // IsNotify is turned back on even when e was null.
            IsNotify = true;
        }
        private void SaveAttr()
        {
            // InSaving stops re-entry, so setting TableNumRow or TableNumCol below after a failed
            // append or delete cannot start another save.
            if (InSaving)return;
            // The caller's IsNotify is kept in o and restored at the end, so handlers fired by the
            // corrections below do nothing.
            var o = IsNotify; IsNotify = false;
            InSaving = true;
            var newRowCount = this.TableNumRow;
            var newColCount = this.TableNumCol;
            m_table.StrokeWidth = this.TableInnerThick;
            m_table.StrokeWidthOut = this.TableOutThick;
            // List counts are taken before any change. Indexes below them are rows or columns
            // already listed and only get their size copied; indexes at or above them are new and
            // must be appended.
            int tc = this.TableListColWidth.Count;
            int tr = this.TableListRowHeight.Count;
            //处理行高
            for (int row = 0; row < newRowCount; row++)
            {
                // Example: 3 listed rows and a new count of 5 copy heights for rows 0 to 2, then
                // append rows 3 and 4, each listed with the size the table gives it.
                if (row >= tr)
                {
                    // If the table refuses a row, the count drops to the rows that exist so far
                    // and no further rows are tried.
                    if (!m_table.AppendRow(row))
                    {
                        this.TableNumRow = row;
                        break;
                    }

                    RowColProp rc = new RowColProp();
                    rc.RowColName = (row + 1) + "";
                    rc.RowColVal = m_table.RowSizes[row];
                    this.TableListRowHeight.Add(rc);
                }
                else
                {
                    var cv = this.TableListRowHeight[row].RowColVal;
                    // Heights are held to 3 through 100, the row-height spin box range, before
                    // being written, so 150 becomes 100 and 1 becomes 3; the list entry keeps its
                    // own value.
                    if (cv > 100)
                        cv = 100;
                    else if (cv < 3)
                        cv = 3;

                    m_table.RowSizes[row] = cv;
                }
            }
            // Extra rows are removed from the end, from the table and the list together, so list
            // index i stays matched to table row i.
            while (m_table.RowCount > newRowCount)
            {
                var i = m_table.RowCount - 1;
                if (!m_table.DeleteRow(i))
                {
                    // A refused delete sets the count to what the table still holds.
                    this.TableNumRow = m_table.RowCount;
                    break;
                }
                this.TableListRowHeight .RemoveAt(i);
            }
            //处理列宽
            for (int col = 0; col < newColCount; col++)
            {
                if (col >= tc)
                {
                    if (!m_table.AppendCol(col))
                    {
                        this.TableNumCol = col;
                        break;
                    }
                    RowColProp rc = new RowColProp();
                    rc.RowColName = (col + 1) + "";
                    rc.RowColVal = m_table.ColSizes[col];
                    this.TableListColWidth.Add(rc);
                }
                else
                {
                    // Widths are copied as they stand, without the limit applied to heights above.
                    m_table.ColSizes[col] = this.TableListColWidth[col].RowColVal;
                }
            }
            while (m_table.ColCount > newColCount)
            {
                var i = m_table.ColCount - 1;
                if (!m_table.DeleteCol(i))
                {
                    this.TableNumCol = m_table.ColCount;
                    break;
                }
                this.TableListColWidth.RemoveAt(i);
            }
            // Once rows and columns are settled, the table is resized once from its cells and the
            // result is sent to the location fields.
            m_table.RejustSizeByCell();
            AttrToView("LocationAttrWidth", m_table.ElementWidth);
            AttrToView("LocationAttrHeight", m_table.ElementHeight);
            IsNotify = o;
            InSaving = false;
            // CONTENTCHANGED is raised last, after IsNotify is restored and InSaving is released.
            base.AttrToAttr("CONTENTCHANGED", "true");
        }
        #region 事件
        private void OnChangedCellHeight(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (!(sender is HandyControl.Controls.NumericUpDown n))return;
            // Every row entry, not just the edited one, goes through GetValidValue with this spin
            // box's range (3 to 100 in the markup) before saving.
            foreach (var kp in this.TableListRowHeight)
            {
                kp.RowColVal =(float) BRAVATIXInteger.GetValidValue(kp.RowColVal,n.Minimum, n.Maximum);
            }
            // With IsNotify off, the range pass above still runs but no save follows.
            if(IsNotify)
            {
                SaveAttr();
                AttrToView("TableAttr",true);
            }
        }
        private void OnChangedCellWidth(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (!(sender is HandyControl.Controls.NumericUpDown n)) return;
            // Same pass over all column entries, using the width box's range (1 to 500 in the
            // markup).
            foreach (var kp in this.TableListColWidth)
            {
                kp.RowColVal = (float)BRAVATIXInteger.GetValidValue(kp.RowColVal,n.Minimum, n.Maximum);
                
            }
            if (IsNotify)
            {
                SaveAttr();
                AttrToView("TableAttr", true);
            }
        }
        #endregion
    }
    /// <summary>
    /// 行/列属性，属性 RowColName 行/列的名称 RowColVal 行列的尺寸
    /// </summary>
    public class RowColProp
    {
        /// <summary>
        /// 行/列名称
        /// </summary>
        public string RowColName { get; set; }

        /// <summary>
        /// 行高/列宽
        /// </summary>
        public float RowColVal { get; set; }
    }
}
