/*
 * Negates a bool in both binding directions, so a view can show while a flag is false.
 */
using System;
using Xamarin.Forms;

namespace VelvaTra
{
	public class InvertBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
			return !(bool)value;
		}
	}
}
