/*
 * Holds the data a line chart view binds to: the points, the x-axis labels and a norm value. Each
 * is a bindable property with a CLR wrapper whose setter skips unchanged values, then stores the
 * value and raises a change notice under the wrapper's name.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    public class LinearChart : ContentView
    {
        /// <summary>
        /// The default is one empty array shared by every instance; being empty, nothing can change
        /// it through another chart.
        /// </summary>
        public static readonly BindableProperty ChartPointsProperty = BindableProperty.Create(
            "ChartPointsProperty",
            typeof(Models.ChartPoint[]),
            typeof(LinearChart),
            new Models.ChartPoint[0],
            BindingMode.OneWay);

        public static readonly BindableProperty XLabelsProperty = BindableProperty.Create(
            "XLabelsProperty",
            typeof(string[]),
            typeof(LinearChart),
            new string[0],
            BindingMode.OneWay);

        /// <summary>
        /// When nothing is bound or set, the norm is 100.
        /// </summary>
        public static readonly BindableProperty NormValueProperty = BindableProperty.Create(
            "NormValueProperty",
            typeof(int),
            typeof(LinearChart),
            100,
            BindingMode.OneWay);

        public Models.ChartPoint[] ChartPoints
        {
            get { return (Models.ChartPoint[]) GetValue(ChartPointsProperty); }
            set
            {
                // Arrays compare by reference here, so a new array with the same points still gets
                // stored and notified.
                if (Equals(ChartPoints, value))
                    return;

                SetValue(ChartPointsProperty, value);
                // SetValue reports the change under the registered name, so this second notice is
                // the one carrying the wrapper's name.
                OnPropertyChanged(nameof(ChartPoints));
            }
        }

        public string[] XLabels
        {
            get { return (string[]) GetValue(XLabelsProperty); }
            set
            {
                if (Equals(XLabels, value))
                    return;

                SetValue(XLabelsProperty, value);
                OnPropertyChanged(nameof(XLabels));
            }
        }

        public int NormValue
        {
            get { return (int) GetValue(NormValueProperty); }
            set
            {
                // Ints compare by value, so setting the same number again raises no notice.
                if (NormValue == value)
                    return;

                SetValue(NormValueProperty, value);
                OnPropertyChanged(nameof(NormValue));
            }
        }
    }
}
