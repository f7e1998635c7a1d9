// Stand-in for Google Play Services maps (Android.Gms.Maps, not to be had here): a map without
// tiles that keeps its markers and polygons, shows the region the camera is moved to and opens the
// info window of a marker the host taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;

namespace Android.Gms.Maps
{
    public class CameraChangeEventArgs : EventArgs
    {
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MapToolbarEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
    }

    public class Projection : Java.Lang.Object
    {
        /// <summary>
        /// The stub starts with a fixed region, latitudes -85 to 85 across all longitudes, and
        /// afterwards holds only what MoveCamera sets; the real Projection works its region out
        /// from the current camera and view.
        /// </summary>
        public VisibleRegion VisibleRegion { get; internal set; } =
            new VisibleRegion(new LatLngBounds(new LatLng(-85, -180), new LatLng(85, 180)));
    }

    public class GoogleMap : Java.Lang.Object
    {
        int lastMarker;
        IInfoWindowAdapter adapter;
        IOnInfoWindowClickListener clickListener;
        IOnInfoWindowCloseListener closeListener;

        public UiSettings UiSettings { get; } = new UiSettings();
        public Projection Projection { get; } = new Projection();
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Polygon> Polygons { get; } = new List<Polygon>();
        public Marker InfoWindowMarker { get; private set; }
        public View InfoWindow { get; private set; }

        public event EventHandler<CameraChangeEventArgs> CameraChange;

        public void Clear()
        {
            Markers.Clear();
            Polygons.Clear();
        }

        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) => clickListener = listener;
        public void SetOnInfoWindowCloseListener(IOnInfoWindowCloseListener listener) => closeListener = listener;
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + lastMarker++, options);
            Markers.Add(marker);
            return marker;
        }

        public Polygon AddPolygon(PolygonOptions options)
        {
            // The options are ignored here, so no outline or colours reach the polygon; the real
            // AddPolygon draws the polygon the options describe.
            var polygon = new Polygon(this);
            Polygons.Add(polygon);
            return polygon;
        }

        // The camera shows the bounds (as the user pans or zooms to them).
        public void MoveCamera(LatLngBounds bounds)
        {
            Projection.VisibleRegion = new VisibleRegion(bounds);
            CameraChange?.Invoke(this, new CameraChangeEventArgs());
        }

        // Tapping a marker opens its info window; tapping the window clicks it; closing it closes.
        public void ShowInfoWindow(Marker marker)
        {
            CloseInfoWindow();
            InfoWindowMarker = marker;
            InfoWindow = adapter?.GetInfoWindow(marker) ?? adapter?.GetInfoContents(marker);
        }

        public void ClickInfoWindow() => clickListener?.OnInfoWindowClick(InfoWindowMarker);

        public void CloseInfoWindow()
        {
            if (InfoWindowMarker != null)
                closeListener?.OnInfoWindowClose(InfoWindowMarker);
            InfoWindowMarker = null;
            InfoWindow = null;
        }

        internal void Remove(Java.Lang.Object item)
        {
            if (item is Marker marker)
                Markers.Remove(marker);
            else
                Polygons.Remove((Polygon)item);
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public interface IOnInfoWindowClickListener
        {
            void OnInfoWindowClick(Marker marker);
        }

        public interface IOnInfoWindowCloseListener
        {
            void OnInfoWindowClose(Marker marker);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Both values are stored as given; the real LatLng clamps latitude to -90..90 and brings
        /// longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "lat/lng: ({0},{1})", Latitude, Longitude);
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public override string ToString() => $"LatLngBounds{{southwest={Southwest}, northeast={Northeast}}}";
    }

    public class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLngBounds latLngBounds)
        {
            LatLngBounds = latLngBounds;
        }

        public LatLngBounds LatLngBounds { get; }

        public override string ToString() => $"VisibleRegion{{latLngBounds={LatLngBounds}}}";
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public string Title { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        /// <summary>
        /// Ignores both values and returns the options unchanged; the real Anchor sets the point of
        /// the icon that sits on the position.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        readonly Maps.GoogleMap map;

        internal Marker(Maps.GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Options = options;
        }

        public string Id { get; }
        public MarkerOptions Options { get; }

        public void Remove() => map.Remove(this);
    }

    public class PolygonOptions : Java.Lang.Object
    {
        /// <summary>
        /// Drops the points; the real Add appends them to the polygon's outline.
        /// </summary>
        public PolygonOptions Add(params LatLng[] points) => this;
    }

    public class Polygon : Java.Lang.Object
    {
        readonly Maps.GoogleMap map;

        internal Polygon(Maps.GoogleMap map)
        {
            this.map = map;
        }

        public int FillColor { get; set; }

        public void Remove() => map.Remove(this);
    }
}
