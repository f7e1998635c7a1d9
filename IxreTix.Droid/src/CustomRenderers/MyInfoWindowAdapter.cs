/*
 * Supplies Google Maps info-window content for station markers. It looks up the marker id in the
 * renderer's MarkerToStation map and marks that entry selected. It then inflates the CustomMapInfo
 * layout and fills it with the air-quality value (coloured by its index), city, station name,
 * timestamp and sensors. GetInfoWindow returns null, so the map keeps its default window frame and
 * asks GetInfoContents for the inside.
 */
using System;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Common;
using IxreTix.Droid.CustomRenderers;
using IxreTix.Helpers;
using IxreTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace IxreTix.Droid.CustomRenderers
{
    class MyInfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        readonly StationsMapRenderer renderer;
        readonly Context            context;

        public MyInfoWindowAdapter(Context context, StationsMapRenderer renderer)
        {
            this.context = context;
            this.renderer = renderer;
        }

        public View GetInfoContents(Marker marker)
        {
            // A marker with no station entry yields null, and the map shows its default contents.
            if (!renderer.MarkerToStation.ContainsKey(marker.Id))
            {
                return null;
            }
            // Requesting contents has the side effect of flagging the station as selected.
            renderer.MarkerToStation[marker.Id].IsSelected = true;

            // With a null root the layout is inflated on its own; the map hosts the returned view.
            View view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.CustomMapInfo, null);
            var station = renderer.MarkerToStation[marker.Id].PinData.Station;

            var city = station.FormattedCity;

            // The colour is derived from the numeric index, while the displayed text comes from
            // CurrentAirQuality.
            view.FindViewById<TextView>(Resource.Id.AQVal).SetText(station.CurrentAirQuality(), TextView.BufferType.Editable);
            view.FindViewById<TextView>(Resource.Id.AQVal)
                .SetTextColor(ColorHelper.ColorForAirQuality(station.CurrentAirQualityIndex()).ToAndroid());
            view.FindViewById<TextView>(Resource.Id.City).SetText(city, TextView.BufferType.Editable);
            view.FindViewById<TextView>(Resource.Id.Address).SetText(station.Name, TextView.BufferType.Editable);
            view.FindViewById<TextView>(Resource.Id.Time).SetText(station.Timestamp.ToDayWithHour(), TextView.BufferType.Editable);
            view.FindViewById<TextView>(Resource.Id.Sensors).SetText(station.SensorsList, TextView.BufferType.Editable);

            return view;
        }

        public View GetInfoWindow(Marker marker)
        {
            // Null keeps the map's standard window frame and background around the view from
            // GetInfoContents.
            return null;
        }
    }
}
