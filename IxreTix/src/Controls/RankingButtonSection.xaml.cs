/*
 * Loads the ranking button from XAML, then gives it the shared medium font size on tablets.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
	public partial class RankingButtonSection
	{
		public RankingButtonSection()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				rankingButton.FontSize = Extensions.ResourcesExtension.MediumFont;
			}
		}
	}
}
