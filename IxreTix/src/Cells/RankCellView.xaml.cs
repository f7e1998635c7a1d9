/*
 * Code-behind for a XAML content view, which gets its layout from markup.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public partial class RankCellView : ContentView
    {
        /// <summary>
        /// Loads the XAML, so named child elements exist only after this.
        /// </summary>
        public RankCellView() => InitializeComponent();
    }
}
