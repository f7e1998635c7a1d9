// Stand-in for Prism.Forms (not served here): page navigation by registered name (Prism.Navigation).
// The app uses no NavigationPage, so the first page becomes Application.MainPage and every later one
// is pushed modally; going back pops the top modal page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New,
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal NavigationMode Mode { get; set; }

        /// <summary>A missing key reads as null.</summary>
        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// A key added twice throws here, since the values are a dictionary; Prism's parameters
        /// keep a list and accept the repeat.
        /// </summary>
        public void Add(string key, object value) => values.Add(key, value);

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this NavigationParameters parameters) => parameters.Mode;
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface IConfirmNavigation
    {
        bool CanNavigate(NavigationParameters parameters);
    }

    public interface IConfirmNavigationAsync
    {
        Task<bool> CanNavigateAsync(NavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    internal sealed class PageNavigationService : INavigationService
    {
        private readonly IContainerProvider container;
        /// <summary>The page whose view model holds this service; null for the application's own.</summary>
        private readonly Page page;

        public PageNavigationService(IContainerProvider container, Page page)
        {
            this.container = container;
            this.page = page;
        }

        internal static Page CurrentPage(Application application)
        {
            var modalStack = application.MainPage?.Navigation.ModalStack;
            return modalStack?.Count > 0 ? modalStack[modalStack.Count - 1] : application.MainPage;
        }

        public async Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            parameters.Mode = NavigationMode.New;
            var application = Application.Current;
            var current = CurrentPage(application);
            if (!await CanNavigateAsync(current, parameters))
                return;

            // The name is looked up whole, so a path such as A/B or a query string after a
            // question mark is not parsed as Prism's navigation would; an unknown name makes the
            // container throw.
            var newPage = (Page)container.Resolve(typeof(object), name);
            newPage.Appearing += (sender, e) => (newPage.BindingContext as IPageLifecycleAware)?.OnAppearing();
            newPage.Disappearing += (sender, e) => (newPage.BindingContext as IPageLifecycleAware)?.OnDisappearing();
            if (!newPage.IsSet(ViewModelLocator.AutowireViewModelProperty))
                ViewModelLocator.SetAutowireViewModel(newPage, true);

            Invoke<INavigatingAware>(newPage, viewModel => viewModel.OnNavigatingTo(parameters));
            if (current == null)
            {
                application.MainPage = newPage;
            }
            else
            {
                await application.MainPage.Navigation.PushModalAsync(newPage, animated);
                current.SendDisappearing();
            }

            newPage.SendAppearing();
            Invoke<INavigatedAware>(current, viewModel => viewModel.OnNavigatedFrom(parameters));
            Invoke<INavigatedAware>(newPage, viewModel => viewModel.OnNavigatedTo(parameters));
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            parameters.Mode = NavigationMode.Back;
            var application = Application.Current;
            var modalStack = application.MainPage?.Navigation.ModalStack;
            if (modalStack == null || modalStack.Count == 0)
                return false;

            // A page that has another page over it cannot be the one going back.
            var current = modalStack[modalStack.Count - 1];
            if (page != null && page != current && modalStack.Contains(page))
                return false;

            if (!await CanNavigateAsync(current, parameters))
                return false;

            // Popped first, so a page that goes further back on arrival (OnNavigatingTo) pops itself.
            popping = true;
            await application.MainPage.Navigation.PopModalAsync(animated);
            popping = false;
            current.SendDisappearing();
            var previous = CurrentPage(application);
            Invoke<INavigatingAware>(previous, viewModel => viewModel.OnNavigatingTo(parameters));
            Invoke<INavigatedAware>(current, viewModel => viewModel.OnNavigatedFrom(parameters));
            Invoke<INavigatedAware>(previous, viewModel => viewModel.OnNavigatedTo(parameters));
            Invoke<IDestructible>(current, viewModel => viewModel.Destroy());
            CurrentPage(application).SendAppearing();
            return true;
        }

        private static bool popping;

        // The back button popped the page: it and the page shown again learn of it as from GoBackAsync.
        internal static void OnModalPopped(Application application, Page popped)
        {
            if (popping)
                return;
            var parameters = new NavigationParameters { Mode = NavigationMode.Back };
            Invoke<INavigatedAware>(popped, viewModel => viewModel.OnNavigatedFrom(parameters));
            Invoke<INavigatedAware>(CurrentPage(application), viewModel => viewModel.OnNavigatedTo(parameters));
            Invoke<IDestructible>(popped, viewModel => viewModel.Destroy());
        }

        /// <summary>
        /// Only the view model is asked here; Prism asks the page itself too when it implements
        /// either interface.
        /// </summary>
        private static async Task<bool> CanNavigateAsync(Page page, NavigationParameters parameters)
        {
            switch (page?.BindingContext)
            {
                case IConfirmNavigationAsync confirmAsync:
                    return await confirmAsync.CanNavigateAsync(parameters);
                case IConfirmNavigation confirm:
                    return confirm.CanNavigate(parameters);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Only the view model is called here; Prism also calls the page itself when the page
        /// implements the interface.
        /// </summary>
        private static void Invoke<T>(Page page, Action<T> action)
        {
            if (page?.BindingContext is T viewModel)
                action(viewModel);
        }
    }
}
