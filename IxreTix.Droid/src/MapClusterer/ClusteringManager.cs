using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using ObtaRen.Utils;

namespace IxreTix.Droid.MapClusterer
{
    /// <summary>
    /// Groups annotations into clusters by fixed grid cells and syncs the map with the result.
    /// oldAnnotations mirrors what has been sent to the map and is guarded by lockObject.
    /// </summary>
    public class ClusteringManager
    {
        private readonly List<IAnnotation> oldAnnotations = new List<IAnnotation>();
        private readonly object lockObject = new object();

        private QuadTree tree = null;

        public ClusteringManager(List<IAnnotation> annotations)
        {
            AddAnnotations(annotations);
        }

        // Add annotations to the clusteringManager
        public void AddAnnotations(List<IAnnotation> annotations)
        {
            // The tree is created once, so later calls add to the same tree.
            if (tree == null)
            {
                tree = new QuadTree();
            }

            foreach (var annotation in annotations)
            {
                tree.InsertAnnotation(annotation);
            }
        }

        // Figure out the cells based on the current map region
        public List<BoundingBox> CalculateGrid(VisibleRegion region)
        {
            var grid = new List<BoundingBox>();

            // Calculate the minimum and maximum latitudes and longitudes in the region
            var minLongitude = region.LatLngBounds.Southwest.Longitude;
            var minLatitude = region.LatLngBounds.Southwest.Latitude;
            var maxLongitude = region.LatLngBounds.Northeast.Longitude;
            var maxLatitude = region.LatLngBounds.Northeast.Latitude;

            // If the minLongitude is greater than the maxLongitude, that means that the longitudes wrapped around the international dateline
            // Keep the bounding box contiguous by adjusting the max longigude
            if (maxLongitude < minLongitude)
            {
                // Example: southwest 170 and northeast -170 become 170..190, a span of 20 degrees.
                maxLongitude = maxLongitude + 360;
            }

            // A section is the width or height of the grid when it is divided into 9x9
            var longitudeSection = Math.Abs(maxLongitude - minLongitude) / 9;
            // Latitude reuses the longitude step so that cells are square in degrees. The number
            // of rows follows the latitude span.
            var latitudeSection = longitudeSection;

            // Round the boundaries out to the nearest section so that all annotations will fit into one of the grid sections
            minLongitude = Math.Floor(minLongitude / longitudeSection) * longitudeSection;
            maxLongitude = Math.Ceiling(maxLongitude / longitudeSection) * longitudeSection;
            minLatitude = Math.Floor(minLatitude / latitudeSection) * latitudeSection;
            maxLatitude = Math.Ceiling(maxLatitude / latitudeSection) * latitudeSection;

            // Starting from the minimum, calculate bounding boxes containing 
            // each possible grid section until we hit the maximum
            for (var lon = minLongitude; lon <= maxLongitude; lon += longitudeSection)
            {
                for (var lat = minLatitude; lat <= maxLatitude; lat += latitudeSection)
                {
                    // Account for the international dateline, bounding box boundaries 
                    // must not have a minimum longitude > 180
                    var geogLon = lon > 180 ? lon - 360 : lon;

                    // Add the current bounding box to our grid
                    grid.Add(new BoundingBox
                    {
                        minLatitude = lat,
                        maxLatitude = lat + latitudeSection,
                        minLongitude = geogLon,
                        maxLongitude = geogLon + longitudeSection
                    });
                }
            }

            // You should now have a complete list of bounding boxes for each grid section
            return grid;
        }

        /// <summary>
        /// Per cell, selected stations always pass through unclustered. Two or more other
        /// annotations collapse into one cluster at their average position, unless the zoom level
        /// is 13 or more.
        /// </summary>
        public List<IAnnotation> ClusteredAnnotationsWithinMapRect(List<BoundingBox> grid, VisibleRegion region, float mapWidth)
        {
            var clusteredAnnotations = new List<IAnnotation>();
            double zoomLevel = GetZoomLevel(region, mapWidth);

            // Cycle through each grid section
            foreach (var box in grid)
            {
                var totalLatitude = 0.0;
                var totalLongitude = 0.0;
                var annotations = new List<IAnnotation>();

                // Retrieve all annotations from the tree within the bounding box
                tree.EnumerateAnnotationsInBox(box, annotation =>
                {
                    // Selected pins are excluded from the totals and the count, so they never get
                    // merged.
                    if (annotation is StationAnnotation pin && pin.IsSelected)
                    {
                        clusteredAnnotations.Add(annotation);
                    }
                    else
                    {
                        totalLatitude += annotation.Coordinate.Latitude;
                        totalLongitude += annotation.Coordinate.Longitude;
                        annotations.Add(annotation);
                    }
                });

                var annotationCount = annotations.Count;
                // Check if clustering needs to occur for the current grid section
                if (annotationCount == 1 || zoomLevel >= 13)
                {
                    // No clustering required
                    clusteredAnnotations.AddRange(annotations);
                }
                else if (annotationCount > 1)
                {
                    // Plain mean of coordinates. Example: stations at latitude 50 and 52 give a
                    // cluster at 51.
                    var latitude = totalLatitude / annotationCount;
                    var longitude = totalLongitude / annotationCount;
                    var coordinate = new LatLng(latitude, longitude);

                    clusteredAnnotations.Add(new AnnotationCluster(coordinate)
                    {
                        Annotations = annotations
                    });
                }
            }

            return clusteredAnnotations;
        }

