/*
 * Edits one serial number of a label, found by name in the label's SerialSet. SetSerialAttrs
 * copies a node's fields into the bound properties with IsNotify off. After that, each change to
 * format, position, step or type writes all four back to the node, commits it, shows the node's
 * new value and refreshes the editor view. The step buttons move the node and send its new
 * position through the same path. The add buttons create text or barcode elements, put the serial
 * name in their binding list and center them on the label. IsNotify starts false, so nothing is
 * written until SetSerialAttrs or SetAttrs has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using WelviVia.dialog;
using WelviVia.dialog.InputValue;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// 实例属性格式设置控件
    /// </summary>
    public partial class AttrSerialFormat : Attr_Base
    {
        #region 属性

        private LabelEditViewModel m_view;
        private SerialNode m_serial;
        private LabelModel m_label;


        #endregion

        #region 变量

        /*
         * 文本中的变量与属性一一对应,当变量被改变时,属性也会随之改变
         */
        public string MCurName { get => _curName; set { if (string.Equals(_curName, value)) return; _curName = value; OnMCurNameChanged(); OnPropertyChanged(nameof(MCurName)); } }
        /// <summary>
        /// The format box binds with UpdateSourceTrigger=PropertyChanged, so each keystroke runs
        /// ChangeSerialAttr and commits the node again.
        /// </summary>
        public string MCurFormat { get => _curFormat; set { if (string.Equals(_curFormat, value)) return; _curFormat = value; OnMCurFormatChanged(); OnPropertyChanged(nameof(MCurFormat)); } }
        public string MCurPos { get => _curPos; set { if (string.Equals(_curPos, value)) return; _curPos = value; OnMCurPosChanged(); OnPropertyChanged(nameof(MCurPos)); } }
        public SerialType MCurType { get => _curType; set { if (_curType == value) return; _curType = value; OnMCurTypeChanged(); OnPropertyChanged(nameof(MCurType)); } }
        /// <summary>
        /// If the step box holds text that WPF cannot convert to int, the binding rejects it and
        /// this setter is not called.
        /// </summary>
        public int MCurStep { get => _curStep; set { if (_curStep == value) return; _curStep = value; OnMCurStepChanged(); OnPropertyChanged(nameof(MCurStep)); } }
        public string MCurValue { get => _curValue; set { if (string.Equals(_curValue, value)) return; _curValue = value; OnMCurValueChanged(); OnPropertyChanged(nameof(MCurValue)); } }

        #endregion
        #region 变量

        /*
         * 文本中的变量与属性一一对应,当变量被改变时,属性也会随之改变
         */
        private string _curName;
        private string _curFormat;
        private string _curPos;
        private SerialType _curType;
        private int _curStep;
        private string _curValue;



        #endregion

        #region 属性改变后要执行的代码

        /*
         * 当数据改变后会自动回调以下函数
         */
        public void OnMCurValueChanged()
        {
            // This is gated by IsNotify, so loading a node in SetSerialAttrs does not refresh the
            // view.
            if (IsNotify)
            {
                m_view.RefreshDataAndView();//流水号改变后更新数据
            }
        }
        public void OnMCurNameChanged()
        {
        }
        public void OnMCurFormatChanged()
        {
            ChangeSerialAttr();
        }
        public void OnMCurPosChanged()
        {
            ChangeSerialAttr();
        }
        public void OnMCurStepChanged()
        {
            ChangeSerialAttr();
        }
        public void OnMCurTypeChanged()
        {
            ChangeSerialAttr();
        }
        #endregion

        /// <summary>
        /// 将界面属性写入流水号
        /// </summary>
        private void ChangeSerialAttr()
        {
            if (IsNotify)
            {
                // The node is looked up again by name instead of using m_serial. All four fields
                // are written even when only one changed, so the node always matches the whole
                // panel.
                SerialNode node = m_label.SerialSet.Get(MCurName);//流水号结构
                node.Format = MCurFormat;
                // The enum is stored here as an int, while SetSerialAttrs reads it back from
                // m_type.
                node.Type = (int)MCurType;
                node.Step = MCurStep;
                node.Pos = MCurPos;
                node.CommitSerialNow();//提交后获取流水号当前值
                // If the value differs, this setter already calls RefreshDataAndView, so the view
                // refreshes twice. If the value is equal, only the next line refreshes it.
                MCurValue = node.Value;
                m_view.RefreshDataAndView();
            }
        }




        public AttrSerialFormat(LabelModel label, LabelEditViewModel view)
        {
            InitializeComponent();
            DataContext = this;

            // Setting IsExpand also swaps the header icon in Attr_Base.
            IsExpand = true;
            m_view = view;//设置编辑器页面
            m_label = label;  //设置标记格式
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="m">标签</param>
        /// <param name="name">流水号名称</param>
        public void SetSerialAttrs(LabelModel m, string name)
        {
            IsNotify = false;
            // If m is null or has no node with this name, the properties keep their earlier
            // values, but IsNotify is still turned back on.
            if (m != null)
            {
                SerialNode n = m.SerialSet.Get(name);

                if (n != null)
                {
                    // m_serial is set only here. m_label is not changed, so later writes go to the
                    // label from the constructor or from SetAttrs.
                    m_serial = n;
                    MCurName = n.Name;
                    MCurFormat = n.Format;
                    MCurPos = n.Pos;
                    MCurStep = n.Step;
                    MCurType = n.m_type;
                    MCurValue = n.Value;
                }
            }
            IsNotify = true;
        }

        public override void Refresh()
        {
            IsExpand = WelviVia.gl.Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            WelviVia.gl.Global.g_AttrFormat_Expand = IsExpand;
        }

        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;

            m_label = e.m_owner;

            IsNotify = true;
        }
        private void ChangeAtrrView()
        {

        }

        #region 回调函数
        public void OnSerialPrev(object sender, RoutedEventArgs e)
        {
            SerialNode node = m_label.SerialSet.Get(MCurName);//流水号结构
            // Moves the node back, then copies its position into MCurPos. If the position changed
            // and IsNotify is on, that setter runs ChangeSerialAttr, which commits the node again
            // and updates the shown value. If the position is unchanged, nothing is refreshed.
            node.CommitSerialPrev();
            MCurPos = node.Pos;
        }

        public void OnSerialNext(object sender, RoutedEventArgs e)
        {

            SerialNode node = m_label.SerialSet.Get(MCurName);//流水号结构
            // Follows the same path as OnSerialPrev, but steps forward.
            node.CommitSerialNext();
            MCurPos = node.Pos;
            

        }



        private void OnApply(object sender, EventArgs e)
        {

            
            // Makes the same writes as ChangeSerialAttr, but without the IsNotify check and
            // without a direct refresh. The view refreshes only through MCurValue, when the value
            // changed and IsNotify is on.
            SerialNode node = m_label.SerialSet.Get(MCurName);//流水号结构
            node.Format = MCurFormat;
            node.Type = (int)MCurType;
            node.Step = MCurStep;
            node.Pos = MCurPos;
            node.CommitSerialNow();//提交后获取流水号当前值
            MCurValue = node.Value;
        }

        private void OnShowHelp(object sender, RoutedEventArgs e)
        {


            /*
             * 以下代码不要修改
             */
            Point mp = Mouse.GetPosition(e.Source as FrameworkElement);
            // Converts the cursor position to screen pixels and then to WPF units, so the help
            // popup appears at the cursor.
            Point mpc = (e.Source as FrameworkElement).PointToScreen(mp);
            double mpcx = UnitConvert.PxToWpfDpi(mpc.X);
            double mpcy = UnitConvert.PxToWpfDpi(mpc.Y);

            string key = (String)(sender as Button).Tag;
            string msg_key;
            // The button's Tag picks the help text: "1" gives HelpDateFormat and "2" (the format
            // row's ? button) gives HelpSerialFormat. Any other tag shows nothing.
            switch (key)
            {
                case "1":
                        msg_key = "HelpDateFormat";
                    break;
                case "2":
                        msg_key = "HelpSerialFormat";
                    break;
                default:
                    return;

            }

            WpfShowHelp.ShowHelpMsg(Clang.Get(msg_key), mpcx, mpcy);
        }





        private void OnSelSerialFormat(object sender, RoutedEventArgs e)
        {
            Point mp = Mouse.GetPosition(e.Source as FrameworkElement);
            Point mpc = (e.Source as FrameworkElement).PointToScreen(mp);
            double mpcx = UnitConvert.PxToWpfDpi(mpc.X);
            double mpcy = UnitConvert.PxToWpfDpi(mpc.Y);


            WpfInputBySelect dlg = new WpfInputBySelect("EB_SerialFormatList", MCurFormat)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.Manual
            }; ;
            // Puts the dialog's right edge at the cursor and its top 20 units below it. For a
            // cursor at (800, 300) and a dialog 250 wide, Left is 550 and Top is 320.
            dlg.Left = mpcx - dlg.Width;
            dlg.Top = mpcy + 20;

            if (dlg.ShowDialog() == true)
            {
                // When IsNotify is on, setting the format already commits it through
                // ChangeSerialAttr.
                MCurFormat = dlg.lastSelection;

                // A throwaway node with no owner is built from the panel fields to compute the
                // preview value. It is not added to the SerialSet, and its value replaces the one
                // ChangeSerialAttr just showed.
                SerialNode node = new SerialNode(null, MCurName, MCurFormat, MCurType, MCurPos, MCurStep);
                MCurValue = node.Value;

            }
        }

        /// <summary>
        /// 添加一个文本元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddTextElement(object sender, RoutedEventArgs e)
        {

            Point org = new Point(0, 0);
            // The element is created at the origin and then centered by AddElement. It is marked
            // DATASOURCE, its binding list gets the serial name, and "Text" is set as its content.
            ElementBase ee = WelviVia.Page.P_LabelEdit.ElementCreate.CreateElement(ELEMENTTYPE.TEXT, 0, org, m_label);
            ee.DataType = DATATYPE.DATASOURCE;
            ee.Content = "Text";
            ee.Binding.Add(MCurName);

            AddElement(ee);
        }
        /// <summary>
        /// 添加一个一维码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddBar1DElement(object sender, RoutedEventArgs e)
        {
            Point org = new Point(0, 0);
            ElementBase ee = WelviVia.Page.P_LabelEdit.ElementCreate.CreateElement(ELEMENTTYPE.BARCODE1D, 0, org, m_label);
            ee.DataType = DATATYPE.DATASOURCE;
            ee.Binding.Add(MCurName);
            ee.Content = "1234567";

            AddElement(ee);

        }
        /// <summary>
        /// 添加一个二维码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddBar2DElement(object sender, RoutedEventArgs e)
        {
            Point org = new Point(0, 0);
            ElementBase ee = WelviVia.Page.P_LabelEdit.ElementCreate.CreateElement(ELEMENTTYPE.BARCODE2D, 0, org, m_label);
            ee.DataType = DATATYPE.DATASOURCE;
            ee.Content = "1234567";
            ee.Binding.Add(MCurName);
            AddElement(ee);
        }

        private void AddElement(ElementBase ee)
        {
            // Centers the element on its owning label. For a label 100 wide and an element 40
            // wide, ElementLeft is 30; the top is worked out the same way from the heights.
            ee.ElementLeft = (ee.m_owner.Width - ee.ElementWidth) / 2;
            ee.ElementTop = (ee.m_owner.Height - ee.ElementHeight) / 2;

            m_view.AddElementInSerial(ee);
        }


        private void OnDelSerial(object sender, RoutedEventArgs e)
        {
            // The serial is removed only when the user answers yes.
            if (!DialogAsk.Yes(LangUse.Get("EB_AskDelSerial")))
            {
                return;
            }
            m_view.DelSerialNode(MCurName);
        }


        #endregion



    }
}
