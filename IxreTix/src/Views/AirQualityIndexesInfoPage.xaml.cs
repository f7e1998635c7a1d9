/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirQualityIndexesInfoPage : ContentPage
    {
        public AirQualityIndexesInfoPage()
        {
            // Builds the XAML-defined content; named elements are unset before this runs.
            InitializeComponent();
        }
    }
}
