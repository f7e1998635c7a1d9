/*
 * Computes great-circle distances between coordinates given in degrees and shifts a point by
 * kilometre offsets; a distance is first worked out in miles and then scaled by the chosen
 * UnitOfLength.
 */
using System;

namespace ObtaRen.Utils
{
	public static class CoordinatesDistanceExtensions
	{
		public static double DistanceTo (this Coordinates baseCoordinates, Coordinates targetCoordinates)
		{
			return DistanceTo (baseCoordinates, targetCoordinates, UnitOfLength.Kilometers);
		}

		public static double DistanceTo (this Coordinates baseCoordinates, Coordinates targetCoordinates, UnitOfLength unitOfLength)
		{
			double lat1 = (Math.PI * baseCoordinates.Latitude) / 180;
			double lat2 = (Math.PI * targetCoordinates.Latitude) / 180;
			double longitudeDifference = baseCoordinates.Longitude - targetCoordinates.Longitude;
			double theta = (Math.PI * longitudeDifference) / 180;

			// Rounding can push this just past 1 for identical or very close points (or past -1 for
			// opposite ones), so it is clamped before Acos, which would return NaN.
			double dist = Math.Sin (lat1) * Math.Sin (lat2) + Math.Cos (lat1) * Math.Cos (lat2) * Math.Cos (theta);
			dist = Math.Acos (Math.Clamp (dist, -1, 1));
			// The central angle goes back to degrees, and each degree becomes 60 × 1.1515 = 69.09
			// miles; a 1° step along a meridian gives 69.09 miles, or 111.19 km after
			// ConvertFromMiles.
			dist = (dist * 180 / Math.PI);
			dist = dist * 60 * 1.1515;

			return unitOfLength.ConvertFromMiles (dist);
		}

		public static Coordinates AddOffset (this Coordinates coordinates, double xKm, double yKm)
		{
			const double R = 6378;

			// Degrees per km come from the radius of 6378 km, so 10 km north adds about 0.0898°;
			// the longitude shift is divided by cos(latitude), so 10 km east at 60° adds about
			// 0.1797°.
			double newLat = coordinates.Latitude + (yKm / R) * (180 / Math.PI);
			double newLon = coordinates.Longitude + (xKm / R) * (180 / Math.PI) / Math.Cos (coordinates.Latitude * Math.PI / 180);
			return new Coordinates (newLat, newLon);
		}
	}
}
