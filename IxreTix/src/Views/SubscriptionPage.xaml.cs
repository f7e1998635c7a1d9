/*
 * Adjusts the page's navigation bar and details area so they clear the device safe-area insets,
 * gives the restore button a different margin on Android, and passes the hardware back button to
 * the bound view model instead of the default navigation.
 */
using Prism.Mvvm;
using IxreTix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxreTix.Utils;
using IxreTix.ViewModels;

namespace IxreTix.Views
{
    public partial class SubscriptionPage : ContentPage
    {
        public SubscriptionPage()
        {
            InitializeComponent();

            if (DeviceUtils.SafeAreaTopInset > 0)
            {
                navigationBar.Margin = new Thickness(8, DeviceUtils.SafeAreaTopInset, 10, 0);
            }

            if (DeviceUtils.SafeAreaBottomInset > 0)
            {
                // The extra 4 keeps content off the inset edge; an inset of 34 gives bottom
                // padding 38.
                details.Padding = new Thickness(16, 22, 16, DeviceUtils.SafeAreaBottomInset + 4);
            }
            
            if (Device.RuntimePlatform == Device.Android)
            {
                restoreButton.Margin = new Thickness(0, 8);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SubscriptionPageViewModel).OnGoBack();
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself.
            return true;
        }
    }
}
