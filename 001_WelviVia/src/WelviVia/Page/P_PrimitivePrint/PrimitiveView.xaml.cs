/*
 * Code-behind for the primitive print view: it builds the XAML-defined controls and, from the test
 * handler, opens the print-statement dialog modally, so the handler returns only after that dialog
 * closes.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using PelriRio.Utils;
using PelriRio.Primitive;
using System.Web.Hosting;
using System.Speech.Synthesis.TtsEngine;

namespace WelviVia.Page.P_PrimitivePrint
{
    /// <summary>
    /// PrimitveView.xaml 的交互逻辑
    /// </summary>
    public partial class PrimitiveView : UserControl
    {
        public PrimitiveView()
        {
            InitializeComponent();
        }

        private void OnTestStatement(object sender, RoutedEventArgs e)
        {
            new WelviVia.dialog.WpfDialogPrintStatement().ShowDialog();
        }
    }
}
