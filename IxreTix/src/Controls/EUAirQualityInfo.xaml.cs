/*
 * Code-behind for a Xamarin.Forms view whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    public partial class EUAirQualityInfo : ContentView
    {
        public EUAirQualityInfo()
        {
            // Builds the XAML-declared child elements.
            InitializeComponent();
        }
    }
}
