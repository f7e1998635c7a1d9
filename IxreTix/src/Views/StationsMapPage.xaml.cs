/*
 * Centers a map on the device's location. The constructor wires the navigation command, pads the
 * button row for the bottom safe area, then calls SetupMap quietly at 100 km. The navigation
 * button calls SetupMap again at 30 km with quiet off, so a denied permission then shows an alert.
 * Location errors are logged rather than rethrown.
 */
using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Prism.Commands;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace IxreTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationsMapPage : ContentPage
    {
        private DelegateCommand navigateCommand;

        public DelegateCommand NavigateCommand
        {
            get => navigateCommand;
            set
            {
                // Skips assignment and change notification when the same command instance is set
                // again.
                if (Equals(navigateCommand, value))
                    return;
                navigateCommand = value;
                OnPropertyChanged("NavigateCommand");
            }
        }

        public StationsMapPage()
        {
            InitializeComponent();

            NavigateCommand = new DelegateCommand(() =>
            {
                NavigationButtonClicked();
            });

            // Buttons adjustment
            if (DeviceUtils.SafeAreaBottomInset > 0)
            {
                // Thickness is a struct, so the margin is copied, changed and assigned back;
                // setting buttonGrid.Margin.Bottom directly would not compile.
                var newMargin = buttonGrid.Margin;
                newMargin.Bottom += DeviceUtils.SafeAreaBottomInset;
                buttonGrid.Margin = newMargin;
            }

            SetupMap(100);
        }

        public async void SetupMap(int distanceKm = 100, bool quiet = true)
        {
            try
            {
                // In quiet mode the map first jumps to a fixed center at 300 km, so something is
                // shown while the location is awaited.
                if (quiet)
                {
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(52.228381, 19.100156), Distance.FromKilometers(300)));
                }

                // The cached location is tried first because it needs no new fix; a fresh fix with
                // a 20-second timeout is requested only when it is null.
                var position = await CrossGeolocator.Current.GetLastKnownLocationAsync();
                if (position == null)
                {
                    position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(20));
                }

                if (position == null)
                {
                    // The general handler below catches this, so a missing position is only
                    // logged.
                    throw new Exception("Missing position");
                }

                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude), Distance.FromKilometers(distanceKm)));
            }
            catch (GeolocationException e)
            {
                Logger.Error("Could not get user's position");
                // Only a button-triggered call (quiet false) with denied permission shows the
                // alert; the startup call stays silent.
                if (!quiet && e.Error == GeolocationError.Unauthorized)
                {
                    await Alerts.ShowAlert(IxreTix.Resources.Strings.TurnOnGps, IxreTix.Resources.Strings.GoToSettingsAndAllowGpsAccess, IxreTix.Resources.Strings.Ok);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not get user's position", e);
            }
        }

        private void NavigationButtonClicked()
        {
            SetupMap(30, false);
        }
    }
}
