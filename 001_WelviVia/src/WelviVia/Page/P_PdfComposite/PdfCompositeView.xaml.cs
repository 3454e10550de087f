/*
 * Loads the XAML-defined layout and sets the control itself as DataContext, so bindings resolve
 * against its own members.
 */
using System.Windows.Controls;


namespace WelviVia.Page.P_PdfComposite
{
    /// <summary>
    /// PdfCompositeView.xaml 的交互逻辑
    /// </summary>
    public partial class PdfCompositeView : UserControl
    {

        public PdfCompositeView ()
        {
            InitializeComponent();

            this.DataContext = this;
        }

    }
}
