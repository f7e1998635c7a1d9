/*
 * Carries a result: a Success flag, user and internal error texts, a FromCache marker, and a
 * station list, one station's data, a dictionary or a version.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class ResponseDto
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string InternalError { get; set; }
        public bool FromCache { get; set; }

        public List<Station> Stations { get; set; }
        public StationAllData StationData { get; set; }
        public Dictionary<string, string> Dictionary { get; set; }
        public VersionDto Version { get; set; }
    }
}
