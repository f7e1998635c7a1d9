/*
 * A Xamarin.Forms map that adds two bindable properties, a list of pin data and a selected
 * station, for a page or view model to bind to. It turns on the user-location display when created
 * on iOS.
 */
using System.Collections.Generic;
using Common.Models;
using IxreTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace IxreTix.Controls
{
    public class StationsMap : Map
    {
        /// <summary>
        /// The default is null, so Stations reads null until a list is bound or assigned.
        /// </summary>
        public static readonly BindableProperty StationsProperty = BindableProperty.Create(nameof(Stations), typeof(IList<PinData>), typeof(StationsMap), null, BindingMode.OneWay);

        public IList<PinData> Stations
        {
            get => (IList<PinData>)GetValue(StationsProperty);
            set
            {
                // Assigning the same list instance again, even after changing its items, returns
                // here and raises no change notification.
                if (Equals(Stations, value))
                    return;

                SetValue(StationsProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty SelectedStationProperty = BindableProperty.Create(nameof(SelectedStation), typeof(Station), typeof(StationsMap), null, BindingMode.OneWay);

        public Station SelectedStation
        {
            get => (Station)GetValue(SelectedStationProperty);
            set
            {
                if (Equals(SelectedStation, value))
                    return;

                SetValue(SelectedStationProperty, value);
                OnPropertyChanged();
            }
        }

        public StationsMap()
        {
			// On other platforms IsShowingUser keeps the map's default.
			if (Device.RuntimePlatform == Device.iOS)
			{
                IsShowingUser = true;
            }
		}
    }
}
