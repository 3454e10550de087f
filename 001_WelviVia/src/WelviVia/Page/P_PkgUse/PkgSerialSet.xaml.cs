/*
 * Window code-behind that only loads its XAML-defined layout.
 */
using System.Windows;

namespace WelviVia.Page.P_PkgUse
{
    public partial class PkgSerialSet : Window
    {
        public PkgSerialSet()
        {
            InitializeComponent();
        }
    }
}
