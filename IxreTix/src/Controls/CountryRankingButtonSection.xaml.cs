/*
 * Loads the ranking button section from XAML and enlarges its button font on tablets.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
	public partial class CountryRankingButtonSection : ContentView
	{
		public CountryRankingButtonSection()
		{
			InitializeComponent();
			// Runs after InitializeComponent creates rankingButton; other idioms keep the XAML
			// font size.
			if (Device.Idiom == TargetIdiom.Tablet)
				rankingButton.FontSize = Extensions.ResourcesExtension.MediumFont;
		}
	}
}
