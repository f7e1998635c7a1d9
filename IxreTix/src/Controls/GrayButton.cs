using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// Button the platform renderer greys out when disabled, unless HasDisabledStyle is false.
    /// </summary>
    public class GrayButton : Button
    {
        public static readonly BindableProperty HasDisabledStyleProperty = BindableProperty.Create(
            nameof(HasDisabledStyle),
            typeof(bool),
            typeof(GrayButton),
            true);

        public bool HasDisabledStyle
        {
            get => (bool)GetValue(HasDisabledStyleProperty);
            set => SetValue(HasDisabledStyleProperty, value);
        }
    }
}
