/*
 * Builds the page from its XAML, passes the navigation bar and each of its children to device
 * header adjustments, and on Android widens the button's margin.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Views
{
    public partial class AirQualityPage : ContentPage
    {
        public AirQualityPage()
        {
            // Must run first, since it creates navigationBar and button.
            InitializeComponent();

            Utils.DeviceUtils.UpdateHeaderForAndroid(navigationBar);
            foreach (var item in navigationBar.Children)
            {
                Utils.DeviceUtils.UpdateHeaderForX(item);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                // A single value applies 20 on all four sides.
                button.Margin = new Thickness(20);
            }
        }
    }
}
