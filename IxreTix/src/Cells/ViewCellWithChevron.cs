/*
 * A view cell that only resets its iOS default background to transparent each time its binding
 * context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace IxreTix.Cells
{
    public class ViewCellWithChevron : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.On<iOS>().SetDefaultBackgroundColor(Color.Transparent);
        }
    }
}
