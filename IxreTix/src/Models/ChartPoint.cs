/*
 * Plain data for one chart point: its value, tooltip text and whether it is shown.
 */
namespace IxreTix.Models
{
    public class ChartPoint
    {
        public string ToolTip { get; set; }
        public double Value { get; set; }
        public bool IsVisible { get; set; }
    }
}
