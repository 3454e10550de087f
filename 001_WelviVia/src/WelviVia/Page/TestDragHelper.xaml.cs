/*
 * Test window that, once loaded, puts one 100 by 60 control on the canvas at (110,10) and marks it
 * selectable and editable through DragControlHelper's attached properties, so dragging can be
 * tried on its own.
 */
using WelviVia.UICommons.Controls;
using System.Windows;
using System.Windows.Controls;
using WelviVia.Model.Ctrl;

namespace WelviVia.Page
{
    /// <summary>
    /// TestDragHelper.xaml 的交互逻辑
    /// </summary>
    public partial class TestDragHelper : Window
    {
        public TestDragHelper()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BRAVATIXBaseControl baseControl = new BRAVATIXBaseControl()
            {
                Width = 100, Height = 60
            };
            // Canvas.Left and Canvas.Top hold doubles, so the values are written as double
            // literals; a boxed int would fail the property's type check.
            baseControl.SetValue(Canvas.LeftProperty, 110d);
            baseControl.SetValue(Canvas.TopProperty, 10d);
            DragControlHelper.SetIsSelectable(baseControl, true);
            DragControlHelper.SetIsEditable(baseControl, true);
            mainCanvas.Children.Add(baseControl);
        }
    }
}
