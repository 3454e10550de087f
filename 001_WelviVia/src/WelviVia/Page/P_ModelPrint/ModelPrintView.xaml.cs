/*
 * Code-behind for the model print view that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace WelviVia.Page.P_ModelPrint
{
    /// <summary>
    /// ModelPrintView.xaml 的交互逻辑
    /// </summary>
    public partial class ModelPrintView : UserControl
    {
        public ModelPrintView()
        {
            InitializeComponent();
        }
    }
}
