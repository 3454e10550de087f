/*
 * Shows a window that, each time it loads, reloads the printer type list and copies every entry
 * into its own bindable collection.
 */
using Stylet;
using System.Windows;
using PelriRio.core;

namespace WelviVia.dialog.MngPrinter
{
    /// <summary>
    /// WpfPrinterType.xaml 的交互逻辑
    /// </summary>
    public partial class WpfPrinterType : Window
    {
        private BindableCollection<PrinterStyle> MPrinterTypeLis { get; set; } = new BindableCollection<PrinterStyle>();

        public WpfPrinterType()
        {
            InitializeComponent();
            VSmallTypes.ItemsSource = MPrinterTypeLis;
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            LoadPrinterTyps();
        }

        // ---------------------------------------------------------------
        #region ListModePrinter

        private void LoadPrinterTyps()
        {
            PrinterInfo.LoadPrinterTypes(false);
            // Clearing before the copy keeps repeated loads from duplicating entries, so the
            // collection mirrors g_listPrinterTypes after each reload.
            MPrinterTypeLis.Clear();
            foreach (var mPs in PrinterInfo.g_listPrinterTypes)
            {
                MPrinterTypeLis.Add(mPs);
            }
        }

        #endregion ListModePrinter
    }
}
