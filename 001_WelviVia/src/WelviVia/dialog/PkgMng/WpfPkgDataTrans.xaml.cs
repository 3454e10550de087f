/*
 * Dialog window that hosts the PkgTrans view and points it at one mapping of a package.
 */
using System.Windows;
using WelviVia.db;

namespace WelviVia.dialog.PkgMng
{
    /// <summary>
    /// WpfPkgDataTrans.xaml 的交互逻辑
    /// </summary>
    public partial class WpfPkgDataTrans : Window
    {
        public WpfPkgDataTrans(YinIDDBPkg pkgdb, string pkgId, int version, string transId)
        {
            InitializeComponent();
            // Owning the dialog to the main window keeps it above that window.
            this.Owner = App.Current.MainWindow;

            VPkgTrans.SetPkg(pkgdb, pkgId, version, transId, "");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
