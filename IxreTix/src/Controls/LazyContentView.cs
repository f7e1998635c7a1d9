/*
 * Swaps Content between a spinner and a view supplied later. While LazyView is null, setting
 * ShowSpinner to true puts a running ActivityIndicator in Content and setting it to false clears
 * Content. Once LazyView is set, Content is that view and ShowSpinner changes no longer touch it.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// Shows a spinner (when ShowSpinner) until LazyView is given, then shows LazyView.
    /// </summary>
    public class LazyContentView : ContentView
    {
        public static readonly BindableProperty ShowSpinnerProperty = BindableProperty.Create(
            nameof(ShowSpinner),
            typeof(bool),
            typeof(LazyContentView),
            false,
            propertyChanged: ShowSpinnerChanged);

        public static readonly BindableProperty LazyViewProperty = BindableProperty.Create(
            nameof(LazyView),
            typeof(View),
            typeof(LazyContentView),
            null,
            propertyChanged: LazyViewChanged);

        public bool ShowSpinner
        {
            get => (bool)GetValue(ShowSpinnerProperty);
            set => SetValue(ShowSpinnerProperty, value);
        }

        public View LazyView
        {
            get => (View)GetValue(LazyViewProperty);
            set => SetValue(LazyViewProperty, value);
        }

        private static void ShowSpinnerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (LazyContentView)bindable;
            if (view.LazyView == null)
            {
                view.Content = (bool)newValue ? new ActivityIndicator { IsRunning = true } : null;
            }
        }

        /// <summary>
        /// Setting LazyView back to null clears Content and leaves no spinner, even with
        /// ShowSpinner true, because the spinner is only created when ShowSpinner itself changes.
        /// </summary>
        private static void LazyViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LazyContentView)bindable).Content = (View)newValue;
        }
    }
}
