/*
 * An image button that exposes a bindable IsRefreshing flag, false by default; the setter ignores
 * writes of the current value and otherwise stores it and raises a property-change notification.
 */
using Xamarin.Forms;

namespace IxreTix.Controls
{
    public class RefreshIcon : ImageButton
    {
        public static readonly BindableProperty IsRefreshingProperty =
             BindableProperty.Create(nameof(IsRefreshing),
                                        typeof(bool),
                                        typeof(RefreshIcon),
                                        false, propertyChanged: null);

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set
            {
                // Skipping an unchanged value avoids a redundant SetValue and a duplicate
                // notification.
                if (IsRefreshing == value)
                {
                    return;
                }

                SetValue(IsRefreshingProperty, value);

                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
    }
}
