/*
 * Describes a station and its measurements, and picks from them the latest reading, a source name
 * and an ordered sensor list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models.OpenAirQuality
{
	public class StationDto
	{
		public string Location { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		public List<MeasurementDto> Measurements { get; set; }
		public CoordinatesDto Coordinates { get; set; }

		public double Distance { get; set; }


		public MeasurementDto GetMeasure(string parameter)
		{
			// The match ignores case, but parameter itself must not be null. Only positive values
			// with a LastUpdated qualify; the newest of them wins, and if none qualify the result
			// is null.
			var param = parameter.ToLowerInvariant();

			return Measurements?
				.Where(x => x.Parameter?.ToLowerInvariant() == param && x.Value > 0 &&
				            x.LastUpdated.HasValue)
				.OrderByDescending(x => x.LastUpdated.Value).FirstOrDefault();
		}

		public string GetSource() => Measurements?.FirstOrDefault(y => !string.IsNullOrWhiteSpace(y.SourceName))
			?.SourceName ?? "n/a";

		/// <summary>
		/// The "bc" exclusion compares the raw parameter with case. The remaining names are
		/// normalized by GetName, deduplicated and sorted by CodeToOrder.
		/// </summary>
		public string[] GetSensors() => Measurements?
			.Where(x => x.Parameter != "bc")
			.Select(x => x.GetName())
			.Distinct()
			.OrderBy(CodeToOrder)
			.ToArray();

		/// <summary>
		/// Known codes sort by their list position from 0 to 6, so CO gives 2. Any other code gives
		/// 10 and sorts after all of them.
		/// </summary>
		public static int CodeToOrder(string code)
		{
			var sensors = new List<string>
			{
				"PM2.5", "PM10", "CO", "O3", "NO2", "SO2", "C6H6"
			};
            
			if (sensors.Contains(code))
			{
				return sensors.IndexOf(code);
			}

			return 10;
		}
	}
}
