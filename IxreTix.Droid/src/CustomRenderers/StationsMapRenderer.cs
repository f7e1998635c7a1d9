/*
 * Draws a StationsMap's stations on a Google map as small coloured circle markers and groups them
 * through a clustering manager that is rebuilt each time the stations load. OnMapReady turns off
 * the built-in map controls, subscribes to camera changes, loads the stations and asks for
 * location permission. Each camera change waits 300 ms and reclusters only if the visible region
 * has not moved in the meantime. Each annotation carries an OnAdd callback that records a marker
 * id against it in MarkerToStation, which the info-window handlers use to find the station behind
 * a marker. Detaching clears the map, the listeners, that dictionary and the manager.
 */
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using IxreTix.Resources;
using IxreTix.Controls;
using IxreTix.Droid.MapClusterer;
using IxreTix.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Internals;
using Android.Text;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using ObtaRen.Utils;

[assembly: ExportRenderer(typeof(StationsMap), typeof(IxreTix.Droid.CustomRenderers.StationsMapRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class StationsMapRenderer : MapRenderer, GoogleMap.IOnInfoWindowClickListener, GoogleMap.IOnInfoWindowCloseListener
    {
        /// <summary>
        /// Null until LoadAnnotations runs with a ready map, and again after detach; the camera
        /// handler returns early while it is null.
        /// </summary>
        ClusteringManager clusteringManager;

        /// <summary>
        /// Keyed by marker id and filled only through each annotation's OnAdd callback; it is
        /// emptied on detach.
        /// </summary>
        internal readonly Dictionary<string, StationAnnotation> MarkerToStation = new Dictionary<string, StationAnnotation>();
        /// <summary>
        /// Static, so it is shared by every renderer instance for the life of the process. It is
        /// keyed by AirQuality, so stations with the same value share one icon, drawn in the colour
        /// of the first such station seen. For example, two stations with AirQuality 3 call
        /// GetCircle once.
        /// </summary>
        private static readonly Dictionary<int, BitmapDescriptor> pinsCache = new Dictionary<int, BitmapDescriptor>();

        public StationsMapRenderer(Context context) : base(context)
        {
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Null-conditional because NativeMap stays null if the map never became ready.
            this.NativeMap?.Clear();
            this.NativeMap?.SetOnInfoWindowClickListener(null);
            this.NativeMap?.SetOnInfoWindowCloseListener(null);

            if (NativeMap != null)
            {
                // Unsubscribing stops a detached renderer from reclustering on later camera
                // events.
                NativeMap.CameraChange -= NativeMap_RegionChanged;
            }

            MarkerToStation.Clear();
            clusteringManager = null;
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            var uiSettings = map.UiSettings;
            uiSettings.MapToolbarEnabled = false;
            uiSettings.MyLocationButtonEnabled = false;
            uiSettings.ZoomControlsEnabled = false;
            uiSettings.TiltGesturesEnabled = false;
            // Removing before adding keeps a single subscription if OnMapReady runs more than
            // once.
            map.CameraChange -= NativeMap_RegionChanged;
            map.CameraChange += NativeMap_RegionChanged;
            LoadAnnotations();
            RequestUserLocation();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only a change to the Stations property rebuilds the markers; other properties go to
            // the base renderer alone.
            if (e.PropertyName == "Stations")
                LoadAnnotations();
        }

        private void LoadAnnotations()
        {
            var xamarinMap = Element as StationsMap;
            // Before the map is ready there is nothing to draw on; OnMapReady loads the stations then.
            if (xamarinMap == null || NativeMap == null)
                return;

            // Existing markers are wiped so that a reload does not leave stale pins next to the
            // new ones.
            NativeMap.Clear();
            var annotations = new List<IAnnotation>();
            // A null Stations list gives an empty annotation list, so the manager is built with no
            // annotations.
            xamarinMap.Stations?.ForEach(x =>
            {
                // The cache is checked first so each AirQuality value is drawn into a bitmap only
                // once.
                if (!pinsCache.ContainsKey(x.AirQuality))
                {
                    var color = x.Color.ToAndroid();
                    pinsCache[x.AirQuality] = GetCircle(color);
                }

                // An anchor of (0.5, 0.5) centres the circle on the station's coordinate instead
                // of placing its bottom edge there.
                annotations.Add(new StationAnnotation
                {
                    MarkerOptions = new MarkerOptions()
                        .SetPosition(new LatLng(x.Position.Latitude, x.Position.Longitude))
                        .SetIcon(pinsCache[x.AirQuality])
                        .Anchor(0.5f, 0.5f),
                    PinData = x,
                    Coordinate = new LatLng(x.Position.Latitude, x.Position.Longitude),
                    OnAdd = (id, annotation) => MarkerToStation[id] = annotation
                });
            });

            NativeMap.SetInfoWindowAdapter(new MyInfoWindowAdapter(Context, this));
            NativeMap.SetOnInfoWindowClickListener(this);
            NativeMap.SetOnInfoWindowCloseListener(this);

            // The new manager replaces the previous one, and later camera changes cluster with it.
            clusteringManager = new ClusteringManager(annotations);
        }

        /// <summary>
        /// Works as a debounce: async void because it is an event handler, so its own checks guard
        /// against the map going away while it awaits.
        /// </summary>
        private async void NativeMap_RegionChanged(object sender, EventArgs e)
        {
            if (clusteringManager == null)
                return;

            // The region and the width are captured before the delay so they can be compared
            // afterwards.
            var visibleRegion = NativeMap.Projection.VisibleRegion;
            var mapWidth = (float)Element.Bounds.Width; // mapWidth in points, not pixels
            await Task.Delay(300);
            // A zero Handle means the Java map object was released during the delay.
            if (NativeMap == null || NativeMap.Handle == IntPtr.Zero)
            {
                Logger.Info("Warning: map disposed after moving!");
                return; // map disposed
            }

            var currentVisibleRegion = NativeMap.Projection.VisibleRegion;
            // The regions are compared by their string forms. If the user kept panning, this call
            // returns and the handler raised by the newer camera change does the work.
            if (currentVisibleRegion.ToString() != visibleRegion.ToString())
                return; // map moved

            // Clustering runs on a thread-pool thread. The null check is repeated because a detach
            // can clear the manager between the earlier check and this point.
            await Task.Run(() =>
            {
                if (clusteringManager == null)
                    return;

                // calculate grid for displayed region
                var boundingBoxes = clusteringManager?.CalculateGrid(currentVisibleRegion);

                // all annotations that correspond to cluster markers for the current zoom level
                var clusteredAnnotations = clusteringManager?.ClusteredAnnotationsWithinMapRect(boundingBoxes, currentVisibleRegion, mapWidth);

                // prepare markers that will be rendered as cluster marker or as simple annotations
                clusteringManager?.DisplayAnnotations(clusteredAnnotations, NativeMap);
            });
        }

        /// <summary>
        /// The bitmap is 15 dp square in pixels. For example, at density 2 this gives a 30 px
        /// bitmap with a fill circle of radius 15 and a 2 px stroke.
        /// </summary>
        private BitmapDescriptor GetCircle(Android.Graphics.Color color)
        {
            // Scaling by density keeps the marker the same physical size on every screen.
            var density = Context.Resources.DisplayMetrics.Density;
            var size = (int)(15 * density);

            Bitmap.Config conf = Bitmap.Config.Argb8888;
            Bitmap bmp = Bitmap.CreateBitmap(size, size, conf);
            using (var canvas = new Canvas(bmp))
            {
                // The fill uses the station colour at alpha 0.7 × 255, which truncates to 178, so
                // the map shows through slightly.
                var paint = new Paint
                {
                    Dither = true,
                    Color = new Android.Graphics.Color(color.R, color.G, color.B, (byte)(0.7 * 255)),
                    AntiAlias = true
                };
                paint.SetStyle(Paint.Style.Fill);

                // The outline uses the full-opacity colour and is one dp wide.
                var paintStroke = new Paint
                {
                    Dither = true,
                    Color = color,
                    StrokeWidth = 1f * density,
                    AntiAlias = true
                };
                paintStroke.SetStyle(Paint.Style.Stroke);

                canvas.DrawCircle(size / 2f, size / 2f, size / 2f, paint);
                // The stroke circle is inset by half the stroke width so the outer edge of the
                // stroke touches the bitmap edge rather than being clipped. At density 2 its
                // radius is 15 − 1 = 14.
                canvas.DrawCircle(size / 2f, size / 2f, size / 2f - paintStroke.StrokeWidth / 2f, paintStroke);

                // The descriptor is created before the using block disposes the canvas; the bitmap
                // itself is handed to the descriptor.
                return BitmapDescriptorFactory.FromBitmap(bmp);
            }
        }

        /// <summary>
        /// Clicking an info window sets the control's SelectedStation. Markers with no entry in
        /// MarkerToStation, or an Element that is not a StationsMap, are ignored.
        /// </summary>
        public void OnInfoWindowClick(Marker marker)
        {
            if (!MarkerToStation.ContainsKey(marker.Id) || !(Element is StationsMap xamarinMap))
                return;

            var annotation = MarkerToStation[marker.Id];
            xamarinMap.SelectedStation = annotation.PinData.Station;
        }

        public void OnInfoWindowClose(Marker marker)
        {
            if (!MarkerToStation.ContainsKey(marker.Id))
                return;

            // Closing an info window clears the selected flag on the matching annotation only.
            MarkerToStation[marker.Id].IsSelected = false;
        }

        /// <summary>
        /// Runs as fire-and-forget from OnMapReady; any failure from the permission request or the
        /// map access is logged and swallowed.
        /// </summary>
        private async void RequestUserLocation()
        {
            try
            {
                var requestPermissionResults =
                    await PermissionsImplementation.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);

                // Showing the user's location is enabled only when the result contains
                // LocationWhenInUse and that permission is Granted; a missing key means not shown.
                Element.IsShowingUser =
                    requestPermissionResults.ContainsKey(Permission.LocationWhenInUse) &&
                    requestPermissionResults[Permission.LocationWhenInUse] == PermissionStatus.Granted;

                // we are using our custom location button
                NativeMap.UiSettings.MyLocationButtonEnabled = false;
                Logger.Info($"User location on map = {Element.IsShowingUser}");
            }
            catch (Exception e)
            {
                Logger.Error("Error when getting permissions", e);
            }
        }
    }
}
