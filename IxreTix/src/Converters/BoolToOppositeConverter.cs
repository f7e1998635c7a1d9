/*
 * Negates a bool in both directions; anything that is not a boxed true, null included, becomes
 * true, so a two-way binding also works.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxreTix.Converters
{
    public class BoolToOppositeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is true);
        }
    }
}
