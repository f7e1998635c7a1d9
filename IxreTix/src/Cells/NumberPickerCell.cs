/*
 * A picker cell holding a nullable integer. The integer is chosen between Minimum and Maximum
 * through the inherited picker service. Tapping opens the picker at the current value, or at
 * StartValue when there is none. The callback stores the pick and refreshes. Bound changes to
 * CurrentValue refresh through the property-changed callback. The shown text is the number's
 * ToString, or null when unset. Nothing here checks that Minimum does not exceed Maximum or that
 * StartValue lies between them.
 */
using Xamarin.Forms;

namespace IxreTix.Cells
{
    public class NumberPickerCell : PickerCell
    {
        /// <summary>
        /// The value the picker opens on while CurrentValue is null; it is never stored as the
        /// cell's value.
        /// </summary>
        public int StartValue
        {
            get { return (int)GetValue(StartValueProperty); }
            set
            {
                if (StartValue == value)
                {
                    return;
                }

                SetValue(StartValueProperty, value);
                OnPropertyChanged(nameof(StartValue));
            }
        }

        public int? CurrentValue
        {
            get { return (int?)GetValue(CurrentValueProperty); }
            set
            {
                // Lifted int? equality treats two nulls as equal, so clearing an already empty
                // cell does nothing.
                if (CurrentValue == value)
                {
                    return;
                }

                SetValue(CurrentValueProperty, value);
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set
            {
                if (Maximum == value)
                {
                    return;
                }

                SetValue(MaximumProperty, value);
                OnPropertyChanged(nameof(Maximum));
            }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set
            {
                if (Minimum == value)
                {
                    return;
                }

                SetValue(MinimumProperty, value);
                OnPropertyChanged(nameof(Minimum));
            }
        }

        protected override void OnTapped()
        {
            // With defaults and no value, the picker opens at 1 within 1 to 10. If CurrentValue is
            // 7, it opens at 7 instead.
            pickerService.ShowNumberPicker(PickerTitle, CurrentValue ?? StartValue, Minimum, Maximum, IsOptional, OnSelected);
        }

        private void OnSelected(int? value)
        {
            CurrentValue = value;
            // Refreshes even when the setter returned early because the same number was picked
            // again.
            RefreshValue();
        }

        protected override string GetValue()
        {
            return CurrentValue?.ToString();
        }

        /// <summary>
        /// Defaults give a range of 1 to 10, matching StartValue's default of 1.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(MinimumProperty), typeof(int), typeof(NumberPickerCell), 1, BindingMode.TwoWay);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(MaximumProperty), typeof(int), typeof(NumberPickerCell), 10, BindingMode.TwoWay);

        /// <summary>
        /// Only CurrentValue has a change callback, so changing the range or StartValue does not
        /// refresh the display.
        /// </summary>
        public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create(nameof(CurrentValueProperty), typeof(int?), typeof(NumberPickerCell), null, BindingMode.TwoWay, propertyChanged: HandleBindingPropertyChangedDelegate);
        public static readonly BindableProperty StartValueProperty = BindableProperty.Create(nameof(StartValueProperty), typeof(int), typeof(NumberPickerCell), 1, BindingMode.TwoWay);

        private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NumberPickerCell)?.RefreshValue();
        }
    }
}
