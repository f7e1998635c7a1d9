/*
 * Binding converter from an IAirQuality to the colour ColorHelper gives for its level on the index
 * chosen in settings. Any value that is not an IAirQuality hands ColorHelper null, and converting
 * back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Common.Models;
using IxreTix.Helpers;
using IxreTix.Models;
using Xamarin.Forms;

namespace IxreTix.Converters
{
    /// <summary>
    /// Station -> colour of its level on the chosen index.
    /// </summary>
    public class AirQualityToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorHelper.ColorForAirQuality((value as IAirQuality)?.CurrentAirQualityIndex());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
