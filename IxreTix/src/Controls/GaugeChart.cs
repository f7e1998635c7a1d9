/*
 * Holds the settings of a circular gauge as bindable properties; it draws nothing itself, and the
 * platform renderer reads them. Value defaults to 0, the three colours to Color.Default, both
 * widths to 0 and Padding to an empty Thickness. An unset chart therefore shows no progress and
 * has a zero-width rim and bar.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// Circular gauge drawn by the platform renderer: Value is a percentage of the full circle.
    /// </summary>
    public class GaugeChart : View
    {
        /// <summary>
        /// Per the class summary this is a percentage of the full circle, so 25 is a quarter turn
        /// and 100 a full one. Nothing here clamps it, so values below 0 or above 100 reach the
        /// renderer unchanged.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value),
            typeof(float),
            typeof(GaugeChart),
            0f);

        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(
            nameof(BarColor),
            typeof(Color),
            typeof(GaugeChart),
            Color.Default);

        public static readonly BindableProperty RimColorProperty = BindableProperty.Create(
            nameof(RimColor),
            typeof(Color),
            typeof(GaugeChart),
            Color.Default);

        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(
            nameof(CircleColor),
            typeof(Color),
            typeof(GaugeChart),
            Color.Default);

        public static readonly BindableProperty RimWidthProperty = BindableProperty.Create(
            nameof(RimWidth),
            typeof(float),
            typeof(GaugeChart),
            0f);

        public static readonly BindableProperty BarWidthProperty = BindableProperty.Create(
            nameof(BarWidth),
            typeof(float),
            typeof(GaugeChart),
            0f);

        /// <summary>
        /// Declared here because View itself has no Padding; like the other properties it can be
        /// set through styles and bindings.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            nameof(Padding),
            typeof(Thickness),
            typeof(GaugeChart),
            default(Thickness));

        public float Value
        {
            get => (float)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color BarColor
        {
            get => (Color)GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }

        public Color RimColor
        {
            get => (Color)GetValue(RimColorProperty);
            set => SetValue(RimColorProperty, value);
        }

        public Color CircleColor
        {
            get => (Color)GetValue(CircleColorProperty);
            set => SetValue(CircleColorProperty, value);
        }

        public float RimWidth
        {
            get => (float)GetValue(RimWidthProperty);
            set => SetValue(RimWidthProperty, value);
        }

        public float BarWidth
        {
            get => (float)GetValue(BarWidthProperty);
            set => SetValue(BarWidthProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }
    }
}
