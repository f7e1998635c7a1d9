/*
 * Registers an Android renderer for every Xamarin.Forms Entry that turns off keyboard word
 * suggestions once the base renderer has built the native control.
 */
using Android.Content;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(IxreTix.Droid.CustomRenderer.CustomEntryRenderer))]
namespace IxreTix.Droid.CustomRenderer
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // The base call must come first, because it creates the Control that the check below
            // reads.
            base.OnElementChanged(e);

            // Turns off suggestions for all non-numeric entries; numeric keyboards keep their own
            // input type.
            if (Control != null && Element != null && Element.Keyboard != Keyboard.Numeric)
            {
                Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
            }
        }
    }
}
