/*
 * Shows one label element as a WPF control on the editor canvas and keeps the element, its
 * attribute panels and the editor in step. The constructor wires left-click detection with a 200
 * ms timer, a context menu that asks the editor to reorder layers, and a LayerItem for the layer
 * list. Attribute panels report edits through AttrToViewChanged, which writes them into the
 * element, resizes or moves the control, refreshes the rulers and marks the control (or its
 * parent) dirty. OnRender then calls DrawBefore, the subclass's DrawControl and DrawAfter, and
 * between the last two it copies a pending element size change into the control. BuildFromElement
 * picks the subclass that matches the element type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio;
using PelriRio.core;
using WelviVia.gl;
using Point = System.Windows.Point;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXBaseControl : Control
    {
        /// <summary>
        /// Editor view model used by the layer menu, the update notice and the rulers;
        /// AttrToViewChanged allows it to be null.
        /// </summary>
        public LabelEditViewModel m_editor;
        public ElementBase m_ele;
        /// <summary>
        /// Containing control for nested elements such as table cells; when set, changes dirty the
        /// parent instead of this control, and ShowBaseAttr adds no basic-info panel.
        /// </summary>
        public BRAVATIXBaseControl m_parent;
        /// <summary>
        /// Attribute panels bound to the element; subclasses add theirs, and ReplaceElement rebinds
        /// each one to a new element.
        /// </summary>
        public List<Attr.Attr_Base> Attrs = new List<Attr.Attr_Base>();
        /// <summary>
        /// Table cell this control sits in; BuildCellCtrl sets it.
        /// </summary>
        public KMCellBody m_cell;

        public event MouseButtonEventHandler Double_Click;

        public event MouseButtonEventHandler Single_Click;

        /// <summary>
        /// Runs once for 200 ms after a first press; its Tick clears isDoubleClick, which closes
        /// the double-click window.
        /// </summary>
        private readonly DispatcherTimer timer;

        /// <summary>
        /// True from a first left press until the timer ticks.
        /// </summary>
        public bool isDoubleClick = false;

        public LayerItem LayerItem { get; set; }

        public BRAVATIXBaseControl()
        {
        }

        /// <summary>
        /// With a null element only the element, editor and parent references are stored, and the
        /// timer, menu and LayerItem stay unset.
        /// </summary>
        public BRAVATIXBaseControl(ElementBase e, Page.P_LabelEdit.LabelEditViewModel editor, BRAVATIXBaseControl parent)
        {
            m_ele = e;
            m_editor = editor;
            m_parent = parent;
            if (e == null)
            {
                return;
            }
            Uid = e.ID;
            Name = e.Name;
            Background = new SolidColorBrush(Colors.Gray);
            this.Foreground = new SolidColorBrush(Colors.Black);
            // Lets WPF look up the default style registered for this control type.
            DefaultStyleKey = typeof(BRAVATIXBaseControl);
            MouseLeftButtonDown += MyControl_MouseLeftButtonDown;
            this.timer = new DispatcherTimer();
            // Stopping inside Tick makes the timer fire only once for each first click.
            this.timer.Tick += (sender, args) =>
            {
                this.isDoubleClick = false;
                this.timer.Stop();
            };
            this.timer.Interval = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 200);
            //右键菜单
            ContextMenu = new ContextMenu();
            var item = new MenuItem
            {
                Header = LangUse.Get("T_PTop")
            };
            item.Click += LayerToTop;
            ContextMenu.Items.Add(item);
            item = new MenuItem
            {
                Header = LangUse.Get("T_PUp")
            };
            item.Click += MoveToUp;
            ContextMenu.Items.Add(item);
            item = new MenuItem
            {
                Header = LangUse.Get("T_PDown")
            };
            item.Click += MoveToDown;
            ContextMenu.Items.Add(item);
            item = new MenuItem
            {
                Header = LangUse.Get("T_PBottom")
            };
            item.Click += MoveToBottom;
            ContextMenu.Items.Add(item);

            // LayerItem must exist before SetLayerItemName, which writes its Name.
            LayerItem = new LayerItem(e.Type, this);
            SetLayerItemName();
        }
        private void LayerToTop(object sender, RoutedEventArgs e)
        {
            // Each menu handler passes this control's LayerItem to the editor, which does the
            // reordering.
            m_editor.DoMoveLayerTop(LayerItem);
        }
        private void MoveToUp(object sender, RoutedEventArgs e)
        {
            m_editor.DoMoveLayerUp(LayerItem);
        }
        private void MoveToDown(object sender, RoutedEventArgs e)
        {
            m_editor.DoMoveLayerDown(LayerItem);

        }
        private void MoveToBottom(object sender, RoutedEventArgs e)
        {
            m_editor.DoMoveLayerBottom(LayerItem);
        }

        /// <summary>
        /// A first press starts the timer, sets the flag and raises Single_Click; any further press
        /// before the 200 ms tick raises Double_Click instead. A double-click therefore raises
        /// Single_Click first.
        /// </summary>
        private void MyControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isDoubleClick)
            {
                Double_Click?.Invoke(sender, e);
            }
            else
            {
                timer.Start();
                isDoubleClick = true;
                //单击
                Single_Click?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Hit test for the whole control box, built from Canvas.Left/Top and the actual size.
        /// Example: Left 10, Top 20, size 50x30 gives corners (10,20), (60,20), (60,50), (10,50).
        /// </summary>
        public bool AtItemSelectOrMovePos(Point point)
        {
            var x = Convert.ToDouble(GetValue(Canvas.LeftProperty));
            var y = Convert.ToDouble(GetValue(Canvas.TopProperty));
            var ltp = new Point(x, y);
            var rtp = new Point(x + ActualWidth, y);
            var rbp = new Point(x + ActualWidth, y + ActualHeight);
            var lbp = new Point(x, y + ActualHeight);
            return PelriRio.Util.D2Util.InQuadrangle(ltp, rtp, rbp, lbp, point);
        }
        /// <summary>
        /// Hit test for the square handle of side ElementSelectRange in the bottom-right corner,
        /// the same square DrawAfter outlines. Example: Left 10, Top 20, size 50x30, range 8 gives
        /// the square from (52,42) to (60,50).
        /// </summary>
        public bool AtItemSizeOrRatate(Point point)
        {
            var range = BRAVATIXConfig.ElementSelectRange;
            var x = Convert.ToDouble(GetValue(Canvas.LeftProperty)) + ActualWidth - range;
            var y = Convert.ToDouble(GetValue(Canvas.TopProperty)) + ActualHeight - range;
            var ltp = new Point(x, y);
            var rtp = new Point(x + range, y);
            var rbp = new Point(x + range, y + range);
            var lbp = new Point(x, y + range);
            return PelriRio.Util.D2Util.InQuadrangle(ltp, rtp, rbp, lbp, point);
        }



        /// <summary>
        /// Marks the element selected and requests a render, so DrawAfter draws the selection
        /// frame.
        /// </summary>
        public void SetSelected()
        {
            if (m_ele != null)
            {
                m_ele.Select();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// m_Dirty is cleared only when DrawControl returns normally; if it throws, the exception
        /// goes to debug output and the flag stays set, so the next render tries to rebuild again.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            DrawBefore(dc);
            try
            {
                DrawControl(dc);
                m_Dirty = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            //大小发生改变
            if (m_ele != null)
            {
                // When the element reports a size change, its width and height are pushed into the
                // position panel and the control takes the element's rendered size; the flag is
                // then cleared so this happens once.
                if (m_ele.sizeChanged == true)
                {
                    PosSizeAttr.ViewToAttr("LocationAttrSize", new Point(m_ele.ElementWidth, m_ele.ElementHeight));
                    Width = m_ele.RWidth;
                    Height = m_ele.RHeight;
                    m_ele.sizeChanged = false;
                }
            }
            DrawAfter(dc);
        }

        protected virtual void DrawBefore(DrawingContext dc)
        {
        }

        protected virtual void DrawControl(DrawingContext dc)
        {
        }

        /// <summary>
        /// Draws only for a selected element: a red dotted frame (1 unit on, 4 off) round the
        /// control and a solid square of ElementSelectRange side at the bottom-right that
        /// AtItemSizeOrRatate hit-tests. Tables also draw their selected cells.
        /// </summary>
        protected void DrawAfter(DrawingContext dc)
        {
            if (m_ele == null || m_ele.IsSelected == false)
            {
                return;
            }
            //选中控件边界
            var p = new Pen(Brushes.Red, 1)
            {
                DashStyle = new DashStyle()
            };
            p.DashStyle.Dashes.Add(1);
            p.DashStyle.Dashes.Add(4);
            dc.DrawRectangle(Brushes.Transparent, p, new Rect(0, 0, Width, Height));
            //放大旋转框
            var rp = new Pen(Brushes.Red, 1);
            var range = BRAVATIXConfig.ElementSelectRange;
            dc.DrawRectangle(Brushes.Transparent, rp, new Rect(Width - range, Height - range, range, range));

            if (m_ele is ElementTable)
            {
                var eTable = m_ele as ElementTable;
                eTable.DrawCellSelected(dc);
            }
        }

        #region Dirty
        /// <summary>
        /// Set by SetDirty and cleared by a normal OnRender; subclasses check IsDirty in
        /// DrawControl to decide whether to rebuild the element bitmap.
        /// </summary>
        private bool m_Dirty = false;
        /// <summary>
        /// Marks the element bitmap dirty too, so both flags ask for a rebuild.
        /// </summary>
        public void SetDirty()
        {
            m_Dirty = true;
            m_ele.SetBmpDirty();
        }
        public bool IsDirty()
        {
            return m_Dirty;
        }
        #endregion
        #region 属性编辑
        /// <summary>
        /// Called by a subclass constructor after its own panels are added, to add the base panels.
        /// </summary>
        public void LastAction()
        {
            ShowBaseAttr();
        }

        private void TestTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            BasicAttr.ViewToAttr("BasicAttrValue", ((TextBox)e.Source).Text);
        }

        public AttrBasicInfo BasicAttr { get; set; }

        public AttrPosSize PosSizeAttr { get; set; }

        /// <summary>
        /// Swaps the element and rebinds every panel in Attrs to it.
        /// </summary>
        public void ReplaceElement(ElementBase e)
        {
            m_ele = e;
            foreach (Attr.Attr_Base attr in Attrs)
            {
                attr.SetAttrs(e);
            }
        }

        /// <summary>
        /// Non-RFID elements get a position panel wired both ways and are placed at the element's
        /// display position; only top-level controls (no parent) get the basic-info panel. Each
        /// call adds new panels to Attrs.
        /// </summary>
        private void ShowBaseAttr()
        {
            if (m_ele == null) return;
            if (m_ele.Type != ELEMENTTYPE.RFID)
            {
                PosSizeAttr = new AttrPosSize();
                PosSizeAttr.AttrToViewEvent += AttrToViewChanged;
                PosSizeAttr.AttrToAttrEvent += AttrToAttrChanged;
                Attrs.Add(PosSizeAttr);
                PosSizeAttr.SetAttrs(m_ele, true);
                SetValue(Canvas.LeftProperty, (double)m_ele.DispLeft);
                SetValue(Canvas.TopProperty, (double)m_ele.DispTop);
                // Keeps the control at least one unit wide and high; an element width of 0 gives a
                // width of 1.
                Width = Math.Max(1, m_ele.RWidth);
                Height = Math.Max(1, m_ele.RHeight);

            }
            if (m_parent == null)
            {
                BasicAttr = new AttrBasicInfo();
                BasicAttr.AttrToViewEvent += AttrToViewChanged;
                Attrs.Add(BasicAttr);
                BasicAttr.SetAttrs(m_ele, true);
            }

        }

        /// <summary>
        /// Applies one panel edit by name. ReplaceElement and RulerChange return early, and any
        /// name not listed counts as a content change. The three flags decide the follow-up below:
        /// editor notice, ruler refresh and which control is dirtied.
        /// </summary>
        public virtual void AttrToViewChanged(string attrName, object attrValue)
        {
            if (m_ele == null) return;
            bool posSizeChanged = false;
            bool sizeChanged = false;
            bool contentChanged = false;
            switch (attrName)
            {
                case "ReplaceElement":
                    if (attrValue is ElementBase)
                    {
                        m_editor.ReplaceElement(m_ele, (ElementBase)attrValue);
                    }
                    return;
                case "EditSerial":
                    m_editor.ChangeAttrForSerial((string)attrValue);
                    break;
                case "LocationAttrX":
                    // The panel value goes into ElementLeft, while the canvas position uses the
                    // element's DispLeft.
                    m_ele.ElementLeft = (float)Convert.ToDouble(attrValue);
                    SetValue(Canvas.LeftProperty, (double)m_ele.DispLeft);
                    posSizeChanged = true;

                    break;
                case "LocationAttrY":
                    m_ele.ElementTop = (float)Convert.ToDouble(attrValue);
                    SetValue(Canvas.TopProperty, (double)m_ele.DispTop);
                    posSizeChanged = true;
                    break;
                case "LocationAttrAlign":
                    m_ele.ParentAlign = Convert.ToInt32(attrValue);
                    posSizeChanged = true;
                    break;
                case "LocationAttrWidth":
                    {
                        // SetSize reports whether the size was accepted; either way the panel is
                        // refilled from the element, so a refused value is replaced by the current
                        // size. Shapes are also redrawn as a content change.
                        if (m_ele.SetSize((float)Convert.ToDouble(attrValue), m_ele.ElementHeight))
                        {
                            Width = (double)Math.Max(1, m_ele.RWidth);
                            Height = (double)Math.Max(1, m_ele.RHeight);
                            PosSizeAttr.SetAttrs(m_ele);
                            if (m_ele is ElementShape) { contentChanged = true; }
                            sizeChanged = true;
                        }
                        else
                        {
                            PosSizeAttr.SetAttrs(m_ele);
                        }
                    }
                    break;
                case "LocationAttrHeight":
                    {
                        if (m_ele.SetSize(m_ele.ElementWidth, (float)Convert.ToDouble(attrValue)))
                        {
                            Width = (double)Math.Max(1, m_ele.RWidth);
                            Height = (double)Math.Max(1, m_ele.RHeight);
                            PosSizeAttr.SetAttrs(m_ele);
                            if (m_ele is ElementShape) { contentChanged = true; }
                            sizeChanged = true;
                        }
                        else
                        {
                            PosSizeAttr.SetAttrs(m_ele);
                        }
                    }
                    break;
                case "LocationAttrRotation":
                    m_ele.Rotation = Convert.ToInt16(attrValue);
                    // After rotation the control takes the element's rendered width and height,
                    // clamped to at least 1.
                    Width = (double)Math.Max(1, m_ele.RWidth);
                    Height = (double)Math.Max(1, m_ele.RHeight);
                    sizeChanged = true;
                    break;
                case "LocationAttrMirror":
                    m_ele.Mirror = Convert.ToInt16(attrValue);
                    sizeChanged = true;
                    break;

                case "SizeAttrChange":                 
                    // Unlike the other size cases, this one applies RWidth and RHeight without the
                    // minimum of 1.
                    Width = (double)m_ele.RWidth;
                    Height = (double)m_ele.RHeight;
                    sizeChanged = true;
                    break;
                case "BasicAttrName":
                    // Name and content feed the label in the layer list, so both refresh it.
                    m_ele.Name = Convert.ToString(attrValue);
                    SetLayerItemName();
                    break;
                case "BasicAttrTitle":
                    m_ele.Title = Convert.ToString(attrValue);
                    break;
                case "ElementContent":
                    m_ele.Content = Convert.ToString(attrValue);
                    SetLayerItemName();
                    contentChanged = true;
                    break;
                case "ElementDataType":
                    m_ele.DataType = (DATATYPE)Convert.ToInt16(attrValue);
                    contentChanged = true;
                    break;
                case "ElementContentAttr":
                    contentChanged = true;
                    break;
                case "FontAttrChange":
                    contentChanged = true;
                    break;
                case "FormatAttrChange":
                    contentChanged = true;
                    break;
                case "RulerChange":
                    // Only moves the ruler marks for the control being edited, and returns without
                    // a redraw or editor notice.
                    if (m_editor != null && m_editor.CurEditCtrl == this)
                    {
                        m_editor.SView.HorzRuler.SetSelectPos(true, (int)m_ele.DispLeft, (int)m_ele.RWidth);
                        m_editor.SView.VertRuler.SetSelectPos(true, (int)m_ele.DispTop, (int)m_ele.RHeight);
                    }
                    return;
                case "TableAttr":
                    Width = (double)Math.Max(1, m_ele.RWidth);
                    Height = (double)Math.Max(1, m_ele.RHeight);
                    contentChanged = true;
                    break;
                default:
                    contentChanged = true;
                    break;
            }
            // The editor is notified of each change and the rulers follow the control being
            // edited. A nested control dirties and redraws its parent, and a table parent is first
            // told that only a cell changed. A top-level control redraws only for size or content
            // changes, because a pure move has already been applied through Canvas.Left/Top.
            if (posSizeChanged || sizeChanged || contentChanged)
            {
                //标签编辑控件还未初始化，调整属性出错，先退出。
                if (m_editor != null)
                {
                    m_editor.SetUpdate("属性改变：" + attrName);
                    if (m_editor.CurEditCtrl == this)
                    {
                        m_editor.SView.HorzRuler.SetSelectPos(true, (int)m_ele.DispLeft, (int)m_ele.RWidth);
                        m_editor.SView.VertRuler.SetSelectPos(true, (int)m_ele.DispTop, (int)m_ele.RHeight);
                    }
                }
                if (m_parent != null)
                {
                    if (m_parent is BRAVATIXTableControl)
                    {
                        (m_parent as BRAVATIXTableControl).OnlyChangeCell = true;
                    }
                    m_parent.SetDirty();
                    m_parent.InvalidateVisual();
                }
                else
                {
                    if (sizeChanged || contentChanged)
                    {
                        SetDirty();
                        this.InvalidateVisual();
                    }
                }
            }
        }
        /// <summary>
        /// Panel-to-panel notices: a content change refreshes the position panel from the element,
        /// and an element size change refreshes the table panel for tables or the size fields for
        /// other controls.
        /// </summary>
        public virtual void AttrToAttrChanged(string attrName, object attrValue)
        {
            if (m_ele == null) return;

            switch (attrName)
            {
                case "CONTENTCHANGED":
                    PosSizeAttr?.SetAttrs(m_ele);
                    break;
                case "ELEMENTSIZECHANGED":
                    {
                        if (this is BRAVATIXTableControl)
                        {
                            ((BRAVATIXTableControl)this).m_tableAttr?.SetAttrs((ElementTable)m_ele);
                        }
                        else
                        {
                            this?.PosSizeAttr.SetSizeAttr(m_ele);
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion
        #region 构造函数
        /// <summary>
        /// Maps each element type to its control subclass; any type not listed here returns null.
        /// </summary>
        public static BRAVATIXBaseControl BuildFromElement(ElementBase e, Page.P_LabelEdit.LabelEditViewModel vm, BRAVATIXBaseControl parent = null)
        {
            BRAVATIXBaseControl vChild = null;
            switch (e.Type)
            {
                case ELEMENTTYPE.TEXT:
                    vChild = new BRAVATIXTextBoxControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.BARCODE1D:
                    vChild = new BRAVATIXBarcode1DControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.BARCODE2D:
                    vChild = new BRAVATIXBarcode2DControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.IMAGE:
                    vChild = new BRAVATIXImageControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.LINE:
                    vChild = new BRAVATIXLineControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.SHAPE:
                    vChild = new BRAVATIXShapeControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.TABLE:
                    vChild = new BRAVATIXTableControl(e, vm, parent);
                    break;
                case ELEMENTTYPE.COMPOSITE:
                    vChild = new BRAVATIXCompositeControl(e, vm, parent);
                    break;
            }
            return vChild;
        }
        #endregion

        /// <summary>
        /// The layer label is the element name, else the content shortened by GetShortStr with a
        /// limit of 10, else the element ID.
        /// </summary>
        private void SetLayerItemName()
        {
            if (!PelriRio.Utils.BRAVATIXString.IsNullOrEmpty(m_ele.Name))
            {
                LayerItem.Name = m_ele.Name;
            }
            else if (!PelriRio.Utils.BRAVATIXString.IsNullOrEmpty(m_ele.Content))
            {
                LayerItem.Name = PelriRio.Utils.BRAVATIXString.GetShortStr(m_ele.Content, 10);
            }
            else
            {
                LayerItem.Name = m_ele.ID;
            }
        }

        public virtual void ReshowAttr()
        {

        }

        /// <summary>
        /// Scales the rotated element bitmap to the control size, using the non-antialiased scaler
        /// when the element scale is above 3. The scaled copy is disposed only when it is a
        /// different object, so the element's own bitmap is kept.
        /// </summary>
        public void DrawControlLast(DrawingContext dc)
        {
            var bmp = m_ele.GetRotatedBmp();
            var imgS = m_ele.scale > 3f ? PelriRio.Utils.BRAVATIXBitmap.ToScaleNoAntialias(bmp, (int)Width, (int)Height) : PelriRio.Utils.BRAVATIXBitmap.ToScale(bmp, (int)Width, (int)Height);
            var ims = PelriRio.Utils.BRAVATIXBitmapImage.BitmapToBitmapImage(imgS);
            if (!ReferenceEquals(imgS, bmp)) (imgS as IDisposable)?.Dispose();
            dc.DrawImage(ims, new Rect(0, 0, Width, Height));
        }

        public void ChangeElement(ElementBase e)
        {
        }
    }
}
