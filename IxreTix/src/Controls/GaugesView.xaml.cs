/*
 * Code-behind for a XAML view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GaugesView : ContentView
	{
		public GaugesView()
		{
			// Creates the child elements declared in the XAML.
			InitializeComponent();
		}
	}
}
