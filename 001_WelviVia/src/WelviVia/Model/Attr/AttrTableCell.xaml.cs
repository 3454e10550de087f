/*
 * Shows one table cell's position and span in bindable properties and lets a combo box index
 * choose what kind of element the cell holds. SetAttrs loads a cell and its element with
 * notifications off, so filling the fields never triggers a type change. When the user later picks
 * a different index, OnAttrETypeChanged maps it to an element type and removes the old element
 * from its label. It then builds a new element sized to the cell, copies the old values into it
 * and hands it to the editor. The expand state is read from a global flag on construction and
 * Refresh, and written back when it changes.
 */
namespace WelviVia.Model.Attr
{
    using System;
    using System.Drawing;
    using Stylet;
    using WelviVia.gl;
    using WelviVia.Model.Ctrl;
    using WelviVia.Page.P_LabelEdit;
    using PelriRio.core;
    /// <summary>
    /// AttrTableCell.xaml 的交互逻辑
    /// </summary>
    public partial class AttrTableCell : Attr_Base
    {
        #region attrs property
        private int _attrRow;
        public int AttrRow
        {
            get { return _attrRow; }
            set
            {
                if (_attrRow == value) return;
                _attrRow = value;
                this.NotifyOfPropertyChange(() => this.AttrRow);
            }
        }

        private int _attrCol;
        public int AttrCol
        {
            get { return _attrCol; }
            set
            {
                if (_attrCol == value) return;
                _attrCol = value;
                this.NotifyOfPropertyChange(() => this.AttrCol);
            }
        }

        private int _attrNumRow;
        public int AttrNumRow
        {
            get { return _attrNumRow; }
            set
            {
                if (_attrNumRow == value) return;
                _attrNumRow = value;
                this.NotifyOfPropertyChange(() => this.AttrNumRow);
            }
        }

        private int _attrNumCol;
        public int AttrNumCol
        {
            get { return _attrNumCol; }
            set
            {
                if (_attrNumCol == value) return;
                _attrNumCol = value;
                this.NotifyOfPropertyChange(() => this.AttrNumCol);
            }
        }

        private int _attrEType;
        public int AttrEType
        {
            get { return _attrEType; }
            set
            {
                if (_attrEType == value) return;
                _attrEType = value;
                // The handler runs before the property notification and runs even while IsNotify
                // is false; the handler checks IsNotify itself.
                this.OnAttrETypeChanged();
                this.NotifyOfPropertyChange(() => this.AttrEType);
            }
        }

        /// <summary>
        /// The list is filled once in the constructor, and the position of each item is the index
        /// that FromIdx2Type turns into an element type.
        /// </summary>
        private BindableCollection<string> _MListElementType = new BindableCollection<string>();
        public BindableCollection<string> MListElementType
        {
            get { return _MListElementType; }
            set
            {
                if (Equals(_MListElementType, value)) return;
                _MListElementType = value;
                this.NotifyOfPropertyChange(() => this.MListElementType);
            }
        }
        #endregion

        /// <summary>
        /// Set together with m_ele by SetAttrs; both must be set before a type change can run.
        /// </summary>
        private KMCellBody m_cell;
        private ElementBase m_ele;
        /// <summary>
        /// Not assigned in this class; while it is null, type changes do nothing.
        /// </summary>
        internal LabelEditViewModel editor;

        #region Change attrs change

        public void OnAttrETypeChanged()
        {
            // Skips the changes SetAttrs makes while loading a cell.
            if (!IsNotify || editor == null) return;
            if (!(this.editor.CurEditCtrl is BRAVATIXTableControl tblCtrl)) return;
            // The table element is needed only to work out the cell's size.
            if (!(tblCtrl.m_ele is ElementTable ele)) return;

            ELEMENTTYPE et = FromIdx2Type(AttrEType);
            // Picking the type the cell already has, such as index 0 for a text element, changes
            // nothing.
            if (et == m_ele.Type) return;

            var labelModel = m_ele.m_owner;
            if (labelModel == null) return;
            // The old element is removed before the new one is added under the same ID, so the
            // label never holds both at once.
            labelModel.InnerElementsRemoveById(m_ele.ID);

            // The size is worked out from the cell's column X and row Y within the table.
            PointF fsize = this.m_cell.CalcCellSize(this.m_cell.X, this.m_cell.Y, ele);
            // Any type other than the two barcodes and text becomes an image.
            ElementBase p = et switch
            {
                ELEMENTTYPE.BARCODE1D => new ElementBarcode1d(labelModel),
                ELEMENTTYPE.BARCODE2D => new ElementBarcode2d(labelModel),
                ELEMENTTYPE.TEXT => new ElementText(labelModel),
                _ => new ElementImage(labelModel),
            };
            p.ID = m_ele.ID;
            p.SetSize(fsize.X, fsize.Y);
            p.CopyValue(m_ele);

            labelModel.InnerElementsAdd(p);
            editor?.ReplaceCurCellElement(m_cell, p);
        }

        #endregion
        public AttrTableCell()
        {
            this.InitializeComponent();
            // The XAML bindings resolve against this control's own properties.
            this.DataContext = this;
            IsExpand = Global.g_AttrFormat_Expand;
            LangUse.SetList(MListElementType, "EB_ElementTypeList");
        }

        public override void Refresh()
        {
            IsExpand = Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
        }

        internal void SetAttrs(ElementBase e, KMCellBody cell)
        {
            m_cell = cell;
            m_ele = e;
            IsNotify = false;
            this.AttrNumRow = cell.R;
            this.AttrNumCol = cell.C;
            // Cell coordinates are zero-based but shown one-based: a cell at X=2, Y=0 shows Row 1,
            // Column 3.
            this.AttrRow = cell.Y + 1;
            this.AttrCol = cell.X + 1;
            this.AttrEType = FromType2Idx(e.Type);
            IsNotify = true;
        }
        /// <summary>
        /// Any index other than 0 to 2 gives IMAGE, including -1 when the combo box has no
        /// selection.
        /// </summary>
        private ELEMENTTYPE FromIdx2Type(int idx)
        {
            return idx switch
            {
                0 => ELEMENTTYPE.TEXT,
                1 => ELEMENTTYPE.BARCODE1D,
                2 => ELEMENTTYPE.BARCODE2D,
                _ => ELEMENTTYPE.IMAGE
            };
        }
        /// <summary>
        /// Any type outside the first three gives 3, which FromIdx2Type maps back to IMAGE.
        /// </summary>
        private int FromType2Idx(ELEMENTTYPE t)
        {
            return t switch
            {
                ELEMENTTYPE.TEXT => 0,
                ELEMENTTYPE.BARCODE1D => 1,
                ELEMENTTYPE.BARCODE2D => 2,
                _ => 3
            };
        }
    }
}
