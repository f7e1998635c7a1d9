/*
 * Maps a pollutant name to a fixed reference limit by checking the name against a chain of known
 * names and returning the first match.
 */
namespace Common.AirQuality
{
    public static class WhoNorms
    {
        /// <summary>
        /// Case-insensitive limit per pollutant. Unknown names and null return null, which makes
        /// the IxreTix index -1.
        /// </summary>
        public static double? GetNorm(string paramName)
        {
            var param = paramName?.ToLowerInvariant();
            if (param == "pm2.5" || param == "pm25")
            {
                return 25;
            }
            if (param == "pm10")
            {
                return 50;
            }
            if (param == "o3")
            {
                return 100;
            }
            if (param == "c6h6")
            {
                return 5;
            }
            if (param == "no2")
            {
                return 200;
            }
            if (param == "so2")
            {
                return 20;
            }
            if (param == "co")
            {
                return 10000;
            }
            // Lead gets a limit here even though the EU scale has no band for it, so only a
            // norm-based rating can cover it.
            if (param == "pb")
            {
                return 0.5;
            }
           
            return null;
        }
    }
}
