/*
 * Code-behind for a WPF window that only loads its XAML-defined content when constructed and does
 * no work when the window loads.
 */
using System.Windows;

namespace WelviVia.Page.P_PkgMngView {
    /// <summary>
    /// DialogSelectLocalLabelModel.xaml 的交互逻辑
    /// </summary>
    public partial class DialogSelectLocalLabelModel : Window {
        public DialogSelectLocalLabelModel() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
