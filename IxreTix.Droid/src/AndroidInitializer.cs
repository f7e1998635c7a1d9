/*
 * Registers the Android implementations of the shared service interfaces in the Prism container.
 * The analytics service is built first so that Logger and the container share one object.
 */
using Common;
using IxreTix.Droid.Services;
using ObtaRen.Utils;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace IxreTix.Droid
{
    /// <summary>
    /// Prism platform hook; registers the Android services behind the shared interfaces.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var analyticsService = new AnalyticsService();
            Logger.AnalyticsService = analyticsService;
            containerRegistry.RegisterInstance<IAnalyticsService>(analyticsService);
            // Each type below is registered as a singleton, so the container hands out one shared
            // instance per interface.
            containerRegistry.RegisterSingleton<IToastService, ToastService>();
            containerRegistry.RegisterSingleton<IConnectivityService, ConnectivityService>();
            containerRegistry.RegisterSingleton<IKeyboardService, KeyboardService>();
            containerRegistry.RegisterSingleton<IPickerService, PickerService>();
            containerRegistry.RegisterSingleton<IMailFormService, MailFormService>();
            containerRegistry.RegisterSingleton<IProgressService, ProgressService>();
            containerRegistry.RegisterSingleton<IStoreService, StoreService>();
            // The store service is also registered with DependencyService, so code that resolves
            // through DependencyService rather than the container can still reach it.
            DependencyService.Register<IStoreService, StoreService>();
        }
    }
}
