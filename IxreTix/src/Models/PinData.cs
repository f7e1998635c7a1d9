/*
 * Plain data for a map pin: the station it stands for, its map position, subtitle text, an integer
 * air-quality value and its colour.
 */
using Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace IxreTix.Models
{
    public class PinData
    {
        public Station Station { get; set; }
        public Position Position { get; set; }
        public string Subtitle { get; set; }
        public int AirQuality { get; set; }
        public Color Color { get; set; }
    }
}
