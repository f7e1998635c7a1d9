/*
 * Draws GaugeChart as two stroked arcs on the renderer's own canvas: a full-circle rim and a bar
 * whose sweep is Value read as a percentage. On first attach and on each Value change, the bar
 * animates from 0 to Value over 800 ms. Each tick stores currentValue and invalidates, so OnDraw
 * repaints with the new sweep. Other listed property changes only trigger a layout and redraw. The
 * drawing frame is the canvas clip bounds inset by padding plus bar width in pixels.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Android.OS;
using IxreTix.Droid;
using IxreTix.Business;
using Common;
using IxreTix.Controls;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Xamarin.Forms.Point;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(GaugeChart), typeof(GaugeChartRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class GaugeChartRenderer : VisualElementRenderer<GaugeChart>
    {
        /// <summary>
        /// Names of element properties whose change must repaint the gauge.
        /// </summary>
        readonly IEnumerable<string> _updatableProperties;
        /// <summary>
        /// Current animated value, between 0 and Element.Value; DrawGauge reads it for the bar
        /// sweep.
        /// </summary>
        float                        currentValue;

        public GaugeChartRenderer(Android.Content.Context context) : base(context)
        {
            // Android view groups skip OnDraw by default; this makes OnDraw run.
            SetWillNotDraw(false);
            _updatableProperties = new[]
            {
                GaugeChart.RimColorProperty.PropertyName,
                GaugeChart.BarColorProperty.PropertyName,
                GaugeChart.CircleColorProperty.PropertyName,
                GaugeChart.RimWidthProperty.PropertyName,
                GaugeChart.BarWidthProperty.PropertyName,
                GaugeChart.ValueProperty.PropertyName
            };
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GaugeChart> e)
        {
            base.OnElementChanged(e);

            // Only the first attach animates; a swap from one element to another does not.
            if (e.OldElement == null && e.NewElement != null)
            {
                AnimateBars();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (_updatableProperties.Any(propertyName => propertyName == e.PropertyName))
            {
                // A Value change restarts the animation from zero; colour and width changes redraw
                // at the current value.
                if (e.PropertyName == GaugeChart.ValueProperty.PropertyName)
                {
                    AnimateBars();
                }
                else
                {
                    ForceLayout();
                    Invalidate();
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            var frame = AdjustForThickness(canvas.ClipBounds);
            DrawGauge(canvas, frame);
        }

        void AnimateBars()
        {
            // The bar always restarts from zero, even when the new Value is close to the old one.
            currentValue = 0;
            var animation = new Animation(v =>
            {
                currentValue = (float)v;
                SafeInvalidate();
            }, 0, Element.Value);
            // A tick every 16 ms over 800 ms gives about 50 frames, with linear easing.
            animation.Commit(Element, "SimpleAnimation", 16, 800, Easing.Linear);
            ForceLayout();
        }

        void SafeInvalidate()
        {
            // Any exception from Invalidate during a tick is logged instead of leaving the
            // animation callback.
            try
            {
                Invalidate();
            }
            catch
            {
                ObtaRen.Utils.Logger.Error("Error while animating gauge chart");
            }
        }

        Rectangle AdjustForThickness(Android.Graphics.Rect rect)
        {
            // Example: clip 0,0,300,300, padding 10 on every side, BarWidth 5 dp at density 2 (10
            // px) gives x = y = 20 and width = height = 300 - 20 - 20 = 260.
            var x = rect.Left + Element.Padding.Left + DpToPx(Element.BarWidth);
            var y = rect.Top + Element.Padding.Top + DpToPx(Element.BarWidth);

            // The padding shifts the origin and shrinks the size, so the ring stays inside.
            var width  = rect.Width() - Element.Padding.HorizontalThickness - DpToPx(Element.BarWidth * 2);
            var height = rect.Height() - Element.Padding.VerticalThickness - DpToPx(Element.BarWidth * 2);

            return new Rectangle((float)x, (float)y, (float)width, (float)height);
        }

        void DrawGauge(Canvas canvas, Rectangle rect)
        {
            // The rim is always a full 360° circle drawn first, so the bar paints over it.
            DrawGaugePart(canvas, rect,
                          Element.RimColor, Element.RimWidth,
                          360);

            DrawGaugePart(canvas, rect,
                          Element.BarColor, Element.BarWidth,
                          (currentValue / 100) * 360);
        }

        void DrawGaugePart(Canvas canvas, Rectangle rect, Color color, float lineWidth, float angle)
        {
            var x      = (float)rect.X + (float)(rect.Width / 2);
            var y      = (float)rect.Y + (float)(rect.Height / 2);
            // The radius comes from the width alone, so the circle is centred in the frame with a
            // diameter equal to the frame width.
            var radius = (float)rect.Width / 2;

            var paint = new Paint
            {
                Color       = color.ToAndroid(),
                StrokeWidth = DpToPx(lineWidth),
                AntiAlias   = true,
                StrokeCap   = Paint.Cap.Round
            };
            paint.SetStyle(Paint.Style.Stroke);

            var rectF = new RectF(x - radius, y - radius, x + radius, y + radius);
            // A start angle of -90° puts the arc's start at the top, and a positive sweep runs
            // clockwise.
            canvas.DrawArc(rectF, -90f, angle, false, paint);
        }

        public static int DpToPx(float dp)
        {
            var displayMetrics = MainActivity.Current.Resources.DisplayMetrics;
            // The cast truncates: 5 dp at density 1.5 is 7.5, which becomes 7 px.
            return (int)(dp * displayMetrics.Density);
        }
    }
}
