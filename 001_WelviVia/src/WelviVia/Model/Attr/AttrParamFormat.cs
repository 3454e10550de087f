/*
 * Edits one serial-number parameter of the label, selected by MCurName, and adds text or barcode
 * elements bound to it. The panel is its own DataContext, so its XAML binds straight to the MCur
 * properties. Edits to format, position, step or type write all four back into the named
 * SerialNode, commit it and refresh the editor. IsNotify is switched off while values load, so
 * these writes happen only for user edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelriRio.core;
using PelriRio.Utils;
using WelviVia.gl;
using WelviVia.dialog;
using WelviVia.dialog.InputValue;
using WelviVia.Page.P_LabelEdit;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// 序列号参数属性面板
    /// </summary>
    public partial class AttrParamFormat : Attr_Base
    {
        private LabelEditViewModel m_view;
        private ElementParam m_er;
        private PelriRio.core.LabelModel m_label;

        #region 绑定属性

        public string MCurName { get; set; }

        public string MCurFormat { get; set; }

        public string MCurPos { get; set; }

        public SerialType MCurType { get; set; }

        public int MCurStep { get; set; }

        public string MCurValue { get; set; }

        public int MRfidType { get; set; }

        public string MRfidPswd { get; set; }

        #endregion

        #region 属性变化响应

        /// <summary>
        /// Following the PropertyChanged.Fody On&lt;Property&gt;Changed convention, this runs when
        /// MCurValue is set. It refreshes only while IsNotify is on, so loading a value does not
        /// refresh the editor.
        /// </summary>
        public void OnMCurValueChanged()
        {
            if (IsNotify)
            {
                m_view.RefreshDataAndView();
            }
        }

        public void OnMCurNameChanged()
        {
        }

        public void OnMCurFormatChanged()
        {
            ChangeRfidAttr();
        }

        public void OnMCurPosChanged()
        {
            ChangeRfidAttr();
        }

        public void OnMCurStepChanged()
        {
            ChangeRfidAttr();
        }

        public void OnMCurTypeChanged()
        {
            ChangeRfidAttr();
        }

        /// <summary>
        /// 将当前设置写回序列号节点并刷新视图
        /// </summary>
        private void ChangeRfidAttr()
        {
            // Every write looks up the node by MCurName, so MCurName must name a node that exists
            // in the label's SerialSet.
            if (IsNotify)
            {
                SerialNode node = m_label.SerialSet.Get(MCurName);
                node.Format = MCurFormat;
                node.Type = (int)MCurType;
                node.Step = MCurStep;
                node.Pos = MCurPos;
                // The value is read back only after CommitSerialNow, so the panel shows the value
                // for the settings just written.
                node.CommitSerialNow();
                MCurValue = node.Value;
                m_view.RefreshDataAndView();
            }
        }

        #endregion

        #region 构造函数

        public AttrParamFormat(ElementParam er, PelriRio.core.LabelModel label, LabelEditViewModel editor)
        {
            InitializeComponent();
            this.DataContext = this;
            IsExpand = true;
            m_label = label;
            m_view = editor;
            m_er = er;
        }

        #endregion

        #region 覆写函数

        internal void SetParamAttrs(ElementParam er)
        {
            // Notifications are paused during the base load so that the change hooks above do not
            // write half-loaded values back to a node.
            IsNotify = false;
            if (er != null)
            {
                base.SetAttrs(er, Notified: false);
            }
            IsNotify = true;
        }

        /// <summary>
        /// Unlike SetParamAttrs, this loads no values; it only takes the owning label from the
        /// element.
        /// </summary>
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;
            m_label = e.m_owner;
            IsNotify = true;
        }

        public override void Refresh()
        {
            // The expanded state is kept in Global: AfterExpandChanged stores it and Refresh
            // restores it.
            IsExpand = Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
        }

        #endregion

        #region 按钮事件

        public void OnSerialPrev(object sender, RoutedEventArgs e)
        {
            SerialNode node = m_label.SerialSet.Get(MCurName);
            node.CommitSerialPrev();
            // Assigning MCurPos fires OnMCurPosChanged, which, while IsNotify is on, writes the
            // panel's settings back and commits the node again.
            MCurPos = node.Pos;
        }

        public void OnSerialNext(object sender, RoutedEventArgs e)
        {
            SerialNode node = m_label.SerialSet.Get(MCurName);
            node.CommitSerialNext();
            MCurPos = node.Pos;
        }

        private void OnApply(object sender, EventArgs e)
        {
            // This is the same write-back as ChangeRfidAttr but without the IsNotify check, so
            // Apply always commits.
            SerialNode node = m_label.SerialSet.Get(MCurName);
            node.Format = MCurFormat;
            node.Type = (int)MCurType;
            node.Step = MCurStep;
            node.Pos = MCurPos;
            node.CommitSerialNow();
            MCurValue = node.Value;
        }

        private void OnShowHelp(object sender, RoutedEventArgs e)
        {
            Point pos = Mouse.GetPosition(e.Source as FrameworkElement);
            Point screenPos = (e.Source as FrameworkElement).PointToScreen(pos);
            // The help popup and the format picker are placed at the mouse, with its screen
            // position converted from pixels to WPF units.
            double x = UnitConvert.PxToWpfDpi(screenPos.X);
            double y = UnitConvert.PxToWpfDpi(screenPos.Y);

            string helpKey;
            // Tag "1" shows date-format help and "2" shows serial-format help; any other tag shows
            // nothing.
            switch ((string)(sender as Button).Tag)
            {
                case "1":
                    helpKey = "HelpDateFormat";
                    break;
                case "2":
                    helpKey = "HelpSerialFormat";
                    break;
                default:
                    return;
            }
            WpfShowHelp.ShowHelpMsg(Clang.Get(helpKey), x, y);
        }

        private void OnSelSerialFormat(object sender, RoutedEventArgs e)
        {
            Point pos = Mouse.GetPosition(e.Source as FrameworkElement);
            Point screenPos = (e.Source as FrameworkElement).PointToScreen(pos);
            double x = UnitConvert.PxToWpfDpi(screenPos.X);
            double y = UnitConvert.PxToWpfDpi(screenPos.Y);

            WpfInputBySelect dlg = new WpfInputBySelect("EB_SerialFormatList", MCurFormat)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            // This puts the dialog's right edge at the cursor and its top 20 units below it.
            dlg.Left = x - dlg.Width;
            dlg.Top = y + 20;
            if (dlg.ShowDialog() == true)
            {
                MCurFormat = dlg.lastSelection;
                // Assigning MCurFormat above already triggers the write-back while IsNotify is on.
                // This detached node, with no label, computes the preview value from the chosen
                // format and the current panel settings.
                SerialNode node = new SerialNode((PelriRio.core.LabelModel)null, MCurName, MCurFormat, MCurType, MCurPos, MCurStep, true);
                MCurValue = node.Value;
            }
        }

        private void OnAddTextElement(object sender, RoutedEventArgs e)
        {
            Point pt = new Point(0, 0);
            // The new element gets DataType DATASOURCE and binds to MCurName; its Content starts
            // as fixed sample text.
            ElementBase ele = ElementCreate.CreateElement(ELEMENTTYPE.TEXT, 0, pt, m_label, "");
            ele.DataType = DATATYPE.DATASOURCE;
            ele.Content = "Text";
            ele.Binding.Add(MCurName);
            AddElement(ele);
        }

        private void OnAddBar1DElement(object sender, RoutedEventArgs e)
        {
            Point pt = new Point(0, 0);
            ElementBase ele = ElementCreate.CreateElement(ELEMENTTYPE.BARCODE1D, 0, pt, m_label, "");
            ele.DataType = DATATYPE.DATASOURCE;
            ele.Binding.Add(MCurName);
            ele.Content = "1234567";
            AddElement(ele);
        }

        private void OnAddBar2DElement(object sender, RoutedEventArgs e)
        {
            Point pt = new Point(0, 0);
            ElementBase ele = ElementCreate.CreateElement(ELEMENTTYPE.BARCODE2D, 0, pt, m_label, "");
            ele.DataType = DATATYPE.DATASOURCE;
            ele.Content = "1234567";
            ele.Binding.Add(MCurName);
            AddElement(ele);
        }

        /// <summary>
        /// 将新图元居中放到标签上
        /// </summary>
        private void AddElement(ElementBase ele)
        {
            // This centres the element on the owning label. For example, a label width of 60 and
            // an element width of 20 give ElementLeft (60 - 20) / 2 = 20.
            ele.ElementLeft = (ele.m_owner.Width - ele.ElementWidth) / 2f;
            ele.ElementTop = (ele.m_owner.Height - ele.ElementHeight) / 2f;
            m_view.AddElementInSerial(ele);
        }

        private void OnDelSerial(object sender, RoutedEventArgs e)
        {
            // The parameter is deleted only after the user confirms.
            if (!DialogAsk.Yes(LangUse.Get("EB_AskDelSerial")))
            {
                return;
            }
            m_view.DelSerialNode(MCurName);
        }

        #endregion
    }
}
