using Android.Content;
using ObtaRen.Utils;

namespace IxreTix.Droid.Services
{
    /// <summary>
    /// Opens the app's Play Store page; the review page is the same page scrolled to the reviews.
    /// </summary>
    public class StoreService : IStoreService
    {
        public void OpenAppPage()
        {
            OpenStore(string.Empty);
        }

        public void OpenReviewPage()
        {
            OpenStore("&showAllReviews=true");
        }

        private static void OpenStore(string query)
        {
            var activity = MainActivity.Current;
            var uri = Android.Net.Uri.Parse($"market://details?id={activity.PackageName}{query}");
            activity.StartActivity(new Intent(Intent.ActionView, uri));
        }
    }
}
