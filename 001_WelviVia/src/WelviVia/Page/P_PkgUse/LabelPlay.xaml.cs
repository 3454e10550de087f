/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;

namespace WelviVia.Page.P_PkgUse
{
    public partial class LabelPlay : Window
    {
        public LabelPlay()
        {
            InitializeComponent();
        }
    }
}
