/*
 * Keeps a single text box whose height is fixed to its rendered height each time its text changes,
 * never below 20.
 */
using System.Windows.Controls;

namespace WelviVia.cwidget
{
    /// <summary>
    /// KMArgItem.xaml 的交互逻辑
    /// </summary>
    public partial class KMArgItem : UserControl
    {
        public int InputMethod { get; set; }
        public string InputHint { get; set; }

        public KMArgItem()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if( t != null && t.ActualHeight != double.NaN )
            {
                // Height is fixed at the measured height, with 20 as the floor: a rendered 15
                // becomes 20, while 48 stays 48.
                t.Height = (t.ActualHeight < 20) ? 20 : t.ActualHeight;
            }
        }
    }
}
