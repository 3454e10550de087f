/*
 * Converts between a bound value and a radio button's checked state, with the button's value given
 * as the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelviVia.Model.Attr
{
    public class RadioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;
            string checkvalue = value.ToString();
            string targetvalue = parameter.ToString();
            // String forms are compared ignoring case, so value 2 and parameter "2" give true.
            return checkvalue.Equals(targetvalue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;
            // An unchecked state leaves the source as it is, and a value that is not a bool makes the cast throw.
            if ((bool)value == true)
                return parameter.ToString();
            return Binding.DoNothing;
        }
    }
}
