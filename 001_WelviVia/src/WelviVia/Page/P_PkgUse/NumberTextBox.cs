/*
 * A TextBox that filters typed text before it is inserted. It allows digits, or digits and a
 * single decimal point, depending on TextNumberType.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using System;

namespace WelviVia.Page.P_PkgUse
{
    public class NumberTextBox : TextBox
    {
        public NumberTextBox()
        {
            // Integer is the default. Set TextNumberType to Floating to allow a decimal point.
            TextNumberType = NumberType.Integer;
            // Turning off the input method keeps IME composition from delivering text. The Number
            // input scope asks touch keyboards for a numeric layout.
            InputMethod.SetIsInputMethodEnabled(this, false);
            InputScope inputScope = new InputScope();
            inputScope.Names.Add(new InputScopeName(InputScopeNameValue.Number));
            InputScope = inputScope;
        }
        public NumberType TextNumberType { get; set; }
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string pattern = (TextNumberType == NumberType.Integer) ? "[0-9]+" : "[0-9.]+";
            if (!Regex.Match(e.Text, pattern).Success)
            {
                // Setting Handled stops the typed text from reaching the box.
                e.Handled = true;
            }
            else if (TextNumberType == NumberType.Floating && e.Text == "." && ((TextBox)e.OriginalSource).Text.LastIndexOf('.') > -1)
            {
                // In Floating mode a second dot is refused. For example, typing '.' into "3.1"
                // finds the existing dot at index 1, so the input is marked handled.
                e.Handled = true;
            }
            else
            {
                // Accepted text continues to the normal TextBox handling.
                base.OnPreviewTextInput(e);
            }

        }


    }
}
