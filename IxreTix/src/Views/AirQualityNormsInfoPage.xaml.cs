/*
 * Page whose content is defined entirely in its XAML; the code only loads it.
 */
using Xamarin.Forms;

namespace IxreTix.Views
{
    public partial class AirQualityNormsInfoPage : ContentPage
    {
        public AirQualityNormsInfoPage()
        {
            InitializeComponent();
        }
    }
}
