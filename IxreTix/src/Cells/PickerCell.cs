/*
 * Base cell for a value chosen with a picker. The Title setter mirrors into the cell's Text, and
 * Detail shows the subclass's GetValue or, when that returns null, Placeholder. Only RefreshValue
 * recomputes Detail, and it runs here only when Placeholder changes, so a newly picked value shows
 * only after RefreshValue is called. The picker service is taken from App's container when the
 * cell is built, for subclasses to use.
 */
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Cells
{
    /// <summary>
    /// Cell showing Title and the picked value (or Placeholder); a tap opens the subclass's picker.
    /// </summary>
    public abstract class PickerCell : TextCell
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(PickerCell),
            propertyChanged: TitleChanged);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder),
            typeof(string),
            typeof(PickerCell),
            propertyChanged: PlaceholderChanged);

        public static readonly BindableProperty IsOptionalProperty = BindableProperty.Create(
            nameof(IsOptional),
            typeof(bool),
            typeof(PickerCell),
            false);

        /// <summary>
        /// Null when Application.Current is not an App, since the ?. skips the resolve; code using
        /// it has to allow for that.
        /// </summary>
        protected readonly IPickerService pickerService = (Application.Current as App)?.IocContainer.Resolve(typeof(IPickerService)) as IPickerService;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsOptional
        {
            get => (bool)GetValue(IsOptionalProperty);
            set => SetValue(IsOptionalProperty, value);
        }

        public string PickerTitle
        {
            get => Title;
        }

        public void RefreshValue()
        {
            // Only null falls back to Placeholder; an empty string from GetValue is shown as an
            // empty Detail.
            Detail = GetValue() ?? Placeholder;
        }

        protected abstract string GetValue();

        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PickerCell)bindable).Text = (string)newValue;
        }

        private static void PlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PickerCell)bindable).RefreshValue();
        }
    }
}
