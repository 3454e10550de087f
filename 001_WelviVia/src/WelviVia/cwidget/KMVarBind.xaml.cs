/*
 * Defines an event argument that carries a value, and a WPF user control whose single text box is
 * held at least 20 units high. On each text change the box's rendered height is copied into a
 * fixed Height, raised to 20 if smaller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;

namespace WelviVia.cwidget
{
    /// <summary>
    /// 事件参数类型
    /// </summary>
    public class LEventArgs : EventArgs
    {
        public LEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Value can be read from outside this class but is set only here.
        /// </summary>
        public object Value { get; private set; }
    }
    /// <summary>
    /// KMVarBind.xaml 的交互逻辑
    /// </summary>
    public partial class KMVarBind : UserControl
    {
        public KMVarBind()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tBox = sender as TextBox;
            if (tBox != null)
            {
                if (tBox.ActualHeight != double.NaN)
                {
                    // Example: rendered at 16 the box is set to 20; rendered at 24 it is fixed at
                    // 24.
                    if (tBox.ActualHeight < 20)
                    {
                        tBox.Height = 20;
                    }
                    else
                    {
                        tBox.Height = tBox.ActualHeight;
                    }
                }
            }
        }
    }
}
