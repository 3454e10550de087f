/*
 * Code-behind for the package management view; its DataContext is the view model Stylet sets.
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
        }
    }
}
