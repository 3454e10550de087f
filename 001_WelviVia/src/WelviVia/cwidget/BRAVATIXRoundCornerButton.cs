/*
 * Extends the WPF button with a ButtonCornerRadius dependency property that defaults to zero on
 * every corner, for a template to bind to; the class itself does nothing with the value.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.cwidget
{
    public class BRAVATIXRoundCornerButton : Button
    {
        public static readonly DependencyProperty ButtonCornerRadiusProperty =
           DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(BRAVATIXRoundCornerButton),
              new PropertyMetadata(new CornerRadius()));

        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }
    }
}
