/*
 * Returns OnTrue for a boxed true and OnFalse for anything else, including false, null and values
 * that are not bools; converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxreTix.Converters
{
    public class BoolToObjectConverter : IValueConverter
    {
        public object OnTrue { get; set; }
        public object OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
