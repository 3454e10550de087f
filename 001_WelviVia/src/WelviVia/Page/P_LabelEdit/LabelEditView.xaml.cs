/*
 * Handles keys on the drawing canvas, where PreviewKeyDown is wired in the markup, and turns them
 * into editing commands on the LabelEditViewModel. With Ctrl held, letters map to select-all,
 * copy, cut, paste at the mouse position, redo and undo, and arrows nudge by one pixel. Without
 * Ctrl, arrows move by one millimetre at the label's scale and Delete removes. Setting e.Handled
 * only for matched keys lets every other key keep routing. SetMoveElement applies the offset to
 * selected, unlocked elements, clamps them inside the view, carries composite children along, and
 * pushes each new position to the element's position attribute.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelviVia.Model.Ctrl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.P_LabelEdit
{
    /// <summary>
    /// LabelEditView.xaml 的交互逻辑
    /// </summary>
    public partial class LabelEditView : UserControl
    {
        public LabelEditView()
        {
            InitializeComponent();
            // Raises ShieldLayer above the grid's other children, which keep the default ZIndex of
            // 0, so it can cover the whole editor.
            Panel.SetZIndex(ShieldLayer, 9);
        }

        private void CasDraw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            LabelEditViewModel vm = this.DataContext as LabelEditViewModel;
            if (vm == null)
            {
                return;
            }
            Key fKey = e.Key;
            // The bitwise test is true whenever Ctrl is among the pressed modifiers, so Ctrl+Shift
            // combinations also take this branch.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Only a successful paste sets this flag, so a paste is the only Ctrl action that
                // records an undo step here.
                bool bInsert = false;

                switch (fKey)
                {
                    case Key.A://全选
                        vm.SelectAll();
                        break;
                    case Key.C://复制部分数据
                        CutCopyPaste.CopyElements(vm.MyLabel);
                        break;
                    case Key.X://剪切部分数据
                        // Returns before e.Handled is set, so the key event continues to route
                        // after cutting.
                        vm.MnuEdit_Cut(null, null);
                        return;
                    case Key.V://粘贴部分数据
                        {
                            // The paste point is the mouse position relative to VCanvasDraw,
                            // truncated to whole pixels.
                            Point cursor = Mouse.GetPosition(vm.SView.VCanvasDraw);
                            bInsert = CutCopyPaste.PasteElements(vm, (int)cursor.X, (int)cursor.Y, 0);
                        }
                        break;
                    case Key.Y://恢复上一步动作
                        vm.MnuEdit_Recover(null, null);
                        break;
                    case Key.Z://撤销上一步动作
                        vm.MnuEdit_Undo(null, null);
                        break;
                    case Key.Left://左移一个单位
                        SetMoveElement(vm, -1, 0);
                        break;
                    case Key.Up:
                        SetMoveElement(vm, 0, -1);
                        break;
                    case Key.Right:
                        SetMoveElement(vm, 1, 0);
                        break;
                    case Key.Down:
                        SetMoveElement(vm, 0, 1);
                        break;
                    // Ctrl+W and any unlisted Ctrl combination leave the event unhandled.
                    case Key.W:
                        return;
                    default:
                        return;
                }
                if (bInsert)
                {
                    vm.InsertUndo();
                }
                                
            }
            else
            {
                // One millimetre converted to pixels at the label scale, rounded up. For example,
                // a converted value of 3.2 gives a 4-pixel step, and any positive value gives at
                // least 1.
                int moveUnit = (int)Math.Ceiling(UnitConvert.MM2Px(1 * vm.MyLabel.scale));

                switch (fKey)
                {
                    case Key.Left://左移一个单位
                        SetMoveElement(vm, -moveUnit, 0);
                        break;
                    case Key.Up:
                        SetMoveElement(vm,0, -moveUnit);
                        break;
                    case Key.Right:
                        SetMoveElement(vm, moveUnit, 0);
                        break;
                    case Key.Down:
                        SetMoveElement(vm, 0, moveUnit);
                        break;
                    case Key.Delete:
                        vm.MnuEdit_Remove(null, null);
                        break;
                    default:
                        return;
                }
            }            
            // Reached only for keys matched above. Unmatched keys returned earlier.
            e.Handled = true;
        }

        //调整元素在Label内的位置
        private void SetMoveElement(LabelEditViewModel vm, int dx, int dy)
        {
            if(vm.MyLabel == null)
            {
                return;
            }
            // The element bounds are the view's Width and Height, inset by 5 on every side.
            float dMargin = 5;
            double marginRight = this.Width - dMargin;
            double marginBottom = this.Height - dMargin;
            
            foreach (BRAVATIXBaseControl ctrl in vm.KMCtrlList)
            {
                ElementBase ele = ctrl.m_ele;
                if(ele == null)
                {
                    continue;
                }
                if (ele.IsSelected && !ele.IsLock)
                {

                    float w = ele.RWidth;
                    float h = ele.RHeight;
                    //调整元素位置在模板内
                    if (ele.IsSelected && !ele.isresize)
                    {
                        // Only top-level elements and composites move directly. Children of a
                        // composite move through their parent instead of being offset twice.
                        if (String.IsNullOrEmpty(ele.ParentID) || ele.Type == ELEMENTTYPE.COMPOSITE)
                        {                            
                            // The old position is kept so that children move by the offset
                            // actually applied after clamping. For example, DispLeft 7 with dx -5
                            // becomes 2, is clamped to 5, and the children shift by -2.
                            float oldbasex = ele.DispLeft;
                            float oldbasey = ele.DispTop;
                            ele.DispLeft += dx;
                            ele.DispTop += dy;
                            if (ele.DispLeft < dMargin)
                            {
                                ele.DispLeft = dMargin;//在界面左侧的左边
                            }
                            if (ele.DispRight > marginRight)
                            {
                                ele.DispRight = (float)marginRight;//在界面右侧的右边
                            }
                            if (ele.DispTop < dMargin)
                            {
                                ele.DispTop = dMargin;//在界面的上边
                            }
                            if (ele.DispBottom > marginBottom)
                            {
                                ele.DispBottom = (float)marginBottom;//在界面的下边
                            }
                            if(ele.Type == ELEMENTTYPE.COMPOSITE)
                            {
                                float dsetx = (ele.DispLeft - oldbasex);
                                float dsety = (ele.DispTop - oldbasey);
                                ElementComposite _ec = ele as ElementComposite;
                                foreach(ElementBase subele in _ec.GetChildList())
                                {
                                    subele.DispLeft += dsetx;
                                    subele.DispTop += dsety;
                                }
                            }
                            
                            // Reports the new ElementLeft and ElementTop to the control's position
                            // attribute under "LocationAttrPos".
                            ctrl.PosSizeAttr.ViewToAttr("LocationAttrPos", new Point((double)ele.ElementLeft, (double)ele.ElementTop));
                        }
                    }

                }
            }
        }

        // The layer list's context menu sits outside the view's tree, so s:Action can't find the view
        // model from it: its items call the view model's method named in their Tag through here.
        private void OnVmAction(object sender, RoutedEventArgs e)
        {
            object vm = DataContext;
            MethodInfo mi = vm?.GetType().GetMethod((string)((FrameworkElement)sender).Tag);
            mi?.Invoke(vm, mi.GetParameters().Length == 2 ? new[] { sender, e } : null);
        }

        private void CasDraw_LostFocus(object sender, RoutedEventArgs e)
        {
            // Logs each time the editing area loses focus.
            Clog.W("离开编辑区");
        }
    }
}
