/*
 * Dark-themed variant of the large widget. It supplies its own layout, a light grey text colour
 * and an air-quality text colour, and the LargeWidget base does the drawing.
 */
using Android.App;
using Android.Graphics;
using IxreTix.Helpers;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.Widget
{
    [BroadcastReceiver(Label = "@string/DarkLargeWidgetTitle")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/dark_large_widget_provider")]
    public class DarkLargeWidget : LargeWidget
    {
        protected override int GetLayoutId()
        {
            return Resource.Layout.DarkLargeWidget;
        }

        protected override Color TextColor()
        {
            return new Color(234, 234, 234);
        }

        protected override Color AirQualityTextColor(int? index)
        {
            return FixYellow(ColorHelper.ColorForAirQuality(index));
        }

        // Converts a Forms colour to an Android one, swapping the shared yellow for a fixed RGB
        // (252, 200, 47) and passing every other colour through.
        private Color FixYellow(Xamarin.Forms.Color color)
        {
            if (color == ColorHelper.Yellow)
            {
                return new Color(252, 200, 47);
            }

            return color.ToAndroid();
        }
    }
}
