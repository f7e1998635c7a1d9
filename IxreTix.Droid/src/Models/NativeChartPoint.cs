/*
 * Copies a ChartPoint's value, tooltip and visibility into an Android-side chart point, whose
 * Point starts as a new Point at (0,0).
 */
using Android.Graphics;
using IxreTix.Models;

namespace IxreTix.Droid.Models
{
    public class NativeChartPoint
    {
        public double Value { get; set; }
        public string ToolTip { get; set; }

        public Point Point { get; set; }
        public bool IsVisible { get; set; }

        public NativeChartPoint(ChartPoint chartPoint)
        {
            ToolTip = chartPoint.ToolTip;
            Value = chartPoint.Value;
            IsVisible = chartPoint.IsVisible;

            Point = new Point();
        }
    }
}
