/*
 * Fills the older large widget with up to six sensor rows, the station's air-quality label, its
 * time and name, then fits the layout to the widget height. It works on the remoteViews and
 * currentContext that the SmogWidgetProvider base sets before calling DisplayData, and it supplies
 * that base's error and view-id hooks. Colours from the shared helper pass through FixColor, which
 * swaps yellow and dark red for fixed Android shades.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Common;
using IxreTix.Helpers;
using IxreTix.Models;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.Widget
{
    [BroadcastReceiver(Label = "@string/OldLargeWidgetTitle")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/old_large_widget_provider")]
    public class OldLargeWidget : SmogWidgetProvider
    {
        protected override int GetViewId()
        {
            return Resource.Id.WidgetLarge;
        }

        protected override int GetLayoutId()
        {
            return Resource.Layout.OldLargeWidget;
        }

        protected override void DisplayData(Common.Models.StationAllData stationData, int height)
        {
            // Missing data switches to the error panel and leaves the list as it is.
            if (stationData?.Data == null)
            {
                ShowError();
                return;
            }

            // The list is rebuilt on every call, so earlier rows must be removed first or they
            // would pile up.
            HideAll();
            var counter = 0;

            foreach (var sensor in stationData.Data.Take(6))
            {
                // A sensor without a positive norm gets a fixed dark grey, because no norm-based
                // colour applies; any other sensor is coloured by its value against its norm.
                var valueColor = sensor.Norm == null || sensor.Norm <= 0
                    ? new Color(49, 49, 49)
                    : FixColor(IxreTix.Helpers.ColorHelper.SensorToColor(sensor.Name, sensor.Value, sensor.Norm));

                var layout = new RemoteViews(currentContext.PackageName, Resource.Layout.LargeWidgetListRow);
                layout.SetTextViewText(Resource.Id.WidgetName, sensor.Name);
                layout.SetTextViewText(Resource.Id.WidgetValue, TextHelpers.GetValueString(sensor));
                layout.SetTextColor(Resource.Id.WidgetValue, valueColor);

                var space = new RemoteViews(currentContext.PackageName, Resource.Layout.LargeWidgetSpace);

                // Each row is preceded by a spacer, and one trailing spacer follows the loop, so
                // three sensors give seven children: spacer, row, spacer, row, spacer, row,
                // spacer.
                this.remoteViews.AddView(Resource.Id.WidgetLargeList, space);
                this.remoteViews.AddView(Resource.Id.WidgetLargeList, layout);
                counter++;
            }

            if (stationData.Data.Count > 0)
            {
                var space = new RemoteViews(currentContext.PackageName, Resource.Layout.LargeWidgetSpace);
                this.remoteViews.AddView(Resource.Id.WidgetLargeList, space);
            }

            // The label is upper-cased except when its colour is the shared yellow.
            remoteViews.SetTextViewText(Resource.Id.WidgetLargeAirQuality,
                ColorHelper.ColorForAirQuality(stationData.CurrentAirQualityIndex()) == ColorHelper.Yellow ? stationData.CurrentAirQuality() : stationData.CurrentAirQuality()?.ToUpper());
            remoteViews.SetTextColor(Resource.Id.WidgetLargeAirQuality,
                FixColor(ColorHelper.ColorForAirQuality(stationData.CurrentAirQualityIndex())));

            remoteViews.SetTextViewText(Resource.Id.WidgetLargeHour, stationData.Timestamp.ToDayWithHour());
            remoteViews.SetTextViewText(Resource.Id.WidgetLargeCity, stationData.StationName);

            SetUpSize(height);
        }

        protected override void ShowError(string message = null)
        {
            message = message ?? "Nie udało się wczytać danych :-(";
            remoteViews.SetTextViewText(Resource.Id.WidgetLargeMessage, message);
            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeError, ViewStates.Visible);
            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeOriginalViewGroup, ViewStates.Gone);
        }

        protected override void HideError()
        {
            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeError, ViewStates.Gone);
            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeOriginalViewGroup, ViewStates.Visible);
        }

        private Color FixColor(Xamarin.Forms.Color color)
        {
            if (color == ColorHelper.Yellow)
            {
                return new Color(252, 200, 47);
            }

            if (color == ColorHelper.DarkRed)
            {
                return new Color(204, 0, 0);
            }

            return color.ToAndroid();
        }

        private void HideAll()
        {
            remoteViews.RemoveAllViews(Resource.Id.WidgetLargeList);
        }

        private void SetUpSize(int height)
        {
            // Heights under 10 leave visibility and padding as they are.
            if (height < 10)
            {
                return;
            }

            var fullHeight = 92;
            var minHeight = 110d;
            // Air quality and city are shown only from 92 up, and visibility is set on every call,
            // so growing the widget again restores them.
            var visibility = height >= fullHeight ? ViewStates.Visible : ViewStates.Gone;

            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeAirQuality, visibility);
            remoteViews.SetViewVisibility(Resource.Id.WidgetLargeCity, visibility);

            // Vertical padding is half of the height above 110, clamped at zero, then converted to
            // pixels: 150 gives 20 on top and bottom, while 100 gives 0.
            var padding = DpToPx((int)Math.Max(0, (height - minHeight) / 2));
            remoteViews.SetViewPadding(GetViewId(), 0, padding, 0, padding);
        }
    }
}
