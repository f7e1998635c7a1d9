/*
 * Provides a header control with a bindable right-hand image button and title, and adjusts its
 * XAML-defined navigation bar and each of that bar's children through DeviceUtils as soon as the
 * layout is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxreTix.Utils;

namespace IxreTix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationHeaderView : ContentView
    {
        public static readonly BindableProperty RightButtonProperty =
            BindableProperty.Create(nameof(RightButton), typeof(ImageButton), typeof(NavigationHeaderView));

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationHeaderView));

        public ImageButton RightButton
        {
            get => (ImageButton) GetValue(RightButtonProperty);
            set
            {
                // Returning early on an equal value skips the store and the explicit change
                // notification that follows.
                if (Equals(RightButton, value))
                    return;
                SetValue(RightButtonProperty, value);
                OnPropertyChanged(nameof(RightButton));
            }
        }

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set
            {
                if (Title == value)
                    return;
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public NavigationHeaderView()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because navigationBar and its children
            // exist only once the XAML has loaded.
            DeviceUtils.UpdateHeaderForAndroid(navigationBar);
            foreach (var child in navigationBar.Children)
            {
                DeviceUtils.UpdateHeaderForX(child);
            }
        }
    }
}
