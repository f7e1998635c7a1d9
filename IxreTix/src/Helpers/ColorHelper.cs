/*
 * Turns a sensor reading into a display color: the reading becomes a 0–5 quality index under the
 * index scheme chosen in settings, and that index picks one of seven fixed colors. The settings
 * service is resolved once from the current App's container, with a file-system-backed fallback.
 */
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Forms;
using IxreTix.Models;
using Common.AirQuality;
using DryIoc;
using ObtaRen.Utils;

namespace IxreTix.Helpers
{
    public static class ColorHelper
    {
        public static readonly Color DarkGreen = Color.FromRgb(0, 187, 0);
        public static readonly Color Green = Color.FromRgb(118, 217, 20);
        public static readonly Color Yellow = Color.FromRgb(255, 214, 10);
        public static readonly Color Orange = Color.FromRgb(255, 159, 10);
        public static readonly Color Red = Color.FromRgb(255, 69, 58);
        public static readonly Color DarkRed = Color.FromRgb(222, 13, 45);
        public static readonly Color Gray = Color.FromRgb(142, 142, 147);

        /// <summary>
        /// Set once at type initialization, so a fallback created then stays for the rest of the
        /// run.
        /// </summary>
        public static ISettingsService settingsService =  CreateSettingsService();

        public static Color SensorToColor(string sensor, double value, double? norm)
        {
            return ColorForAirQuality(SensorToQualityIndex(sensor, value, norm));
        }

        public static int SensorToQualityIndex(string sensor, double value, double? norm)
        {
            // EU is the default when nothing is stored; every scheme except DailyAirQuality
            // ignores the norm and uses the sensor name.
            if (settingsService.GetSetting(SettingsKey.AirQualityIndexKey, AirQualityIndex.EU) == AirQualityIndex.DailyAirQuality)
            {
                return IxreTixAirQuality.IndexFor(value, norm);
            }
            else
            {
                return EUAirQuality.IndexFor(sensor, value);
            }
        }

        public static Color ColorForAirQuality(int? airQuality)
        {
            // A null index fails every comparison and falls through to Gray, as does an
            // out-of-range value such as 6.
            if (airQuality == 0)
                return ColorHelper.DarkGreen;
            else if (airQuality == 1)
                return ColorHelper.Green;
            else if (airQuality == 2)
                return ColorHelper.Yellow;
            else if (airQuality == 3)
                return ColorHelper.Orange;
            else if (airQuality == 4)
                return ColorHelper.Red;
            else if (airQuality == 5)
                return ColorHelper.DarkRed;
            else
                return ColorHelper.Gray;
        }

        private static ISettingsService CreateSettingsService()
        {
            // Yields null when there is no current App or no container, which selects the fallback
            // below.
            ISettingsService service = (ISettingsService) (Application.Current as App)?.Container?.Resolve(typeof(ISettingsService));
            if (service == null)
            {
                service = new SettingsService(new FileSystem());
            }
            return service;
        }
    }
}
