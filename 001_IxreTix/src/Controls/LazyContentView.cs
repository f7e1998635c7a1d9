using Xamarin.Forms;

namespace IxreTix.Controls
{
    // Shows a spinner (when ShowSpinner) until LazyView is given, then shows LazyView.
    public class LazyContentView : ContentView
    {
        public static readonly BindableProperty ShowSpinnerProperty = BindableProperty.Create(nameof(ShowSpinner), typeof(bool), typeof(LazyContentView), false,
            propertyChanged: (b, o, n) => { var view = (LazyContentView) b; if (view.LazyView == null) view.Content = (bool) n ? new ActivityIndicator { IsRunning = true } : null; });
        public static readonly BindableProperty LazyViewProperty = BindableProperty.Create(nameof(LazyView), typeof(View), typeof(LazyContentView), null,
            propertyChanged: (b, o, n) => ((LazyContentView) b).Content = (View) n);

        public bool ShowSpinner { get => (bool) GetValue(ShowSpinnerProperty); set => SetValue(ShowSpinnerProperty, value); }
        public View LazyView { get => (View) GetValue(LazyViewProperty); set => SetValue(LazyViewProperty, value); }
    }
}
