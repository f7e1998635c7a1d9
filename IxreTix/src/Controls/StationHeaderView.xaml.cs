using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationHeaderView : ContentView
    {
        private CancellationTokenSource tokenSource;

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set
            {
                if (IsRefreshing == value)
                    return;
                SetValue(IsRefreshingProperty, value);
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(
            nameof(IsRefreshing), typeof(bool), typeof(StationHeaderView), false, BindingMode.OneWay);

        public StationHeaderView()
        {
            InitializeComponent();
        }

        private async Task RotateElement(VisualElement element, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                await element.RotateTo(360, 1200, Easing.Linear);
                // Snap back to 0 instantly so the next RotateTo(360) makes a full turn again
                // instead of finishing at once.
                await element.RotateTo(0, 0);
            }

            // Cleared once the loop sees the cancellation after a full 1200 ms turn, unless a new
            // refresh has already started a loop of its own.
            if (tokenSource?.Token == cancellation)
                tokenSource = null;
        }

        protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsRefreshing))
            {
                refreshImage.IsRefreshing = IsRefreshing;
                if (Device.RuntimePlatform == Device.Android)
                    return;

                // A source not yet cancelled means a loop is still running, so a second one is
                // not started; a cancelled one only finishes its last turn.
                if (IsRefreshing && (tokenSource == null || tokenSource.IsCancellationRequested))
                {
                    tokenSource = new CancellationTokenSource();
                    await RotateElement(refreshImage, tokenSource.Token);
                }
                else if (!IsRefreshing)
                {
                    tokenSource?.Cancel();
                }
            }
        }
    }
}
