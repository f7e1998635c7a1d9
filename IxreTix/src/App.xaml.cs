/*
 * Sets up the Prism application: it registers services and pages in the DryIoc container and then
 * starts the app. RegisterTypes registers most services as shared singletons, the two platform
 * objects from the static fields as instances, and each page for navigation by name. OnInitialized
 * then loads the XAML, switches the purchase product id on Android, runs start-up initialisation,
 * navigates to MainPage and finally hooks a timing callback onto the stations cache. The static
 * InAppBilling and KeyChain fields must be assigned before RegisterTypes runs, because the object
 * each one holds at that moment is what the container hands out.
 */
using Common;
using Plugin.InAppBilling.Abstractions;
using Plugin.KeyChain.Abstractions;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using ObtaRen.Utils;
using IxreTix.Utils;
using IxreTix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Assigned outside this class; reassigning the field after registration does not change
        /// what the container resolves, since the container already holds the earlier object.
        /// </summary>
        public static IInAppBilling InAppBilling;
        public static IKeyChain KeyChain;

        public static string AppSpecification { get; set; }

        public static int BuildNumber = 11;
        public static string Version = "0.9.11";

        /// <summary>
        /// Exposes Prism's protected container and navigation service publicly, so code holding the
        /// App instance can resolve services and navigate.
        /// </summary>
        public IContainerProvider IocContainer => Container;
        public INavigationService Navigation => NavigationService;

        /// <summary>
        /// Forwards a null initializer, so no platform-specific registrations are supplied.
        /// </summary>
        public App() : this(null) { }
        public App(IPlatformInitializer initializer) : base(initializer) { }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each singleton is created once and then shared by every type that resolves that
            // interface.
            containerRegistry.RegisterSingleton<IFileSystem, FileSystem>();
            containerRegistry.RegisterSingleton<ISettingsService, SettingsService>();
            containerRegistry.RegisterSingleton<ISmogService, OpenAirQualityService>();
            containerRegistry.RegisterSingleton<IStationsCache, StationsCache>();
            containerRegistry.RegisterSingleton<INotificationUtils, NotificationUtils>();
            containerRegistry.RegisterInstance(InAppBilling);
            containerRegistry.RegisterInstance(KeyChain);
            containerRegistry.RegisterSingleton<IInAppBillingVerifyPurchase, ReceiptVerifier>();
            containerRegistry.RegisterSingleton<IInAppPurchaseService, InAppPurchaseService>();

            // Each page is registered under its type name, which is why NavigateAsync below can
            // use the plain string "MainPage".
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<WhatsNewPage>();
            containerRegistry.RegisterForNavigation<SubscriptionPage>();
            containerRegistry.RegisterForNavigation<AirQualityPage>();
            containerRegistry.RegisterForNavigation<NotificationSettingsPage>();
            containerRegistry.RegisterForNavigation<StationsPage>();
            containerRegistry.RegisterForNavigation<InfoPage>();
            containerRegistry.RegisterForNavigation<StationsMapPage>();
            containerRegistry.RegisterForNavigation<RankingPage>();
            containerRegistry.RegisterForNavigation<AirQualityNormsInfoPage>();
            containerRegistry.RegisterForNavigation<AirQualityIndexesInfoPage>();
            containerRegistry.RegisterForNavigation<ThirdPartyLibrariesPage>();
        }

        /// <summary>
        /// async void: the caller does not wait for the awaited navigation.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Runs before start-up initialisation and navigation, so both happen after the
                // Android product id is set.
                IocContainer.Resolve<IInAppPurchaseService>().ChangeToAndroidId();
                Logger.Info("Changed product id for Android");
            }

            // Services initialization, method can be used after services registering
            IocContainer.Resolve<StartAppInitializer>().PerformInitialization();

            // Navigation
            await NavigationService.NavigateAsync("MainPage");

            // Resolves the same singleton registered in RegisterTypes, so the callback applies to
            // every user of the cache.
            var stationCache = IocContainer.Resolve<IStationsCache>();
            // The handler is attached only after navigation to MainPage has completed.
            stationCache.OnLoadedStations = (seconds) =>
            {
                // Nothing is logged while AnalyticsService is null; seconds are sent with two
                // decimals, e.g. 3.456 becomes "3.46".
                Logger.AnalyticsService?.LogEvent(AnalyticsEvents.MeasuredFetchingTime,
                    new Dictionary<string, string> { [AnalyticsParameters.Value] = $"{seconds:F2}" });
            };
        }
    }
}
