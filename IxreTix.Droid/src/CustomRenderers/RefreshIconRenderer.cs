/*
 * Renders RefreshIcon as an image button with a transparent background that spins while
 * IsRefreshing is true. When it turns true, the renderer disables the native view and starts an
 * endless 1.2 s linear rotation around the centre. When it turns false, it re-enables the view and
 * sets the repeat count to zero, so the current turn finishes and the spin stops. Any exception
 * during this is logged.
 */
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using IxreTix.Controls;
using IxreTix.Droid.CustomRenderers;
using ObtaRen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RefreshIcon), typeof(RefreshIconRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class RefreshIconRenderer : ImageButtonRenderer
    {
        /// <summary>
        /// The last started rotation, kept so a later IsRefreshing false can end it.
        /// </summary>
        RotateAnimation rotateAnimation;

        public RefreshIconRenderer(Android.Content.Context context) : base(context)
        {}

        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                SetBackgroundColor(Color.Transparent.ToAndroid());
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            try
            {
                if (e.PropertyName == RefreshIcon.IsRefreshingProperty.PropertyName)
                {
                    // A non-RefreshIcon element or a false value both count as not refreshing.
                    var isRefreshing = (Element as RefreshIcon)?.IsRefreshing == true;
                    // The native view is disabled while spinning, so taps are ignored until
                    // refreshing ends.
                    Enabled = !isRefreshing;

                    if (isRefreshing)
                    {
                        // Pivot 0.5 relative to self on both axes rotates around the view's
                        // centre.
                        rotateAnimation = new RotateAnimation(0, 360, Dimension.RelativeToSelf, 0.5f,
                                                              Dimension.RelativeToSelf, 0.5f)
                        {
                            Duration    = 1200,
                            RepeatMode  = RepeatMode.Restart,
                            RepeatCount = Android.Views.Animations.Animation.Infinite,
                            FillAfter   = false,
                            Interpolator = new LinearInterpolator()
                        };
                        StartAnimation(rotateAnimation);
                    }
                    else if (rotateAnimation != null)
                    {
                        // With RepeatCount 0 the running cycle ends at its next boundary.
                        // FillAfter false then leaves the icon at its unrotated position.
                        rotateAnimation.RepeatCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not animate refresh icon", ex, true);
            }
        }
    }
}
