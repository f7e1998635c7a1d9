/*
 * Turns a station into a bool that is true when its current index value is zero or more.
 */
using System;
using System.Globalization;
using Common.Models;
using IxreTix.Models;
using Xamarin.Forms;

namespace IxreTix.Converters
{
    /// <summary>
    /// Station -> whether its level on the chosen index is known.
    /// </summary>
    public class AirQualityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not IAirQuality makes the lifted comparison with null, which gives
            // false; a level of -1 also gives false.
            return (value as IAirQuality)?.CurrentAirQualityIndex() >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
