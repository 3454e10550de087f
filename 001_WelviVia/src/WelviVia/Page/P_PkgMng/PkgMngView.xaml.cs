/*
 * Code-behind for the package management view, which sets its own DataContext to itself after
 * loading the XAML.
 */
using System.Windows.Controls;

namespace WelviVia.Page.P_PkgMng
{
    /// <summary>
    /// PkgMngView.xaml 的交互逻辑
    /// </summary>
    public partial class PkgMngView : UserControl
    {
        public PkgMngView()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
