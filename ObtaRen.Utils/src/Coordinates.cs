/*
 * Holds a latitude/longitude pair and prints it as two dot-decimal numbers joined by a comma.
 */
using System;

namespace ObtaRen.Utils
{
	public class Coordinates
	{
		public double Latitude {
			get;
			set;
		}
		public double Longitude {
			get;
			set;
		}
		public Coordinates (double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}
		public override string ToString ()
		{
			// Comma decimals are swapped for dots, so 52,5 in such cultures prints as 52.5 and the
			// comma stays the only separator between the two values.
			return Latitude.ToString ().Replace (",", ".") + "," + Longitude.ToString ().Replace (",", ".");
		}
	}
}
