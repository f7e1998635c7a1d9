/*
 * A picker cell whose value can be any object chosen from a bound list. Tapping passes the title,
 * current value, list and optional flag to the inherited picker service, with OnSelected as the
 * callback. OnSelected stores the choice and calls RefreshValue. A change to CurrentValue through
 * its bindable property also calls RefreshValue, so bound updates and picks both reach the display
 * text. That text comes from GetValue.
 */
using System.Collections;
using System.Collections.Generic;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class CustomPickerCell : PickerCell
    {
        public object CurrentValue
        {
            get { return GetValue(CurrentValueProperty); }
            set
            {
                // Skipping equal values avoids a redundant SetValue and a duplicate CurrentValue
                // notification.
                if (Equals(CurrentValue, value))
                {
                    return;
                }

                SetValue(CurrentValueProperty, value);
                // The bindable property is registered under the name "CurrentValueProperty", so
                // this separate notification is needed for "CurrentValue".
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set
            {
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        protected override void OnTapped()
        {
            pickerService.ShowCustomPicker(PickerTitle, CurrentValue, ItemsSource, IsOptional, OnSelected);
        }

        private void OnSelected(object value)
        {
            CurrentValue = value;
            // If the same value is picked again, the setter returns early and no property-changed
            // callback runs, so this explicit call still refreshes.
            RefreshValue();
        }

        protected override string GetValue()
        {
            return CurrentValue?.ToString();
        }

        /// <summary>
        /// The default list is created once with the property, so every cell that never sets
        /// ItemsSource shares that one instance.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSourceProperty), typeof(IList), typeof(CustomPickerCell), new List<string>(), BindingMode.TwoWay);

        public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create(nameof(CurrentValueProperty), typeof(object), typeof(CustomPickerCell), null, BindingMode.TwoWay, propertyChanged: HandleBindingPropertyChangedDelegate);
        private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CustomPickerCell)?.RefreshValue();
        }
    }
}
