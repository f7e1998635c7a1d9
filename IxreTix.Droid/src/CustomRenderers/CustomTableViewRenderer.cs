/*
 * Styles TableView on Android after the base creates the native list. It sets the static
 * Color.Accent to transparent through reflection, removes the list dividers, and gives the
 * scrollbar the same translucent thumb used for scroll views. Divider and scrollbar work sit in
 * separate try blocks, so a divider failure does not stop the scrollbar styling; each failure is
 * logged at debug level.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using Java.Lang.Reflect;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TableView), typeof(CustomTableViewRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        public CustomTableViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);

            // Without a native list there is nothing to style.
            if (Control == null)
            {
                return;
            }

            try
            {
                // Color.Accent is static, so the transparent value applies to every later read of
                // Accent in the app, not only to this table.
                typeof(Color)
                  .GetProperty("Accent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                  .SetValue(null, Color.Transparent);
                var control = Control;
                // Zero height, no header dividers and a transparent divider drawable together hide
                // the separators.
                control.DividerHeight = 0;
                control.SetHeaderDividersEnabled(false);
                control.Divider = new ColorDrawable(Android.Graphics.Color.Transparent);
            }
            catch
            { ObtaRen.Utils.Logger.Debug("Could not set dividers"); }

            SetScrollBarColor();
        }

        void SetScrollBarColor()
        {
            try {
                var field = Java.Lang.Class.FromType(typeof(Android.Views.View)).GetDeclaredField("mScrollCache");
                field.Accessible = true;
                // Here the private scroll cache is read from the native Control, not from the
                // renderer.
                var mScrollCache = field.Get(Control);

                var scrollBarField = mScrollCache.Class.GetDeclaredField("scrollBar");
                scrollBarField.Accessible = true;
                var scrollBar      = scrollBarField.Get(mScrollCache);

                var method = scrollBar.Class.GetDeclaredMethod("setVerticalThumbDrawable", Java.Lang.Class.FromType(typeof(Android.Graphics.Drawables.Drawable)));
                method.Accessible = true;

                var drawable = new ShapeDrawable(new RectShape());
                // Alpha 70/255 gives the same roughly 27% opaque black thumb as the scroll view
                // renderer.
                drawable.Paint.Color = Color.FromRgba(0, 0, 0, 70).ToAndroid();
                drawable.SetIntrinsicWidth(6);
                method.Invoke(scrollBar, drawable);
            }
            catch { ObtaRen.Utils.Logger.Debug("Could not set tableview scrollbar color"); }
        }
    }
}
