/*
 * Attached properties that let an element placed on a Canvas be picked and moved with the mouse:
 * IsSelectable lets a left press take the mouse, IsEditable lets the taken element follow it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviVia.UICommons.Controls
{
    public static class DragControlHelper
    {
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.RegisterAttached(
            "IsSelectable", typeof(bool), typeof(DragControlHelper), new PropertyMetadata(false, OnIsSelectableChanged));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.RegisterAttached(
            "IsEditable", typeof(bool), typeof(DragControlHelper), new PropertyMetadata(false));

        private static Point s_start;

        public static bool GetIsSelectable(DependencyObject obj) => (bool)obj.GetValue(IsSelectableProperty);
        public static void SetIsSelectable(DependencyObject obj, bool value) => obj.SetValue(IsSelectableProperty, value);
        public static bool GetIsEditable(DependencyObject obj) => (bool)obj.GetValue(IsEditableProperty);
        public static void SetIsEditable(DependencyObject obj, bool value) => obj.SetValue(IsEditableProperty, value);

        private static void OnIsSelectableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.MouseLeftButtonDown -= OnMouseDown;
            element.MouseMove -= OnMouseMove;
            element.MouseLeftButtonUp -= OnMouseUp;
            if ((bool)e.NewValue)
            {
                element.MouseLeftButtonDown += OnMouseDown;
                element.MouseMove += OnMouseMove;
                element.MouseLeftButtonUp += OnMouseUp;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            s_start = e.GetPosition(VisualParent(element));
            element.CaptureMouse();
            e.Handled = true;
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            if (!element.IsMouseCaptured || !GetIsEditable(element))
                return;
            Point p = e.GetPosition(VisualParent(element));
            double left = Canvas.GetLeft(element), top = Canvas.GetTop(element);
            Canvas.SetLeft(element, (double.IsNaN(left) ? 0 : left) + p.X - s_start.X);
            Canvas.SetTop(element, (double.IsNaN(top) ? 0 : top) + p.Y - s_start.Y);
            s_start = p;
        }

        private static void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
        }

        private static IInputElement VisualParent(UIElement element)
        {
            return System.Windows.Media.VisualTreeHelper.GetParent(element) as IInputElement;
        }
    }
}
