using Xamarin.Forms;

namespace IxreTix.Controls
{
    // Holder of the main page's header image; MainPage sets its Content.
    public class FactoryImage : ContentView
    {
    }
}
