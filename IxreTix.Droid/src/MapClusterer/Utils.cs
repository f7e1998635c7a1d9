using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;

namespace IxreTix.Droid.MapClusterer
{
    /// <summary>
    /// Bounding-box helpers of the clustering quad tree; boxes are in degrees and hold their min
    /// edges but not their max edges, so a point on a line between grid cells is in one cell only.
    /// </summary>
    public static class Utils
    {
        public static BoundingBox FBBoundingBoxForWorld()
        {
            return new BoundingBox { minLatitude = -90, maxLatitude = 90, minLongitude = -180, maxLongitude = 180 };
        }

        public static bool FBBoundingBoxContainsCoordinate(BoundingBox box, LatLng coordinate)
        {
            return box.minLatitude <= coordinate.Latitude && coordinate.Latitude < box.maxLatitude
                && box.minLongitude <= coordinate.Longitude && coordinate.Longitude < box.maxLongitude;
        }

        public static bool FBBoundingBoxIntersectsBoundingBox(BoundingBox box1, BoundingBox box2)
        {
            return box1.minLatitude <= box2.maxLatitude && box2.minLatitude <= box1.maxLatitude
                && box1.minLongitude <= box2.maxLongitude && box2.minLongitude <= box1.maxLongitude;
        }

        public static List<T> Intersect<T>(List<T> first, List<T> second)
        {
            return first.Where(second.Contains).ToList();
        }
    }
}
