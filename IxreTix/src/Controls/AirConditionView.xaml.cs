/*
 * Code-behind for a Xamarin.Forms view whose layout InitializeComponent loads from XAML.
 */
namespace IxreTix.Controls
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class AirConditionView : ContentView
	{
		public AirConditionView()
		{
			this.InitializeComponent();
		}
	}
}
