/*
 * Loads the map button from XAML, then gives it the shared medium font size on tablets.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
	public partial class MapButtonSection
	{
		public MapButtonSection()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				mapButton.FontSize = Extensions.ResourcesExtension.MediumFont;
			}
		}
	}
}
