/*
 * Shows a short or long Android toast with the given message on the current activity.
 */
using Android.Widget;
using Common;
using IxreTix.Controls;

namespace IxreTix.Droid.Services
{
    public class ToastService : IToastService
    {
        public void ShowToast(string message, bool shortLength)
        {
            Toast.MakeText(MainActivity.Current, message, shortLength ? ToastLength.Short : ToastLength.Long).Show();
        }
    }
}