        // Display the annotations on the map
        public void DisplayAnnotations(List<IAnnotation> annotations, GoogleMap map)
        {
            List<IAnnotation> toKeep; // Clusters that match, no need to redraw
            List<IAnnotation> after;
            List<IAnnotation> toAdd; // Clusters we need to add to the map
            List<IAnnotation> toRemove; // The algorithm said these clusters can be removed

            // The diff and the update of oldAnnotations run as one step across concurrent callers.
            // The map work happens later on the main thread, outside the lock.
            lock (lockObject)
            {
                var before = new List<IAnnotation>(oldAnnotations);
                after = new List<IAnnotation>(annotations);

                toKeep = new List<IAnnotation>(before);
                // Set intersection to get the set to keep
                toKeep = Utils.Intersect<IAnnotation>(toKeep, after);

                // Clusters to add = the set of newly calculated clusters,
                // minus the set of clusters we are keeping from the last iteration
                toAdd = new List<IAnnotation>(after);
                toAdd.RemoveAll(obj => toKeep.Contains(obj));

                // Clusters to remove = the set of clusters from the last iteration, minus the new set
                toRemove = new List<IAnnotation>(before);
                toRemove.RemoveAll(obj => after.Contains(obj));

                // oldAnnotations is updated now, before the posted drawing runs, so the next call
                // diffs against the intended state.
                foreach (var annotation in toAdd)
                {
                    oldAnnotations.Add(annotation);
                }

                foreach (var annotation in toRemove)
                {
                    oldAnnotations.Remove(annotation);
                }

                // GoogleMap may only be touched on the main thread, hence the post to the main
                // looper.
                var handler = new Handler(Looper.MainLooper);
                handler.Post(() =>
                {
                    foreach (var annotation in toAdd)
                    {
                        // Returning here ends the whole callback, which also skips the removal
                        // loop below.
                        if (map == null || map.Handle == IntPtr.Zero)
                        {
                            Logger.Info($"Warning: map disposed when adding annotations!");
                            return;
                        }

                        annotation.AddTo(map);
                    }

                    foreach (var annotation in toRemove)
                    {
                        annotation.Remove();
                    }
                });
            }
        }

        // Calculate the zoom level of the map via the current longitude delta,
        // This algorithm does seem to work reliably, however, it it is known that the following  
        // algorithm tends to produce unreliable results when the map view is  
        // within 200-300 meters in diameter
        private double GetZoomLevel(VisibleRegion region, double mapWidth)
        {
            // Computes log2(mapWidth * 360 / angle / 256); 0.693 approximates ln 2. Example: width
            // 1024 with a 22.5 degree span gives 64, which is zoom 6.
            var tileSize = 256f;

            var minLongitude = region.LatLngBounds.Southwest.Longitude;
            var maxLongitude = region.LatLngBounds.Northeast.Longitude;

            var angle = maxLongitude - minLongitude;
            // The span wraps across the dateline the same way as in CalculateGrid.
            if (angle < 0)
            {
                angle += 360;
            }

            return Math.Log(mapWidth * 360 / angle / tileSize) / 0.693f;
        }
    }

    // Structure representing a specific grid section 
    public struct BoundingBox
    {
        /// <summary>
        /// Degrees. minLongitude stays at or below 180, but maxLongitude may go past it.
        /// </summary>
        public double minLatitude;
        public double minLongitude;
        public double maxLatitude;
        public double maxLongitude;

        public override string ToString()
        {
            return $"({minLatitude:F5}, {minLongitude:F5}, {maxLatitude:F5}, {maxLongitude:F5})";
        }
    }
}
