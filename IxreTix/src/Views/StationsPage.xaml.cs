/*
 * Code-behind for a station list page. The constructor adjusts the search bar, row height and
 * label size for platform and screen width. It also hooks list scrolling to the view model's
 * LoadMore. On Android it takes a keyboard service from the app's container and listens to its
 * show and hide events only while the page is visible. When the keyboard shows, the station grid
 * is padded at the bottom.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxreTix.ViewModels;
using Common;
using IxreTix.Utils;

namespace IxreTix.Views
{
    public partial class StationsPage : ContentPage
    {
        /// <summary>
        /// Set only on Android; elsewhere it stays null, which both lifecycle overrides check.
        /// </summary>
        IKeyboardService keyboardService;

        public StationsPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                searchBar.TextColor = Color.White;
                searchBar.PlaceholderColor = Color.DarkGray;
                keyboardService = (App.Current as App).IocContainer.Resolve<IKeyboardService>();
            }

            if (DeviceUtils.IsIphoneX)
            {
                switchRow.Height = 80;
            }

            if (DeviceUtils.ScreenWidth <= 320)
            {
                switchLabel.FontSize = 14;
            }

            stationsListView.ItemAppearing += StationsListView_ItemAppearing;
        }

        void StationsListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Without a view model the fallback of Int32.MaxValue keeps the test below from
            // passing. With CellsCount 20, item 19 appearing calls LoadMore.
            int cellsCount = (BindingContext as StationsPageViewModel)?.CellsCount ?? Int32.MaxValue;

            if (e.ItemIndex >= cellsCount - 1)
            {
                (BindingContext as StationsPageViewModel)?.LoadMore();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform != Device.Android || keyboardService == null)
                return;

            // Removed again in OnDisappearing, so a hidden page does not repad the grid.
            keyboardService.Show += KeyboardServiceShow;
            keyboardService.Hide += KeyboardServiceHide;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Device.RuntimePlatform != Device.Android || keyboardService == null)
                return;

            keyboardService.Show -= KeyboardServiceShow;
            keyboardService.Hide -= KeyboardServiceHide;
        }

        void KeyboardServiceShow(object sender, EventArgs e)
        {
            // With a keyboard of 300 and a GPS grid of 50, the padding is 250; a taller grid
            // clamps it to zero.
            double keyboardHeight = Math.Max(0, keyboardService.GetKeyboardHeight() - gpsLocationGrid.Height);
            stationsGrid.Padding = new Thickness(0, 0, 0, keyboardHeight);
        }

        void KeyboardServiceHide(object sender, EventArgs e)
        {
            stationsGrid.Padding = new Thickness(0);
        }
    }
}
