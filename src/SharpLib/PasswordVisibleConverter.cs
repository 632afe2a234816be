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
			TextEditFilter value1 = (TextEditFilter)value;
			String parameter1;
			// A missing parameter counts as "0"; a parameter that is not a string throws on the
			// cast.
			if (parameter == null) 
				parameter1 = "0";
			else
				parameter1 = (String)parameter;

			// Any string other than "0" takes the inverted branch. Hidden keeps the element's
			// layout space, unlike Collapsed.
			if (parameter1 == "0")
			{
				if (value1 == TextEditFilter.Password)
					return System.Windows.Visibility.Hidden;
				
				return System.Windows.Visibility.Visible;
			}
			else
			{
				if (value1 == TextEditFilter.Password)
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
