/*
 * Takes 6 off a bound height, which must be a boxed double, without going below zero: 20 gives 14,
 * while 4 comes back unchanged.
 */
using System;
using System.Windows.Data;

namespace SharpLib
{
	public class HeightMinusConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((double)value>=6)
				return (double)value - 6;
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
