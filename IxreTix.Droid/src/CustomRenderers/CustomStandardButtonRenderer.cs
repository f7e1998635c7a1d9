/*
 * Renders every plain Button on Android. Each click drops the opacity to 0.5 and fades it back to
 * 1 over 250 ms. Each IsEnabled change re-applies the element's TextColor to the native text. The
 * Clicked handler moves from the old element to the new one when they swap.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables.Shapes;
using Android.Graphics.Drawables;
using IxreTix.Controls;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Button), typeof(CustomStandardButtonRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class CustomStandardButtonRenderer : ButtonRenderer
    {
        public CustomStandardButtonRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Removing first prevents a double subscription when the same element is attached
                // again.
                e.NewElement.Clicked -= Clicked;
                e.NewElement.Clicked += Clicked;
            }

            if (e.OldElement != null)
            {
                e.OldElement.Clicked -= Clicked;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                // The element's TextColor is set again whenever enabled state toggles.
                Control.SetTextColor(Element.TextColor.ToAndroid());
            }
        }

        void Clicked(object sender, EventArgs e)
        {
            if (Element != null)
            {
                // Unlike the GrayButton renderer, this flash runs whether or not the button is
                // enabled.
                Element.Opacity = 0.5;
                Element.FadeTo(1, 250);
            }
        }
    }
}
