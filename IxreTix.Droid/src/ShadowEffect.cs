/*
 * Android half of the Forms ShadowEffect, exported under the group and name that the shared
 * RoutingEffect resolves; attaching raises the native container's elevation.
 */
using Android.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName("IxreTix")]
[assembly: Xamarin.Forms.ExportEffect(typeof(IxreTix.Droid.ShadowEffect), "ShadowEffect")]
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
            // Lets child views draw into the container's padding instead of being clipped there.
            Container.SetClipToPadding(false);
        }

        protected override void OnDetached()
        {
        }
    }
}
