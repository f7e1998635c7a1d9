/*
 * Builds the notification settings page from XAML, then adjusts its navigation bar header and, on
 * Android only, its table view.
 */
using IxreTix.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : ContentPage
    {
        public NotificationSettingsPage()
        {
            // Must run first: navigationBar and tableView stay null until the XAML loads.
            InitializeComponent();
            navigationBar.UpdateHeaderForAndroid();

            if (Device.RuntimePlatform == Device.Android)
            {
                tableView.AddSeparators();
            }

            foreach (var child in navigationBar.Children)
            {
                child.UpdateHeaderForX();
            }
        }
    }
}
