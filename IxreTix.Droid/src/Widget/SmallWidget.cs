/*
 * Draws the small widget around the single worst sensor, the one whose value is the highest
 * multiple of its norm, on a background picked from the current air-quality index. It writes only
 * into the base class's remoteViews. DisplayData runs its steps in order: text colours,
 * background, texts, address visibility, then height-based sizing, which may hide the city and
 * address again. ShowError and HideError toggle the error panel and the hour.
 */
using System;
using System.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Common;
using Common.Models;
using IxreTix.Models;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.Widget
{
    [BroadcastReceiver(Label = "@string/SmallWidgetTitle")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/small_widget_provider")]
    public class SmallWidget : SmogWidgetProvider
    {
        protected override int GetViewId()
        {
            return Resource.Id.WidgetSmallLayout;
        }

        protected override int GetLayoutId()
        {
            return Resource.Layout.SmallWidget;
        }

        protected override void DisplayData(StationAllData stationData, int height)
        {
            // Only sensors with a norm are ranked. For PM10 at 75 with norm 50 (1.5) and PM2.5 at
            // 30 with norm 25 (1.2), PM10 wins. When there is no data or no sensor with a norm,
            // the widget falls through to the error view.
            var worstSensor = stationData?.Data?.Where(x => x.Norm.HasValue).OrderByDescending(x => x.Value / x.Norm.Value).FirstOrDefault();
            if (worstSensor == null)
            {
                ShowError();
                return;
            }

            FixTextColor(stationData.CurrentAirQualityIndex());
            remoteViews.SetImageViewResource(Resource.Id.WidgetSmallIcon, GetBackgroundDrawable(stationData.CurrentAirQualityIndex()));
            // The city falls back to the station name when no station details are stored.
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallCity, stationData.Station?.FormattedCity ?? stationData.StationName);
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallAddress, stationData.Station?.Street);
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallAirQuality, stationData.CurrentAirQuality()?.ToUpper());
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallGas, worstSensor.Name + " - " + TextHelpers.GetValueString(worstSensor));
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallHour, stationData.Timestamp.ToHour());
            // An empty or missing street hides the address row instead of leaving a blank line.
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallAddress, string.IsNullOrEmpty(stationData.Station?.Street) ? ViewStates.Gone : ViewStates.Visible);

            SetUpSize(height);
        }

        protected override void ShowError(string message = null)
        {
            message = message ?? Resources.Strings.CouldNotLoadData;
            // The error state resets the icon and the city error colour to white and the
            // background to dark grey, undoing what FixTextColor may have set.
            remoteViews.SetImageViewResource(Resource.Id.WidgetSmallIconError, Resource.Drawable.round_error_24);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallCityError, Color.White);
            remoteViews.SetImageViewResource(Resource.Id.WidgetSmallIcon, Resource.Drawable.darkgrey);
            remoteViews.SetTextViewText(Resource.Id.WidgetSmallMessage, message);
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallError, ViewStates.Visible);
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallOriginalViewGroup, ViewStates.Gone);
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallHour, ViewStates.Gone);
        }

        protected override void HideError()
        {
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallError, ViewStates.Gone);
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallOriginalViewGroup, ViewStates.Visible);
            remoteViews.SetViewVisibility(Resource.Id.WidgetSmallHour, ViewStates.Visible);
        }


        private void FixTextColor(int? airQualityIndex)
        {
            // Index 2 maps to the yellow background, so only that index gets black text and the
            // black error icon; every other index, including null, gets white.
            var textColor = airQualityIndex == 2 ? Color.Black : Color.White;
            var airDrawable = airQualityIndex == 2 ? Resource.Drawable.round_error_24_black : Resource.Drawable.round_error_24;

            remoteViews.SetImageViewResource(Resource.Id.WidgetSmallIconError, airDrawable);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallCityError, textColor);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallCity, textColor);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallAddress, textColor);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallAirQuality, textColor);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallGas, textColor);
            remoteViews.SetTextColor(Resource.Id.WidgetSmallHour, textColor);
        }

        private void SetUpSize(int height)
        {
            if (height < 10)
            {
                return;
            }

            var fullHeight = 92;
            var minHeight = 120d;

            // At 92 or more only the city is shown again; the address keeps the visibility
            // DisplayData gave it.
            if (height >= fullHeight)
            {
                remoteViews.SetViewVisibility(Resource.Id.WidgetSmallCity, ViewStates.Visible);
            }
            else
            {
                remoteViews.SetViewVisibility(Resource.Id.WidgetSmallCity, ViewStates.Gone);
                remoteViews.SetViewVisibility(Resource.Id.WidgetSmallAddress, ViewStates.Gone);
            }

            // Padding uses 120 as the base height: 160 gives 20 on top and bottom, and anything up
            // to 120 gives 0.
            var padding = DpToPx((int)Math.Max(0, (height - minHeight) / 2));
            remoteViews.SetViewPadding(GetViewId(), 0, padding, 0, padding);
        }

        private static int GetBackgroundDrawable(int? airQuality)
        {
            // Indices 0 to 5 pick backgrounds from light blue to dark red; null or any other value
            // gets dark grey.
            switch (airQuality)
            {
                case 0:
                    return Resource.Drawable.lightblue;
                case 1:
                    return Resource.Drawable.green;
                case 2:
                    return Resource.Drawable.yellow;
                case 3:
                    return Resource.Drawable.orange;
                case 4:
                    return Resource.Drawable.red;
                case 5:
                    return Resource.Drawable.darkRed;
                default:
                    return Resource.Drawable.darkgrey;
            }
        }
    }
}
