/*
 * The code-behind only loads the markup-defined print screen and exposes a public nint field,
 * MHandle.
 */
using System.Windows.Controls;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// PkgUseView.xaml 的交互逻辑
    /// </summary>
    public partial class PkgUseView : UserControl
    {
        public nint MHandle;
        public PkgUseView()
        {
            InitializeComponent();
        }

    }
}
