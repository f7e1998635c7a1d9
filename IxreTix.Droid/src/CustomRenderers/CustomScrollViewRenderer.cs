/*
 * Replaces the vertical scrollbar thumb of every ScrollView on Android with a thin, translucent
 * black rectangle. It does this by reaching private Android View members through Java reflection
 * each time the element changes. Any exception along the chain is caught and logged at debug
 * level, and the default thumb stays.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using Java.Lang.Reflect;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ScrollView), typeof(CustomScrollViewRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        public CustomScrollViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            try {
                // This renderer is itself the native scroll view, so the private scroll cache is
                // read from `this`.
                var field = Java.Lang.Class.FromType(typeof(Android.Views.View)).GetDeclaredField("mScrollCache");
                field.Accessible = true;
                var mScrollCache = field.Get(this);

                var scrollBarField = mScrollCache.Class.GetDeclaredField("scrollBar");
                scrollBarField.Accessible = true;
                var scrollBar = scrollBarField.Get(mScrollCache);

                // The thumb setter is found by its exact signature, taking one Drawable.
                var method = scrollBar.Class.GetDeclaredMethod("setVerticalThumbDrawable", Java.Lang.Class.FromType(typeof(Android.Graphics.Drawables.Drawable)));
                method.Accessible = true;

                var drawable = new ShapeDrawable(new RectShape());
                // An alpha of 70 out of 255 makes the black thumb about 27% opaque.
                drawable.Paint.Color = Color.FromRgba(0, 0, 0, 70).ToAndroid();
                drawable.SetIntrinsicWidth(6);
                method.Invoke(scrollBar, drawable);
            }
            catch { ObtaRen.Utils.Logger.Debug("Could not set scrollview scrollbar color"); }
        }
    }
}
