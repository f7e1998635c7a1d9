/*
 * Renders GrayButton on Android, keeping the native text silver and setting the element's opacity
 * from its enabled state. Each click drops the opacity to half and then fades it back. When
 * elements are swapped, the Clicked handler moves from the old element to the new one.
 */
using System;
using System.ComponentModel;
using IxreTix.Controls;
using IxreTix.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GrayButton), typeof(CustomButtonRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    /// <summary>
    /// Gives GrayButtons silver text and a dimmed look while disabled, plus a fade-back flash when
    /// tapped.
    /// </summary>
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Removing before adding keeps a single subscription even if the same element
                // arrives again.
                e.NewElement.Clicked -= Clicked;
                e.NewElement.Clicked += Clicked;
                Control.SetTextColor(Android.Graphics.Color.Silver);
                // On attach the enabled-based opacity is applied whatever HasDisabledStyle says;
                // only later IsEnabled changes check that flag.
                SetOpacity();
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
                // Renders GrayButtons only; HasDisabledStyle off leaves the opacity unchanged.
                if ((Element as GrayButton)?.HasDisabledStyle != false)
                {
                    SetOpacity();
                }

                Control.SetTextColor(Android.Graphics.Color.Silver);
            }
        }

        void SetOpacity()
        {
            // Enabled gives full opacity (1); disabled gives half (0.5).
            Element.Opacity = Element.IsEnabled ? 1 : 0.5;
        }

        void Clicked(object sender, EventArgs e)
        {
            if (Element != null)
            {
                Element.Opacity = 0.5;
                // A non-GrayButton gives null, and null != false is true, so it counts as having
                // the disabled style.
                var hasDisabledStyle = (Element as GrayButton)?.HasDisabledStyle != false;
                // Example: a disabled GrayButton with HasDisabledStyle true stays at 0.5 after the
                // flash. An enabled one, or one with the style off, fades back to 1 over 250 ms.
                if (Element.IsEnabled || !hasDisabledStyle)
                {
                    Element.FadeTo(1, 250);
                }
            }
        }
    }
}
