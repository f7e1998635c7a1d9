/*
 * Builds the settings section from its compiled XAML, then tightens Android margins and spacing
 * and shrinks two label fonts on screens 320 units wide or narrower.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSectionView : ContentView
	{
		public SettingsSectionView ()
		{
			// Must run first, because the named elements adjusted below exist only once the XAML
			// has loaded.
			InitializeComponent ();

			if (Device.RuntimePlatform == Device.Android)
			{
				notificationIcon.Margin = new Thickness(0);
				notificationsLabel.Margin = new Thickness(0);
				notificationsStackLayout.Margin = new Thickness(20, 10, 10, 0);
				notificationsStackLayout.Spacing = 7;
				widgetStackLayout.Spacing = 7;

				aboutStackLayout.Margin = new Thickness(0, 10, 0, 16);
			}

			if (Utils.DeviceUtils.ScreenWidth <= 320)
			{
				widgetLabel.FontSize = 15;
				notificationsLabel.FontSize = 15;
			}
		}
	}
}
