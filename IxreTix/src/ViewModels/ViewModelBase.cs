/*
 * Common base for the page view models. It implements Prism's navigation, lifecycle and activity
 * interfaces with overridable empty defaults, and it holds the navigation service passed in plus
 * an analytics service taken from the application container. It also offers bindable title, busy
 * and paging properties. Setters skip equal values before calling SetProperty, so PropertyChanged
 * and the change callbacks fire only on a real change. Each navigation into a page logs its name
 * and parameters and records it in analytics; overrides of OnNavigatingTo need to call the base to
 * keep this.
 */
using Prism;
using Prism.AppModel;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using ObtaRen.Utils;

namespace IxreTix.ViewModels
{
    public class ViewModelBase : BindableBase, IApplicationLifecycleAware, IActiveAware, INavigationAware, INavigatedAware, INavigatingAware, IDestructible, IConfirmNavigation, IConfirmNavigationAsync, IPageLifecycleAware
    {
        protected INavigationService navigationService { get; }
        protected IAnalyticsService analyticsService { get; }

        private string _title;
        private string _subtitle;
        private string _icon;
        private bool _isBusy;
        private bool _isNotBusy = true;
        private bool _canLoadMore;
        private string _header;
        private string _footer;

        public string Title
        {
            get { return _title; }
            set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; SetProperty(ref _title, value); }
        }
        public string Subtitle
        {
            get { return _subtitle; }
            set { if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return; SetProperty(ref _subtitle, value); }
        }
        public string Icon
        {
            get { return _icon; }
            set { if (string.Equals(_icon, value, StringComparison.Ordinal)) return; SetProperty(ref _icon, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // IsBusy and IsNotBusy set each other; the equality guards stop the loop after one
            // round. A new view model is not busy.
            set { if (_isBusy == value) return; SetProperty(ref _isBusy, value, OnIsBusyChanged); }
        }
        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { if (_isNotBusy == value) return; SetProperty(ref _isNotBusy, value, OnIsNotBusyChanged); }
        }
        public bool CanLoadMore
        {
            get { return _canLoadMore; }
            set { if (_canLoadMore == value) return; SetProperty(ref _canLoadMore, value); }
        }

        public string Header
        {
            get { return _header; }
            set { if (string.Equals(_header, value, StringComparison.Ordinal)) return; SetProperty(ref _header, value); }
        }

        public string Footer
        {
            get { return _footer; }
            set { if (string.Equals(_footer, value, StringComparison.Ordinal)) return; SetProperty(ref _footer, value); }
        }

        /// <summary>
        /// Trace: setting IsBusy to true sets IsNotBusy to false, whose callback assigns true to
        /// IsBusy again, and the guard ignores that.
        /// </summary>
        private void OnIsBusyChanged()
        {
            IsNotBusy = !IsBusy;
        }

        private void OnIsNotBusyChanged()
        {
            IsBusy = !IsNotBusy;
        }

        private bool _isActive;
        /// <summary>
        /// Part of IActiveAware. A change first raises IsActiveChanged, then calls OnIsActive or
        /// OnIsNotActive for subclasses to react.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                SetProperty(ref _isActive, value, OnIsActiveChanged);
            }
        }

        public event EventHandler IsActiveChanged;

        void OnIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive)
                OnIsActive();
            else
                OnIsNotActive();
        }

        protected virtual void OnIsActive() { }
        protected virtual void OnIsNotActive() { }

        public ViewModelBase(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            // The analytics service is resolved from the application's container rather than
            // injected. So App.Current must be the app's App class with IocContainer ready before
            // any view model is built, and derived constructors need only pass the navigation
            // service.
            analyticsService = (App.Current as App).IocContainer.Resolve(typeof(IAnalyticsService)) as IAnalyticsService;
        }

        public virtual void OnNavigatingTo(NavigationParameters parameters)
        {
            var page = GetPageName();
            // For a subscription page opened with a feature and a price, the log reads "Navigated
            // to: Subscription, params=[feature = …; price = …]".
            if (parameters.Any())
            {
                var parametersList = string.Join("; ", parameters.Select(x => $"{x.Key} = {x.Value}"));
                Logger.Info($"Navigated to: {page}, params=[{parametersList}]");
            }
            else
            {
                Logger.Info($"Navigated to: {page}");
            }

            analyticsService.LogNavigation(page);
        }

        protected string GetPageName()
        {
            // Removes every occurrence of "PageViewModel", so "WhatsNewPageViewModel" becomes
            // "WhatsNew". A class name without that text is returned unchanged.
            return GetType().Name.Replace("PageViewModel", "");
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters) { }
        public virtual void OnNavigatedFrom(NavigationParameters parameters) { }
        public virtual void Destroy() { }
        public virtual bool CanNavigate(NavigationParameters parameters) => true;
        /// <summary>
        /// Defers to the synchronous CanNavigate, so overriding CanNavigate alone governs both
        /// checks; by default both allow navigation.
        /// </summary>
        public virtual Task<bool> CanNavigateAsync(NavigationParameters parameters) => Task.FromResult(CanNavigate(parameters));
        public virtual void OnResume() { }
        public virtual void OnSleep() { }
        public virtual void OnAppearing() { }
        public virtual void OnDisappearing() { }
    }
}
