/*
 * Declares a window that only loads its XAML layout, an empty grid.
 */
using System.Windows;

namespace WelviVia.dialog.MngFont
{
    /// <summary>
    /// WpfFontTest.xaml 的交互逻辑
    /// </summary>
    public partial class WpfFontTest : Window
    {
        public WpfFontTest()
        {
            InitializeComponent();
        }
    }
}
