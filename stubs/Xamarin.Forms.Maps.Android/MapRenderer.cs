// Stand-in for Xamarin.Forms.Maps.Android (not to be had here): the map renderer puts a Google map
// (the Play services stand-in) behind a Forms Map, calls OnMapReady once the map is ready and
// moves the camera to the region the Map is moved to; the map view draws the markers and the open
// info window as text, and takes taps and pinches.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Host;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public class MapView : global::Android.Views.ViewGroup
    {
        public MapView(Context context) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();

        const float WindowAbove = 100, Finger = 20;
        readonly List<(Marker Marker, float X, float Y)> drawnMarkers = new List<(Marker, float, float)>();

        // Titled markers (clusters) are drawn as their title, untitled ones (stations) as "pin lat,lon",
        // then the open info window above its marker.
        protected override void OnDraw(Canvas canvas)
        {
            var bounds = Map.Projection.VisibleRegion.LatLngBounds;
            var paint = new Paint();
            drawnMarkers.Clear();
            foreach (var marker in Map.Markers.ToList())
            {
                var position = marker.Options.Position;
                var x = (float)((position.Longitude - bounds.Southwest.Longitude) / (bounds.Northeast.Longitude - bounds.Southwest.Longitude) * canvas.Width);
                var y = (float)((bounds.Northeast.Latitude - position.Latitude) / (bounds.Northeast.Latitude - bounds.Southwest.Latitude) * canvas.Height);
                drawnMarkers.Add((marker, x, y));
                canvas.DrawText(marker.Options.Title ?? string.Format(CultureInfo.InvariantCulture, "pin {0:0.00},{1:0.00}", position.Latitude, position.Longitude), x, y, paint);
            }
            var window = OpenWindow();
            if (window.Marker == null)
                return;
            canvas.Save();
            canvas.Translate(window.X, window.Y - WindowAbove);
            Map.InfoWindow.Draw(canvas);
            canvas.Restore();
        }

        // The marker whose info window is open, where it was drawn; none while no window is open.
        (Marker Marker, float X, float Y) OpenWindow() =>
            Map.InfoWindow == null ? default : drawnMarkers.FirstOrDefault(m => m.Marker == Map.InfoWindowMarker);

        // A tap on the open info window clicks it; one on a marker opens the marker's info window;
        // one elsewhere closes it.
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Up)
                return true;
            var window = OpenWindow();
            var tapped = drawnMarkers.FirstOrDefault(m => Math.Abs(m.X - e.GetX()) < Finger && Math.Abs(m.Y - e.GetY()) < Finger);
            if (window.Marker != null && Math.Abs(window.X - e.GetX()) < Finger && Math.Abs(window.Y - WindowAbove - e.GetY()) < Finger)
                Map.ClickInfoWindow();
            else if (tapped.Marker != null)
                Map.ShowInfoWindow(tapped.Marker);
            else
                Map.CloseInfoWindow();
            return true;
        }

        // Two fingers pinching: the visible region shrinks (scale below 1) or grows around its centre.
        public void Pinch(double scale)
        {
            var bounds = Map.Projection.VisibleRegion.LatLngBounds;
            var latitude = (bounds.Southwest.Latitude + bounds.Northeast.Latitude) / 2;
            var longitude = (bounds.Southwest.Longitude + bounds.Northeast.Longitude) / 2;
            var height = (bounds.Northeast.Latitude - bounds.Southwest.Latitude) * scale / 2;
            var width = (bounds.Northeast.Longitude - bounds.Southwest.Longitude) * scale / 2;
            Map.MoveCamera(new LatLngBounds(new LatLng(latitude - height, longitude - width), new LatLng(latitude + height, longitude + width)));
        }
    }

    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(new MapView(Context));
            // The map is handed over asynchronously, as getMapAsync does.
            AndroidSystem.Post(() =>
            {
                NativeMap = Control.Map;
                OnMapReady(NativeMap);
                MoveToRegion();
            });
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(Map.VisibleRegion))
                MoveToRegion();
        }

        void MoveToRegion()
        {
            var span = Element?.VisibleRegion;
            if (span == null || NativeMap == null)
                return;
            var center = span.Center;
            NativeMap.MoveCamera(new LatLngBounds(
                new LatLng(center.Latitude - span.LatitudeDegrees / 2, center.Longitude - span.LongitudeDegrees / 2),
                new LatLng(center.Latitude + span.LatitudeDegrees / 2, center.Longitude + span.LongitudeDegrees / 2)));
        }
    }
}
