/*
 * Static helpers that log an alert's message and then show it as a dialog on the current
 * application's main page. The no-internet, information, error and warning variants supply
 * localized titles and an OK button.
 */
namespace IxreTix
{
    using System.Threading.Tasks;
    using IxreTix.Resources;
    using Xamarin.Forms;
    using Logger = ObtaRen.Utils.Logger;

    public static class Alerts
    {
        public static Task ShowNoInternet()
        {
            return ShowAlert(Strings.Warning, Strings.NoInternetConnection, Strings.Ok);
        }

        public static Task ShowInformation(string message)
        {
            return ShowAlert(Strings.Information, message, Strings.Ok);
        }

        public static Task ShowError(string message)
        {
            return ShowAlert(Strings.Error, message, Strings.Ok);
        }

        public static Task ShowWarning(string message)
        {
            return ShowAlert(Strings.Warning, message, Strings.Ok);
        }

        /// <summary>
        /// Needs Application.Current.MainPage to be set. The returned task completes when the
        /// dialog is dismissed. Only the message is logged, not the title.
        /// </summary>
        public static Task ShowAlert(string title, string message, string button)
        {
            Logger.Info("Displayed alert: " + message);
            return Application.Current.MainPage.DisplayAlert(title, message, button);
        }

        /// <summary>
        /// The task's result is true when the accept button is pressed and false for cancel.
        /// </summary>
        public static Task<bool> ShowAlert(string title, string message, string accept, string cancel)
        {
            Logger.Info("Displayed alert: " + message);
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
