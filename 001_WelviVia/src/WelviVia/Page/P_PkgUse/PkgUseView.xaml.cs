/*
 * The code-behind loads the markup-defined print screen, exposes a public nint field, MHandle,
 * and hands clicks on the entity items (whose DataContext is the entity) to the view model.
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

        // 实体列表项在模板中，其 DataContext 是实体，转给视图模型处理
        private void OnEntityItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as PkgUseViewModel)?.OnEntityClick(sender, e);
        }

    }
}
