// Stand-in for Prism.Forms (not served here): the application base that builds the container, runs
// the registrations and hands application sleep/resume to the shown page's view model.
using System;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    public abstract class PrismApplicationBase : Application
    {
        public IContainerProvider Container { get; }
        protected INavigationService NavigationService { get; }

        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            var container = CreateContainerExtension();
            Container = container;
            NavigationService = new PageNavigationService(container, null);
            container.RegisterInstance(typeof(INavigationService), NavigationService);
            // A view model gets the navigation service of its own page.
            ViewModelLocator.Factory = (view, viewModelType) =>
                container.Resolve(viewModelType, (typeof(INavigationService), new PageNavigationService(container, view as Page)));
            ModalPopped += (sender, e) => PageNavigationService.OnModalPopped(this, e.Modal);
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();

        /// <summary>
        /// Only the current page's binding context is told of sleep and resume here, whereas Prism
        /// also tells the page itself when it implements IApplicationLifecycleAware.
        /// </summary>
        protected override void OnSleep() =>
            (PageNavigationService.CurrentPage(this)?.BindingContext as IApplicationLifecycleAware)?.OnSleep();

        protected override void OnResume() =>
            (PageNavigationService.CurrentPage(this)?.BindingContext as IApplicationLifecycleAware)?.OnResume();
    }
}
