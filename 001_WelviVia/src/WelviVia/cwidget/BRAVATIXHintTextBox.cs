/*
 * Adds a bindable Hint string to the standard text box as a dependency property; the class only
 * stores the value, and showing it is left to whatever binds to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.cwidget
{
    public class BRAVATIXHintTextBox : TextBox
    {
        public static readonly DependencyProperty HintProperty =
           DependencyProperty.Register("Hint", typeof(string), typeof(BRAVATIXHintTextBox),
              new PropertyMetadata(""));

        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }
    }



}
