/*
 * Code-behind for a window holding a tree and three lists; it only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.Page
{
    /// <summary>
    /// DataTransform.xaml 的交互逻辑
    /// </summary>
    public partial class DataTransform : Window
    {
        public DataTransform()
        {
            InitializeComponent();
        }
    }
}
