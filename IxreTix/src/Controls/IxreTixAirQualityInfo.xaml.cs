/*
 * Code-behind for a Xamarin.Forms view whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    public partial class IxreTixAirQualityInfo : ContentView
    {
        public IxreTixAirQualityInfo()
        {
            // Builds the XAML-declared children, which exist only after this call.
            InitializeComponent();
        }
    }
}
