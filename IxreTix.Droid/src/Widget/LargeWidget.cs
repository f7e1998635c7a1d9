/*
 * Fills a large home-screen widget with up to six sensor tiles plus the overall air-quality text,
 * a timestamp and the station name, through the inherited remoteViews and currentContext. On each
 * update, any tiles already in mainLayout are removed before new spacer-and-tile pairs are
 * appended. The widget height then decides whether the station name row is shown and how much
 * vertical padding centres the content. Missing data switches the widget to its error layout
 * instead.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Common;
using IxreTix.Models;

namespace IxreTix.Droid.Widget
{
    [BroadcastReceiver(Label = "@string/LargeWidgetTitle")]
    [IntentFilter(new[] {"android.appwidget.action.APPWIDGET_UPDATE"})]
    [MetaData("android.appwidget.provider", Resource = "@xml/large_widget_provider")]
    public class LargeWidget : SmogWidgetProvider
    {
        protected override int GetViewId()
        {
            return Resource.Id.largeWidgetRootLayout;
        }
        
        protected override int GetLayoutId()
        {
            return Resource.Layout.LargeAppwidget;
        }

        // Data that is null or missing shows the error layout and leaves the tile list untouched.
        protected override void DisplayData(Common.Models.StationAllData stationData, int height)
        {
            if (stationData?.Data == null)
            {
                ShowError();
                return;
            }
            
            // Clearing first keeps repeated updates from stacking new tiles onto old ones.
            HideAll();
            
            var counter = 0;
            // A spacer goes before each tile, and one more follows the last tile, so n tiles get n
            // + 1 spacers; sensors beyond the sixth are not shown.
            foreach (var sensor in stationData.Data.Take(6))
            {
                var layout = new RemoteViews(currentContext.PackageName, Resource.Layout.WidgetItemLarge);
                layout.SetTextColor(Resource.Id.name, TextColor());
                layout.SetTextViewText(Resource.Id.name, sensor.Name);
                layout.SetTextViewText(Resource.Id.value, TextHelpers.GetValueString(sensor));
                layout.SetImageViewResource(Resource.Id.background, GetBackgroundForValue(sensor));

                var space = new RemoteViews(currentContext.PackageName, Resource.Layout.WidgetItemLargeSpace);
                remoteViews.AddView(Resource.Id.mainLayout, space);
                remoteViews.AddView (Resource.Id.mainLayout, layout);
                counter++;
            }

            if (stationData.Data.Count > 0)
            {
                var space = new RemoteViews(currentContext.PackageName, Resource.Layout.WidgetItemLargeSpace);
                remoteViews.AddView(Resource.Id.mainLayout, space);
            }

            remoteViews.SetTextViewText(Resource.Id.aqIndex, stationData.CurrentAirQuality());
            remoteViews.SetTextColor(Resource.Id.aqIndex, AirQualityTextColor(stationData.CurrentAirQualityIndex()));
            remoteViews.SetTextViewText(Resource.Id.date, stationData.Timestamp.ToDayWithHour());
            remoteViews.SetTextViewText(Resource.Id.stationName, stationData.StationName);
            
            SetUpSize(height);
        }

        // A null message falls back to the default "could not load" text; the error and data
        // layouts are toggled as a pair, and HideError reverses that toggle.
        protected override void ShowError(string message = null)
        {
            message = message ?? IxreTix.Resources.Strings.CouldNotLoadData;
            remoteViews.SetTextViewText(Resource.Id.errorText, message);
            remoteViews.SetViewVisibility(Resource.Id.errorLayout, ViewStates.Visible);
            remoteViews.SetViewVisibility(Resource.Id.dataLayout, ViewStates.Gone);
        }

        protected override void HideError()
        {
            remoteViews.SetViewVisibility(Resource.Id.errorLayout, ViewStates.Gone);
            remoteViews.SetViewVisibility(Resource.Id.dataLayout, ViewStates.Visible);
        }

        protected virtual Color TextColor()
        {
            return new Color(30, 30, 30);
        }

        // Ignores the index and reuses the normal text color; subclasses can override this to
        // color by quality.
        protected virtual Color AirQualityTextColor(int? index)
        {
            return TextColor();
        }

        private void HideAll()
        {
            remoteViews.RemoveAllViews(Resource.Id.mainLayout);
        }

        // Heights below 10 are ignored. At 92 or more the station name row shows. The padding is
        // (height − 110) / 2, floored at 0: a height of 150 gives 20 above and below, passed
        // through DpToPx, while a height of 100 gives no padding.
        private void SetUpSize(int height)
        {
            if (height < 10)
                return;
            
            var minForAQVisible = 92;
            var commonBottomTopMargins = 110;
            var visibility = height >= minForAQVisible ? ViewStates.Visible : ViewStates.Gone;
            remoteViews.SetViewVisibility(Resource.Id.stationNameLayout, visibility);

            var margin = DpToPx((int) Math.Max(0, (height - commonBottomTopMargins) / 2d));
            remoteViews.SetViewPadding(GetViewId(), 0, margin, 0, margin);
        }

        // Maps quality indices 0 to 5 to their drawables; any other index gets the unknown
        // drawable.
        private int GetBackgroundForValue(Common.Models.StationSensorData sensor)
        {
            var index = IxreTix.Helpers.ColorHelper.SensorToQualityIndex(sensor.Name, sensor.Value, sensor.Norm);

            switch (index)
            {
                case 0: // bad
                    return Resource.Drawable.bad;
                case 1: // satisfactory
                    return Resource.Drawable.satisfactory;
                case 2: // acceptable
                    return Resource.Drawable.acceptable;
                case 3: // moderate
                    return Resource.Drawable.moderate;
                case 4: // sufficient
                    return Resource.Drawable.sufficient;
                case 5: // good
                    return Resource.Drawable.good;
                default: // unknown
                    return Resource.Drawable.unknown;
            }
        }
    }
}
