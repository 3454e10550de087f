/*
 * Converters for one-way bindings that show a DateTime in local time, as a long time string or as
 * a short date plus the weekday.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelviVia.cwidget {
	[ValueConversion (typeof (DateTime), typeof (String))]
	public class TimeConverter : IValueConverter {
		public object Convert (object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			// Throws unless the value is a boxed DateTime; ToLocalTime treats an Unspecified kind
			// as UTC.
			DateTime dt = (DateTime)value;
			return dt.ToLocalTime ().ToLongTimeString ();
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return null;
		}
	}

	[ValueConversion (typeof (DateTime), typeof (String))]
	public class DateConverter : IValueConverter {
		public object Convert (object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {

			DateTime dt = ((DateTime)value).ToLocalTime ();
			// Uses the current thread culture, not the culture argument; the weekday is the enum
			// name, e.g. Monday.
			return dt.ToShortDateString () + " " + dt.DayOfWeek.ToString ();
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return null;
		}
	}
}
