/*
 * Opens the app's store page, either for a review or the general listing.
 */
namespace ObtaRen.Utils
{
    public interface IStoreService
    {
        void OpenReviewPage();
        void OpenAppPage();
    }
}
