// Stand-in for Xamarin.Forms.Maps.Android (not to be had here): the map renderer puts a Google map
// (the Play services stand-in) behind a Forms Map, calls OnMapReady once the map is ready and
// moves the camera to the region the Map is moved to.
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Host;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public class MapView : global::Android.Views.ViewGroup
    {
        public MapView(Context context) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();

        // Untitled markers are drawn as dots, titled ones as their title, then the open info window.
        protected override void OnDraw(Canvas canvas)
        {
            var bounds = Map.Projection.VisibleRegion.LatLngBounds;
            var paint = new Paint();
            foreach (var marker in Map.Markers.ToList())
            {
                var position = marker.Options.Position;
                var x = (float)((position.Longitude - bounds.Southwest.Longitude) / (bounds.Northeast.Longitude - bounds.Southwest.Longitude) * canvas.Width);
                var y = (float)((bounds.Northeast.Latitude - position.Latitude) / (bounds.Northeast.Latitude - bounds.Southwest.Latitude) * canvas.Height);
                if (marker.Options.Title == null)
                    canvas.DrawCircle(x, y, 10, paint);
                else
                    canvas.DrawText(marker.Options.Title, x, y, paint);
            }
            Map.InfoWindow?.Draw(canvas);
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
