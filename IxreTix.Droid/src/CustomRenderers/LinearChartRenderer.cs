using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Interop;
using IxreTix.Controls;
using IxreTix.Droid;
using IxreTix.Droid.CustomRenderers;
using View = Android.Views.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(LinearChart), typeof(LinearChartRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    /// <summary>
    /// Hosts the native chart control and forwards points, x labels and the norm value to it one
    /// property at a time.
    /// </summary>
    public class LinearChartRenderer : ViewRenderer<LinearChart, Controls.LinearChart>
    {
        public LinearChartRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<LinearChart> e)
        {
            base.OnElementChanged(e);

            // The native control is created once, on the first element; later element swaps reuse
            // it. An element that already holds points hands them over with its labels and norm
            // (the norm first, as the scale depends on it); without points the control keeps its
            // own empty chart.
            if (e.OldElement == null)
            {
                SetWillNotDraw(false);
                SetNativeControl(new Controls.LinearChart(Context));
                if (Element.ChartPoints.Length > 0)
                {
                    Control.SetNorm(Element.NormValue);
                    Control.SetXLabels(Element.XLabels);
                    Control.LoadData(Element.ChartPoints);
                }
                Invalidate();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each property update goes straight to the native control.
            if (e.PropertyName == LinearChart.ChartPointsProperty.PropertyName)
            {
                Control?.LoadData(Element.ChartPoints);
                return;
            }

            if (e.PropertyName == LinearChart.XLabelsProperty.PropertyName)
            {
                Control?.SetXLabels(Element.XLabels);
                return;
            }

            if (e.PropertyName == LinearChart.NormValueProperty.PropertyName)
            {
                Control?.SetNorm(Element.NormValue);
                return;
            }
        }
    }
}
