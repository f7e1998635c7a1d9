/*
 * Renders Switch with a native MySwitch whose state restore retries in three steps, logging an
 * analytics event after each failed step. The renderer turns off platform state saving for the
 * switch. It tints the track and thumb RGB (58, 164, 188) when on and light gray when off, and
 * retints on each Toggled event. Dispose detaches the Toggled handler.
 */
using ObtaRen.Utils;
using IxreTix.Droid;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Runtime;

[assembly: ExportRenderer(typeof(Switch), typeof(CustomSwitchRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class MySwitch : Android.Widget.Switch
    {
        public MySwitch(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Restores the given state first. If that throws, it logs an error and an analytics event,
        /// then tries Fallback.
        /// </summary>
        public override void OnRestoreInstanceState(Android.OS.IParcelable state)
        {
            try
            {
                base.OnRestoreInstanceState(state);
            }
            catch
            {
                Logger.Error("Switch state restore fallback");
                Logger.AnalyticsService?.LogEvent(AnalyticsEvents.SwitchStateRestoreFailed);
                Fallback();
            }
        }

        void Fallback()
        {
            try
            {
                // Fallback restores the switch from a state it has just saved from itself.
                base.OnRestoreInstanceState(OnSaveInstanceState());
            }
            catch
            {
                Logger.AnalyticsService?.LogEvent(AnalyticsEvents.SwitchStateRestoreFallbackFailed);
                Fallback2();
            }
        }

        void Fallback2()
        {
            try
            {
                // The last attempt passes a null state; a failure here is only recorded as an
                // analytics event.
                base.OnRestoreInstanceState(null);
            }
            catch
            {
                Logger.AnalyticsService?.LogEvent(AnalyticsEvents.SwitchStateRestoreFallback2Failed);
            }
        }
    }

    public class CustomSwitchRenderer : SwitchRenderer
    {
        public CustomSwitchRenderer(Android.Content.Context context) : base(context)
        {}

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // An id of -1 (View.NO_ID) together with SaveEnabled false stops Android from
                // saving or restoring this view's state through the hierarchy.
                Control.Id = -1;
                Control.SaveEnabled = false;
            }

            if (e.OldElement!=null)
            { e.OldElement.Toggled -= Element_Toggled; }

            // After base.OnElementChanged, Element normally matches NewElement; both are checked
            // before colouring and subscribing.
            if (e.NewElement != null && Element != null)
            {
                SetColors();
                e.NewElement.Toggled += Element_Toggled;
            }
        }

        /// <summary>
        /// Supplying MySwitch here is what puts the guarded state restore in place for every
        /// rendered Switch.
        /// </summary>
        protected override Android.Widget.Switch CreateNativeControl() => new MySwitch(Context);

        void Element_Toggled(object sender, ToggledEventArgs e)
        {
            SetColors();
        }

        void SetColors()
        {
            if (Control == null || Element == null)
            {
                return;
            }

            if (Element.IsToggled)
            {
                // SrcAtop paints the colour over the drawable's own pixels, so the shapes stay and
                // only their colour changes.
                Control.TrackDrawable?.SetColorFilter(new Android.Graphics.Color(58, 164, 188), PorterDuff.Mode.SrcAtop);
                Control.ThumbDrawable?.SetColorFilter(new Android.Graphics.Color(58, 164, 188), PorterDuff.Mode.SrcAtop);
            }
            else
            {
                Control.TrackDrawable?.SetColorFilter(Android.Graphics.Color.LightGray, PorterDuff.Mode.SrcAtop);
                Control.ThumbDrawable?.SetColorFilter(Android.Graphics.Color.LightGray, PorterDuff.Mode.SrcAtop);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Element may already be null; the check avoids dereferencing it while detaching.
            if (Element != null)
                Element.Toggled -= Element_Toggled;
            base.Dispose(disposing);
        }
    }
}
