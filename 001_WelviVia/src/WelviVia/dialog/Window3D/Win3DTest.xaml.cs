/*
 * Declares a window whose code-behind only loads its XAML layout, which holds an empty grid and
 * nothing else.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace WelviVia.dialog.Window3D
{
    /// <summary>
    /// Win3DTest.xaml 的交互逻辑
    /// </summary>
    public partial class Win3DTest : Window
    {
        public Win3DTest()
        {
            InitializeComponent();
        }
    }
}
