/*
 * Holds one pollutant measurement from a station and derives display forms of its name and value.
 */
using System;

namespace Common.Models.OpenAirQuality
{
	public class MeasurementDto
	{
		public string Parameter { get; set; }
		public DateDto Date { get; set; }
		public DateTime? LastUpdated { get; set; }
		public double Value { get; set; }
		public string Unit { get; set; }
		public string SourceName { get; set; }
		
		
		/// <summary>
		/// Upper-cases the parameter and rewrites PM25 as PM2.5, so "pm25" becomes "PM2.5". A null
		/// parameter gives null.
		/// </summary>
		public string GetName() => Parameter?.ToUpperInvariant().Replace("PM25", "PM2.5");

		
		public string GetFullName()
		{
			var name = GetName();

			if (name == "PM2.5")
			{
				return "Fine particulate matter (PM2.5)";
			}
			
			if (name == "PM10")
			{
				return "Coarse particulate matter (PM10)";
			}
			
			if (name == "O3")
			{
				return "Ozone (O3)";
			}
			
			if (name == "NO2")
			{
				return "Nitrogen dioxide (NO2)";
			}
			
			if (name == "SO2")
			{
				return "Sulfur dioxide (SO2)";
			}
			
			if (name == "CO")
			{
				return "Carbon monoxide (CO)";
			}
			
			if (name == "C6H6")
			{
				return "Benzene (C6H6)";
			}
			
			return name;
		}

		
		/// <summary>
		/// Values in ppm are multiplied by 1000, so 0.4 ppm returns 400. Any other or missing unit
		/// returns Value unchanged.
		/// </summary>
		public double GetValue()
		{
			if (Unit?.ToLowerInvariant() == "ppm")
			{
				return Value * 1000;
			}
			
			return Value;
		}
	}
}
