// Stand-in for Prism.Forms (not served here): lifecycle callbacks a view model can take (Prism.AppModel).
namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }

    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }
}
