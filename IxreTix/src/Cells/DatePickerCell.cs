/*
 * A date picker cell holding a nullable date. Tapping opens the inherited picker service with a
 * range built from AnyTime and OnlyFuture. The range starts from the current date or today. The
 * callback writes the chosen date back and refreshes. Bound changes to CurrentValue refresh
 * through the property-changed callback. The shown text is the date in the short date pattern, or
 * null when unset.
 */
using System;
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class DatePickerCell : PickerCell
    {
        public DateTime? CurrentValue
        {
            get { return (DateTime?)GetValue(CurrentValueProperty); }
            set
            {
                if (Equals(CurrentValue, value))
                {
                    return;
                }

                SetValue(CurrentValueProperty, value);
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        public bool OnlyFuture
        {
            get { return (bool)GetValue(OnlyFutureProperty); }
            set
            {
                if (OnlyFuture == value)
                {
                    return;
                }

                SetValue(OnlyFutureProperty, value);
                OnPropertyChanged(nameof(OnlyFuture));
            }
        }

        public bool AnyTime
        {
            get { return (bool)GetValue(AnyTimeProperty); }
            set
            {
                if (AnyTime == value)
                {
                    return;
                }

                SetValue(AnyTimeProperty, value);
                OnPropertyChanged(nameof(AnyTime));
            }
        }

        protected override void OnTapped()
        {
            // AnyTime takes precedence over OnlyFuture and allows ten years either side of today.
            if (AnyTime)
            {
                pickerService.ShowDatePicker(PickerTitle, CurrentValue ?? DateTime.Today, DateTime.Today.AddYears(-10), DateTime.Today.AddYears(10), OnSelected);
                return;
            }

            // With OnlyFuture true the range is today through ten years ahead. With it false the
            // range is ten years back through today, so future dates are excluded.
            DateTime minDate = OnlyFuture ? DateTime.Today : DateTime.Today.AddYears(-10);
            DateTime maxDate = OnlyFuture ? DateTime.Today.AddYears(10) : DateTime.Today;
            // With no current date the picker opens on today, which lies inside every range built
            // above.
            pickerService.ShowDatePicker(PickerTitle, CurrentValue ?? DateTime.Today, minDate, maxDate, OnSelected);
        }

        private void OnSelected(DateTime? value)
        {
            // A null pick on a required cell is ignored, so the previous date stays.
            if (value == null && !IsOptional)
            {
                return;
            }

            CurrentValue = value;
            RefreshValue();
        }

        protected override string GetValue()
        {
            // "d" is the short date pattern of the current culture, and nothing is appended for
            // the time.
            return CurrentValue?.ToString("d");
        }

        /// <summary>
        /// Registered as "CurrentValueProperty", so the setter raises its own "CurrentValue"
        /// notification.
        /// </summary>
        public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create(nameof(CurrentValueProperty), typeof(DateTime?), typeof(DatePickerCell), null, BindingMode.TwoWay, propertyChanged: HandleBindingPropertyChangedDelegate);
        public static readonly BindableProperty OnlyFutureProperty = BindableProperty.Create(nameof(OnlyFutureProperty), typeof(bool), typeof(DatePickerCell), false, BindingMode.TwoWay);
        public static readonly BindableProperty AnyTimeProperty = BindableProperty.Create(nameof(AnyTimeProperty), typeof(bool), typeof(DatePickerCell), false, BindingMode.TwoWay);

        private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DatePickerCell)?.RefreshValue();
        }
    }
}
