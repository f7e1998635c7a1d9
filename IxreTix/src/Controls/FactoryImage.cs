using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// Holder of the main page's header image; MainPage sets its Content.
    /// </summary>
    public class FactoryImage : ContentView
    {
    }
}
