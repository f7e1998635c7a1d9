/*
 * Page described wholly by its XAML; the constructor only loads that markup.
 */
using Xamarin.Forms;

namespace IxreTix.Views
{
    public partial class ThirdPartyLibrariesPage : ContentPage
    {
        public ThirdPartyLibrariesPage()
        {
            InitializeComponent();
        }
    }
}
