/*
 * Modal dialog for choosing between the printer DPI and the label DPI. Each button stores the
 * chosen value in MResultDPI and closes with DialogResult true; only the save button also sets
 * bSave. Cancel closes with false.
 */
using System.Windows;

namespace WelviVia.Page.W_PrintView
{
    /// <summary>
    /// WpfDialogChangeDPI.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogChangeDPI : Window
    {
        public float MPrinterDPI { get; set; }
        public float MLabelDPI { get; set; }
        public float MResultDPI;
        public bool bSave = false;
        
        public WpfDialogChangeDPI(float dPI, float pageDpi)
        {
            InitializeComponent();
            // The dialog is its own binding source, so the XAML binds directly to MPrinterDPI and
            // MLabelDPI.
            DataContext = this;
            MPrinterDPI = dPI;
            MLabelDPI = pageDpi;
        }

        private void OnClickPrinter(object sender, RoutedEventArgs e)
        {
            MResultDPI = MPrinterDPI;
            DialogResult = true;
        }
        private void OnClickLabel(object sender, RoutedEventArgs e)
        {
            MResultDPI = MLabelDPI;
            DialogResult = true;
        }
        private void OnClickPrinterAndSave(object sender, RoutedEventArgs e)
        {
            MResultDPI = MPrinterDPI;
            bSave = true;
            DialogResult = true;
        }
        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
