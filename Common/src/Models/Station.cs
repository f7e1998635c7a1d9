/*
 * Describes one monitoring station for both JSON and protobuf serialization, together with its air
 * quality indexes and PM values, and derives display strings from them. Members marked JsonIgnore
 * have no ProtoMember either, so neither format carries them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;

namespace Common.Models
{
    [ProtoContract]
    public class Station : IAirQuality
    {
        /// <summary>
        /// Protobuf tags identify fields on the wire, so an existing number must keep its meaning.
        /// No member uses tag 10.
        /// </summary>
        [ProtoMember(1)]
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [ProtoMember(2)]
        [JsonProperty(PropertyName = "stationName")]
        public string Name { get; set; }

        [ProtoMember(3)]
        [JsonProperty(PropertyName = "gegrLat")]
        public double Latitude { get; set; }

        [ProtoMember(4)]
        [JsonProperty(PropertyName = "gegrLon")]
        public double Longitude { get; set; }

        [ProtoMember(5)]
        [JsonProperty(PropertyName = "addressStreet")]
        public string Street { get; set; }

        [ProtoMember(6)]
        [JsonProperty(PropertyName = "city")]
        public City City { get; set; }

        [ProtoMember(7)]
        [JsonProperty(PropertyName = "sensors")]
        public string[] Sensors { get; set; }

        [ProtoMember(8)]
        [JsonProperty(PropertyName = "AirQualityIndex")]
        public int? AirQualityIndex { get; set; }

        /// <summary>
        /// Holds one entry per rating scale, with the EU index first and the IxreTix index second.
        /// </summary>
        [ProtoMember(9)]
        [JsonProperty(PropertyName = "AirQualityIndexes")]
        public List<int?> AirQualityIndexes { get; set; }

        [ProtoMember(11)]
        [JsonProperty(PropertyName = "PM25")]
        public double? PM25 { get; set; }

        [ProtoMember(12)]
        [JsonProperty(PropertyName = "PM10")]
        public double? PM10 { get; set; }
		
		[ProtoMember(13)]
        [JsonProperty(PropertyName = "Country")]
        public string Country { get; set; }
		
		[ProtoMember(14)]
        [JsonProperty("OpenAirQualitySourceName")]
        public string OpenAirQualitySourceName { get; set; }
		
		[ProtoMember(15)]
        [JsonProperty("Timestamp")]
        public long Timestamp { get; set; }
		
		
		
        [JsonIgnore]
        public double Distance { get; set; }

        [JsonIgnore]
        public string DistanceFormatted { get; set; }
		
		
		/// <summary>
		/// Joins the trimmed city name and country with a comma and skips blank parts. " Town " and
		/// "PL" give "Town, PL", and a null city gives just "PL".
		/// </summary>
		[JsonIgnore]
        public string FormattedCity => string.Join(", ", new[] { City?.Name?.Trim(), Country?.Trim() }
            .Where(x => !string.IsNullOrWhiteSpace(x)));

        /// <summary>
        /// Needs City to be non-null. The trim strips spaces, dashes, commas and dots from both
        /// ends, so a null city name with street "Main 1" turns " - Main 1" into "Main 1".
        /// </summary>
        [JsonIgnore]
        public string CityAndStreet => (City.Name + " - " + FormattedStreetOrName).Trim(' ', '-', ',', '.');

        [JsonIgnore]
        public string FormattedStreetOrName
        {
            get
            {
                // A blank street falls back to the station name. Otherwise every "ul. " in the
                // street is removed.
                if (string.IsNullOrWhiteSpace(Street))
                {
                    return Name;
                }
                return Street?.Replace("ul. ", "");
            }
        }

        [JsonIgnore]
        public string SourceName => OpenAirQualitySourceName ?? "";
		
		
		[JsonIgnore]
        public string SensorsList
        {
            get
            {
                // Sensor codes are sorted by CodeToOrder and joined with commas, so NO2 and PM10
                // become "PM10, NO2". A null or empty array returns "b/d".
                if (Sensors != null && Sensors.Any())
                {
                    return string.Join(", ", Sensors?.OrderBy(CodeToOrder).ToArray() ?? new string[0]);
                }
                return "b/d";
            }
        }

        [JsonIgnore]
        public string LocalDate => Timestamp.ToDateString();
		
		
		/// <summary>
		/// Known codes return their position from 0 to 6, and all other codes return 10.
		/// </summary>
		private static int CodeToOrder(string code)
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

 		/// <summary>
 		/// A missing PM value prints as -1.00 because of the -1 fallback and the F2 format.
 		/// </summary>
 		public override string ToString() => $"[{LocalDate}] {Name} - PM25: {PM25 ?? -1:F2}, PM10: {PM10 ?? -1:F2}";
		
	}
}
