/*
 * Attached TapCommand property that links a command to a view's tap. On each change it reuses the
 * view's first TapGestureRecognizer, or adds one if there is none, and then sets its Command.
 * Repeated sets therefore never stack recognizers, and setting null leaves the recognizer with no
 * command.
 */
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxreTix.Extensions
{
    /// <summary>
    /// Attached TapCommand: runs the command when the view is tapped.
    /// </summary>
    public static class Gestures
    {
        public static readonly BindableProperty TapCommandProperty = BindableProperty.CreateAttached(
            "TapCommand",
            typeof(ICommand),
            typeof(Gestures),
            null,
            propertyChanged: OnTapCommandChanged);

        public static ICommand GetTapCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(TapCommandProperty);
        }

        public static void SetTapCommand(BindableObject view, ICommand value)
        {
            view.SetValue(TapCommandProperty, value);
        }

        private static void OnTapCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast throws InvalidCastException when the property is attached to a bindable
            // object that is not a View, such as a cell.
            var view = (View)bindable;
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null)
            {
                tap = new TapGestureRecognizer();
                view.GestureRecognizers.Add(tap);
            }

            tap.Command = (ICommand)newValue;
        }
    }
}
