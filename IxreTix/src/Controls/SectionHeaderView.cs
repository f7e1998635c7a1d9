/*
 * Builds its own content in code: a silver small-font label bound to Title and a 20×20 info image
 * at 60% opacity, side by side in a horizontal stack. The image's visibility is bound to
 * IsIconVisible. Both bindings take the view itself as source, so they follow its own properties
 * whatever BindingContext the page passes down.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// Section title of the main page, with an optional info icon after it.
    /// </summary>
    public class SectionHeaderView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(SectionHeaderView));

        public static readonly BindableProperty IsIconVisibleProperty = BindableProperty.Create(
            nameof(IsIconVisible),
            typeof(bool),
            typeof(SectionHeaderView),
            false);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool IsIconVisible
        {
            get => (bool)GetValue(IsIconVisibleProperty);
            set => SetValue(IsIconVisibleProperty, value);
        }

        public SectionHeaderView()
        {
            var title = new Label
            {
                TextColor = Color.Silver,
                FontSize = Extensions.ResourcesExtension.SmallFont,
                Margin = new Thickness(30, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // Without source: this, the binding would look up Title on the inherited
            // BindingContext instead of on this view.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            // The string source converts to a file image source named info; the icon starts hidden
            // because IsIconVisible defaults to false.
            var icon = new Image
            {
                Source = "info",
                Opacity = 0.6,
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(IsVisibleProperty, new Binding(nameof(IsIconVisible), source: this));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, icon }
            };
        }
    }
}
