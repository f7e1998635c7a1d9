/*
 * Plain data for one ranking row: the ids of the stations it covers, a title and rank text, and
 * for both PM2.5 and PM10 an integer percent, a display text and a colour.
 */
using Xamarin.Forms;

namespace IxreTix.Models
{
    public class RankingItem
    {
        public string[] StationIds { get; set; }
        public string Title { get; set; }
        public int PM25Percent { get; set; }
        public int PM10Percent { get; set; }
        public string PM25Text { get; set; }
        public string PM10Text { get; set; }
        public Color PM25Color { get; set; }
        public Color PM10Color { get; set; }
        public string DetailsText { get; set; }
        public string RankPosition { get; set; }
    }
}
