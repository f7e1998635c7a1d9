/*
 * Declares a ViewCell subtype with no added members or behaviour.
 */
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class NonSelectableCell : ViewCell
    {
    }
}
