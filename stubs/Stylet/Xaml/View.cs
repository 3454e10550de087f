/*
 * Stand-in for Stylet's s:View.Model attached property, written from the project's XAML: on a
 * ContentControl it locates the view for the bound view model and shows it as the Content.
 * ActionTarget (inherited down the view) names the view model whose methods s:Action calls.
 */
using System.Windows;
using System.Windows.Controls;

namespace Stylet.Xaml
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ActionTargetProperty = DependencyProperty.RegisterAttached(
            "ActionTarget", typeof(object), typeof(View), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static object GetActionTarget(DependencyObject obj) => obj.GetValue(ActionTargetProperty);

        public static void SetActionTarget(DependencyObject obj, object value) => obj.SetValue(ActionTargetProperty, value);

        public static object GetModel(DependencyObject obj) => obj.GetValue(ModelProperty);

        public static void SetModel(DependencyObject obj, object value) => obj.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl host)
            {
                host.Content = e.NewValue == null ? null : ViewLocator.CreateAndBindView(e.NewValue, true);
            }
        }
    }
}
