/*
 * Renders every ImageButton on Android with a transparent native background, set when an element
 * is attached.
 */
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ImageButton), typeof(TransparentImageButtonRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class TransparentImageButtonRenderer : ImageButtonRenderer
    {
        public TransparentImageButtonRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);
            // Nothing is changed when the element is only being detached.
            if (e.NewElement != null)
            {
                SetBackgroundColor(Color.Transparent.ToAndroid());
            }
        }
    }
}
