/*
 * Sets up a chart view from its XAML, then adjusts chart height, button spacing and button styling
 * by device type and platform.
 */
using System.Linq;
using Xamarin.Forms;

namespace IxreTix.Controls
{
	public partial class ReadingsChart : ContentView
	{
		public ReadingsChart()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				chart.HeightRequest = 270;
				chartButtons.Spacing = 28;
			}

			// This runs after the tablet check, so on Android tablets the spacing of 28 becomes 0
			// while the 270 chart height stays.
			if (Device.RuntimePlatform == Device.Android)
			{
				chartButtons.Spacing = 0;
				chartButtons.Margin = new Thickness(10, 6, 10, 10);

				// Only direct children that are Buttons get restyled.
				foreach (var button in chartButtons.Children.OfType<Button>())
				{
					button.BorderWidth = 0;
					button.Margin = new Thickness(0);
					button.Padding = new Thickness(11, 7);
					button.FontSize = 12;
				}
			}
		}
	}
}
