/*
 * Keyboard editor for one element: a single text box, MText, whose text is loaded from and saved
 * to the element's Content. Typing raises OnValueChanged only while IsNotify is true, and losing
 * focus raises LeaveEvent.
 */
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.dialog.InputValue
{
    /// <summary>
    /// WpfInputByKeyboardSimple.xaml 的交互逻辑
    /// </summary>
    public partial class WpfInputByKeyboardSimple : InputBase
    {
        public WpfInputByKeyboardSimple(ElementBase ele):base(ele)
        {
            InitializeComponent();
        }
        /// <summary>
        /// 加载并显示数据在界面中。时机在为输入框设定了数据之后。
        /// </summary>
        public override void LoadValue()
        {
            // Clearing IsNotify while filling MText keeps the resulting TextChanged from being
            // reported as a user edit.
            this.IsNotify = false;
            this.MText.Text = this.m_ele.Content;
            this.IsNotify = true;
        }
        /// <summary>
        /// 保存数据到PelriRio中的Element元素，方便传递到外部使用
        /// </summary>
        public override void SaveValue()
        {
            this.m_ele.Content = this.MText.Text.ToString();
        }

        private void MText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsNotify)
            {
                this.ChangeValue(this.MText.Text.ToString());
            }
        }

        private void MText_LostFocus(object sender, RoutedEventArgs e)
        {
            // If the box still reports focus, the event is only logged and LeaveEvent is not
            // raised.
            if (this.MText.IsFocused)
            {
                Clog.V("Lost");
                return;
            }
            this.LeaveInput();
            
        }
    }
}
