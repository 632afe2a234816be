/*
 * Maps a TextEditFilter value to a Visibility so that one element shows only for the Password
 * filter and another only for the other filters, chosen by the converter parameter.
 */
using System;
using System.Windows.Data;

namespace SharpLib
{
	public class PasswordVisibleConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			TextEditFilter filter = (TextEditFilter)value;
			String param;
			// A missing parameter counts as "0"; a parameter that is not a string throws on the
			// cast.
			if (parameter == null) 
				param = "0";
			else
				param = (String)parameter;

			// Any string other than "0" takes the inverted branch. Hidden keeps the element's
			// layout space, unlike Collapsed.
			if (param == "0")
			{
				if (filter == TextEditFilter.Password)
					return System.Windows.Visibility.Hidden;
				
				return System.Windows.Visibility.Visible;
			}
			else
			{
				if (filter == TextEditFilter.Password)
					return System.Windows.Visibility.Visible;
				
				return System.Windows.Visibility.Hidden;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
