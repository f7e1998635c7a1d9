/*
 * A text cell with three two-way boolean bindable properties. Each one is wrapped by a CLR
 * property that skips values equal to the current one. The cell also resets its iOS default
 * background to transparent whenever its binding context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace IxreTix.Cells
{
    public class TextCellWithChevron : TextCell
    {
        public static readonly BindableProperty HasChevronProperty = BindableProperty.Create(
            "HasChevronProperty",
            typeof(bool),
            typeof(TextCellWithChevron),
            false,
            BindingMode.TwoWay);

        public static readonly BindableProperty SmallFontProperty = BindableProperty.Create(
            "SmallFontProperty",
            typeof(bool),
            typeof(TextCellWithChevron),
            false,
            BindingMode.TwoWay);

        public static readonly BindableProperty WordWrapProperty = BindableProperty.Create(
            "WordWrap",
            typeof(bool),
            typeof(TextCellWithChevron),
            false,
            BindingMode.TwoWay);

        public bool HasChevron
        {
            get => (bool)GetValue(HasChevronProperty);
            set
            {
                // Returning early on an equal value avoids a redundant SetValue and the extra
                // change notification below.
                if (HasChevron == value)
                    return;

                SetValue(HasChevronProperty, value);
                // Raises PropertyChanged under the caller's member name, HasChevron. This is in
                // addition to whatever SetValue raises for the bindable property.
                OnPropertyChanged();
            }
        }

        public bool SmallFont
        {
            get => (bool)GetValue(SmallFontProperty);
            set
            {
                if (SmallFont == value)
                    return;

                SetValue(SmallFontProperty, value);
                OnPropertyChanged();
            }
        }

        public bool WordWrap
        {
            get => (bool)GetValue(WordWrapProperty);
            set
            {
                if (WordWrap == value)
                    return;

                SetValue(WordWrapProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This runs after the base handler on every binding context change. The On<iOS>()
            // platform configuration applies only when running on iOS.
            this.On<iOS>().SetDefaultBackgroundColor(Color.Transparent);
        }
    }
}
