using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid
{
    /// <summary>
    /// Elevation 5 casts the shadow; detaching leaves both settings unchanged.
    /// </summary>
    public class ShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Container.Elevation = 5;
            Container.SetClipToPadding(false);
        }

        protected override void OnDetached()
        {
        }
    }
}
