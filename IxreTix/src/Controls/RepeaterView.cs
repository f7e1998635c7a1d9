/*
 * Builds one SingleMeasureView child per sensor reading each time the bindable Items list is
 * replaced. The ItemsChanged callback clears the old children, formats each value and norm to one
 * decimal place, and takes the value colour from ColorHelper using the sensor's name, value and
 * norm. On Android it also gives the last view a right margin.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Models;
using IxreTix.Resources;
using System;
using IxreTix.Helpers;

namespace IxreTix.Controls
{
    public class RepeaterView : StackLayout
    {
        public IList<StationSensorData> Items
        {
            get => (IList<StationSensorData>)GetValue(ItemsProperty);
            set
            {
                // Equals compares list references here, so adding to or removing from the same
                // list instance does not rebuild the children.
                if (Equals(Items, value))
                {
                    return;
                }

                SetValue(ItemsProperty, value);

                OnPropertyChanged(nameof(Items));
            }
        }

        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            "Items",
            typeof(IList<StationSensorData>),
            typeof(RepeaterView),
            defaultValue: null,
            propertyChanged: ItemsChanged);

        private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeaterView = bindable as RepeaterView;
            // Clearing first keeps views from a previous list from staying next to the new ones,
            // and leaves the layout empty when Items is null.
            repeaterView.Children.Clear();

            if (repeaterView.Items == null)
            {
                return;
            }

            foreach (var sensor in repeaterView.Items)
            {
                var norm = sensor.Norm.HasValue ? Math.Round(sensor.Norm.Value, 1).ToString() : Strings.NoDataShort;
                // A norm of 10000.0, or one such as 9999.96 that rounds to 10000, prints as
                // "10000" and is shortened to "10k"; a missing norm shows Strings.NoDataShort
                // instead.
                norm = norm == "10000" ? "10k" : norm;

                repeaterView.Children.Add(new SingleMeasureView
                {
                    Title = sensor.Name,
                    Value = Math.Round(sensor.Value, 1).ToString(),
                    Norm = norm,
                    ValueColor = GetColor(sensor)
                });
            }

            if (Device.RuntimePlatform == Device.Android && repeaterView.Children.Any())
            {
                // The Any() check keeps Last() from throwing when the list is empty.
                repeaterView.Children.Last().Margin = new Thickness(0, 0, 15, 0);
            }
        }

        private static Color GetColor(StationSensorData sensorData)
        {
            return ColorHelper.SensorToColor(sensorData.Name, sensorData.Value, sensorData.Norm);
        }
    }
}
