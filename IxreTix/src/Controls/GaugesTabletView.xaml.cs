/*
 * Xamarin.Forms content view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Controls
{
    public partial class GaugesTabletView : ContentView
    {
        public GaugesTabletView()
        {
            // Builds the XAML-declared children, which don't exist before this call.
            InitializeComponent();
        }
    }
}
