/*
 * Draws a polygon on a Google map as an annotation with a random semi-transparent fill. AddTo must
 * run before Remove, because Remove uses the polygon that AddTo stores. Equality compares hash
 * codes built from the coordinates, so grids with the same corners count as one.
 */
using System;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;

namespace IxreTix.Droid.MapClusterer
{
    public class GridAnnotation : IAnnotation
    {
        public LatLng Coordinate { get; }
        public LatLng[] Coordinates { get; set; }

        private Polygon polygon;
        // One generator for all grids: new ones made within the same tick would repeat a colour.
        private static readonly Random random = new Random();

        public GridAnnotation(LatLng[] coordinates)
        {
            Coordinate = coordinates[0];
            Coordinates = coordinates;
        }

        public void AddTo(GoogleMap map)
        {
            var polygonOption = new PolygonOptions();
            polygonOption.Add(Coordinates);

            polygon = map.AddPolygon(polygonOption);
            polygon.FillColor = new Color(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255), 125);
        }

        public void Remove()
        {
            polygon.Remove();
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            // Each coordinate becomes a "lat lon" pair with five decimals, so points that differ
            // only beyond that print alike and hash alike.
            var str = string.Join(" ", Coordinates.Select(x => $"{x.Latitude:F5} {x.Longitude:F5}"));
            return str.GetHashCode();
        }
    }
}
