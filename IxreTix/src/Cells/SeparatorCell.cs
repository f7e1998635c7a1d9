/*
 * A cell one unit high whose only view is a light grey grid strip aligned to the bottom, which
 * draws a separator line.
 */
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class SeparatorCell : ViewCell
    {
        public SeparatorCell()
        {
            Height = 1;
            View = new Grid
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#E0E0E0"),
                VerticalOptions = LayoutOptions.End
            };
        }
    }
}
