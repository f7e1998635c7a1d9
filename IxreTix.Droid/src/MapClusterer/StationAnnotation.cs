/*
 * Places a station marker on a Google map from its MarkerOptions and passes the new marker id,
 * with itself, to OnAdd, which must be set before AddTo. Remove clears the stored marker, so
 * repeated calls are harmless. Two annotations are equal when the hashes of their coordinate text
 * match, whatever their selection or pin data.
 */
using System;
using System.Collections.Generic;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using IxreTix.Models;

namespace IxreTix.Droid.MapClusterer
{
    public class StationAnnotation : IAnnotation
    {
        public bool IsSelected { get; set; }

        // For IAnnotation
        public LatLng Coordinate { get; set; }

        public Action<string, StationAnnotation> OnAdd { get; set; }
        public MarkerOptions MarkerOptions { get; set; }
        public PinData PinData { get; set; }

        private Marker marker;

        public void AddTo(GoogleMap map)
        {
            marker = map.AddMarker(MarkerOptions);
            OnAdd(marker.Id, this);
        }

        public void Remove()
        {
            marker?.Remove();
            marker = null;
        }

        // For Equatable protocol
        public override string ToString()
        {
            return PinData.Station.FormattedCity;
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            string str = $"{Coordinate.Latitude} {Coordinate.Longitude}";
            return str.GetHashCode();
        }
    }
}
