/*
 * Edits the nodes of a SerialSet through working copies. The constructor clones each node from
 * ReservedToList into MSerialNodeList, and selecting a row copies that node's fields into the
 * MCur* properties the form binds to. Applying an edit or choosing a format rebuilds the row from
 * those properties and reselects it. Only OnConfirm writes back to the set, and cancelling leaves
 * the set untouched.
 */
using PropertyChanged;
using Stylet;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.dialog.InputValue;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.dialog
{
    /// <summary>
    /// DialogSerialModify.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class DialogSerialModify : Window
    {
        private readonly SerialSet mSerialSet;

        //绑定字段--------------------------------------------------------
        public BindableCollection<SerialNode> MSerialNodeList { get; set; }

        /// <summary>
        /// The MCur* properties mirror the selected row and are what the form edits;
        /// OnChangSerialSection fills them, and node rebuilds read them back.
        /// </summary>
        public string MCurName { get; set; }

        public string MCurPos { get; set; }

        public string MCurFormat { get; set; }

        public SerialType MCurType { get; set; }

        public string MCurValue { get; set; }

        public int MCurStep { get; set; }

        public DialogSerialModify(SerialSet serialSet)
        {
            InitializeComponent();
            mSerialSet = serialSet;

            // 创建副本
            var reOr = mSerialSet.ReservedToList();
            MSerialNodeList = new BindableCollection<SerialNode>();
            foreach (var sn in reOr)
            {
                var newSn = sn.Clone();
                MSerialNodeList.Add(newSn);
            }

            // 界面绑定
            DataContext = this;
        }

        #region GI

        private void WinLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first row on load runs OnChangSerialSection, which fills the form from
            // that node.
            VListSerialNode.SelectedIndex = 0;
        }

        public void Confirm()
        {
            DialogResult = true;
        }

        #endregion GI

        #region 修改数据

        private void OnChangSerialSection(object sender, SelectionChangedEventArgs e)
        {
            var ptr = VListSerialNode.SelectedIndex;
            if (ptr == -1)
            {
                return;
            }
            MCurName = MSerialNodeList[ptr].Name;
            MCurFormat = MSerialNodeList[ptr].Format;
            MCurType = MSerialNodeList[ptr].m_type;
            MCurPos = MSerialNodeList[ptr].Pos;
            MCurValue = MSerialNodeList[ptr].Value;
            MCurStep = MSerialNodeList[ptr].Step;
        }

        private void OnApply(object sender, EventArgs e)
        {
            var ptr = VListSerialNode.SelectedIndex;
            if (ptr == -1)
            {
                return;
            }
            // The node is rebuilt from the form instead of edited, so its Value comes from the
            // SerialNode constructor; MCurValue is taken from that result and never fed back in.
            var sn = new SerialNode(null, MCurName, MCurFormat, MCurType, MCurPos, MCurStep, false);
            MSerialNodeList[ptr] = sn; // 刷新
            MCurValue = sn.Value;

            // Reselects the replaced row so the list keeps pointing at the edited node.
            VListSerialNode.SelectedIndex = ptr; // 不变
        }

        #endregion 修改数据

        #region 确认和取消

        private void OnCancel(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            // Nodes are matched by Name, so a row whose name the set does not return is skipped;
            // only Format, Pos and Step are copied back, not the type or value.
            foreach (var sn in MSerialNodeList)
            {
                var item = mSerialSet.Get(sn.Name);
                if (item != null)
                {
                    item.Format = sn.Format;
                    item.Pos = sn.Pos;
                    item.Step = sn.Step;
                }
            }
            DialogResult = true;
        }

        #endregion 确认和取消

        #region 帮助图标

        private void OnShowHelp(object sender, RoutedEventArgs e)
        {
            System.Windows.Point r = Mouse.GetPosition(e.Source as FrameworkElement);
            System.Windows.Point screenPoint = (e.Source as FrameworkElement).PointToScreen(r);
            double x = UnitConvert.PxToWpfDpi(screenPoint.X);
            double y = UnitConvert.PxToWpfDpi(screenPoint.Y);
            var tg = (sender as Button).Tag as string;
            string key;
            // The button Tag picks the help text: "1" for date format, "2" for serial format; any
            // other tag shows nothing.
            switch (tg)
            {
                case "1": key = "HelpDateFormat"; break;
                case "2": key = "HelpSerialFormat"; break;
                default: return;
            }
            WpfShowHelp.ShowHelpMsg(Clang.Get(key), x, y);
        }

        #endregion 帮助图标

        #region 选择序号格式

        //鼠标点击选择序号格式
        private void OnSelSerialFormat(object sender, RoutedEventArgs e)
        {
            var ptr = VListSerialNode.SelectedIndex;
            if (ptr == -1)
            {
                return;
            }
            System.Windows.Point r = Mouse.GetPosition(e.Source as FrameworkElement);
            System.Windows.Point screenPoint = (e.Source as FrameworkElement).PointToScreen(r);
            double x = UnitConvert.PxToWpfDpi(screenPoint.X);
            double y = UnitConvert.PxToWpfDpi(screenPoint.Y);

            // 弹出菜单
            var dialog = new WpfInputBySelect("EB_SerialFormatList", MCurFormat)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.Manual,
            };
            // The popup's right edge sits at the cursor and its top 20 units below it.
            dialog.Left = x - dialog.Width;
            dialog.Top = y + 20;

            // On cancel nothing changes; on a choice the format goes into the form, and the row is
            // rebuilt and reselected as in OnApply.
            if (dialog.ShowDialog() == true)
            {
                var str = dialog.lastSelection; // 选择的格式
                MCurFormat = str;
                var sn = new SerialNode(null, MCurName, str, MCurType, MCurPos, MCurStep, true);
                MSerialNodeList[ptr] = sn; // 刷新
                MCurValue = sn.Value;

                VListSerialNode.SelectedIndex = ptr; // 不变
                return;
            }
        }

        #endregion 选择序号格式
    }
}
