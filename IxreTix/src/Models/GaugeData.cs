/*
 * Plain data for one gauge: sensor name, label, a float value and the colour to draw it in.
 */
using Xamarin.Forms;

namespace IxreTix.Models
{
    public class GaugeData
    {
        public string SensorName { get; set; }
        public string Label { get; set; }
        public float Value { get; set; }
        public Color Color { get; set; }
    }
}
