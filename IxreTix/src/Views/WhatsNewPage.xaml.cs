/*
 * Xamarin.Forms page whose content comes entirely from its paired XAML markup.
 */
using Xamarin.Forms;

namespace IxreTix.Views
{
    public partial class WhatsNewPage : ContentPage
    {
        public WhatsNewPage()
        {
            // Builds the XAML-defined controls; without this call the page stays empty.
            this.InitializeComponent();
        }
    }
}
