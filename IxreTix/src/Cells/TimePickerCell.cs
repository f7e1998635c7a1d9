/*
 * A picker cell that holds an optional time. Tapping it opens the picker service at the current
 * time, or at 16:00 today, with the configured minute step. The selection callback stores the
 * result and refreshes the displayed text, which is the short time pattern in Polish culture, or
 * null when no time is set.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class TimePickerCell : PickerCell
    {
        public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create(
            "CurrentValueProperty",
            typeof(DateTime?),
            typeof(TimePickerCell),
            null,
            BindingMode.TwoWay,
            propertyChanged: CurrentValueChanged);

        public static readonly BindableProperty MinuteIntervalProperty = BindableProperty.Create(
            "MinuteIntervalProperty",
            typeof(int),
            typeof(TimePickerCell),
            1,
            BindingMode.TwoWay);

        public DateTime? CurrentValue
        {
            get => (DateTime?)GetValue(CurrentValueProperty);
            set
            {
                if (CurrentValue == value)
                    return;

                SetValue(CurrentValueProperty, value);
                OnPropertyChanged();
            }
        }

        public int MinuteInterval
        {
            get => (int)GetValue(MinuteIntervalProperty);
            set
            {
                if (MinuteInterval == value)
                    return;

                SetValue(MinuteIntervalProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnTapped()
        {
            // This is the starting point when CurrentValue is null: midnight today plus 16 hours,
            // which is 16:00.
            var defaultValue = DateTime.Today.AddHours(16);
            pickerService.ShowTimePicker(PickerTitle, CurrentValue ?? defaultValue, MinuteInterval, OnSelected);
        }

        private void OnSelected(DateTime? value)
        {
            // A cleared selection is dropped unless the cell is optional, so a required cell keeps
            // its previous time.
            if (!value.HasValue && !IsOptional)
                return;

            CurrentValue = value;
            // Setting CurrentValue already refreshes through CurrentValueChanged. But the setter
            // returns early on an unchanged value, so this call still refreshes in that case.
            RefreshValue();
        }

        protected override string GetValue()
        {
            if (!CurrentValue.HasValue)
                return null;

            // The Polish short time pattern is 24-hour, so 16:05 shows as 16:05 rather than 4:05
            // PM.
            return CurrentValue.Value.ToString("t", new CultureInfo("pl"));
        }

        private static void CurrentValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TimePickerCell)?.RefreshValue();
        }
    }
}
