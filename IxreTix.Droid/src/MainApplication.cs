/*
 * Android application object that sets up the whole process at start. It registers itself for
 * activity lifecycle callbacks so the current-activity plugin follows the activity most recently
 * created, started or resumed. It installs three global exception hooks that all funnel into one
 * handler. It subscribes to two messaging-center notifications, each of which refreshes every
 * home-screen widget type. OnCreate also records display scale and width in DeviceUtils and gives
 * the Logger a file system, and InitializeLibraries then sets the billing, key chain and
 * crash-report hooks on App and Logger.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Common.Models;
using Plugin.CurrentActivity;
using IxreTix.Droid.Widget;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Android.App.Application,
        Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Runs before OnCreate, so App.Version and the spec string built from it and the device's
        /// numeric API level are set before any of OnCreate's setup runs.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
            App.Version = "0.9.11";
            App.AppSpecification = $"Version {App.Version}, Android API {(int)Build.VERSION.SdkInt}";
        }

        public override void OnCreate()
        {
            Logger.Info("On Create");
            base.OnCreate();

            // Registering this object is what makes the OnActivity* methods below run; OnTerminate
            // unregisters it again.
            RegisterActivityLifecycleCallbacks(this);
            FixCalendars();

            // The three hooks cover AppDomain exceptions, unobserved faulted tasks and Java-side
            // throwables; all end in HandleException, but only the Android hook can mark the
            // exception as handled.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Both notifications ignore their payload (the bool flag or the StationAllData) and
            // just push an update to all four widget types.
            MessagingCenter.Subscribe<object, bool>(this, NotificationsKey.WidgetUpdated,
                                                    (x, y) => UpdateWidgets());
            MessagingCenter.Subscribe<object, StationAllData>(this, NotificationsKey.StationDataUpdated,
                                                              (x, y) => UpdateWidgets());

            DeviceUtils.Scale = Resources.DisplayMetrics.ScaledDensity;
            // Width in scale-independent units: for example 1080 pixels at a scaled density of
            // 2.625 gives 411.43, which the cast truncates to 411.
            DeviceUtils.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / DeviceUtils.Scale);

            Logger.FileSystem = new FileSystem();

            // Runs last in OnCreate, so Logger.RecordException and the App billing and key chain
            // objects are assigned only after the steps above.
            InitializeLibraries();
        }

        public override void OnTerminate()
        {
            Logger.Info("On Terminate");
            base.OnTerminate();

            // The analytics event is sent after base.OnTerminate returns, then the lifecycle
            // registration made in OnCreate is undone.
            Logger.AnalyticsService.LogEvent(AnalyticsEvents.ApplicationTerminated);
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity,
                                      Bundle? savedInstanceState)
        {
            // Created, Started and Resumed all set the current activity, so the plugin holds the
            // latest activity to reach any of those states; Paused, Stopped and Destroyed never
            // clear it.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            Logger.Info("On Destroy");
        }
        public void OnActivityPaused(Activity activity) { }
        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }
        public void OnActivitySaveInstanceState(Activity activity,
                                                Bundle outState) { }
        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }
        public void OnActivityStopped(Activity activity) { }

        private void InitializeLibraries()
        {
            App.InAppBilling = new Plugin.InAppBilling.InAppBillingImplementation();
            App.KeyChain = new Plugin.KeyChain.KeyChainImplementation();
            // Wraps each managed exception as a Java Throwable before passing it to Crashlytics,
            // the same conversion HandleException uses.
            Logger.RecordException = ex => Crashlytics.Crashlytics.LogException(Java.Lang.Throwable.FromException(ex));
        }

        private void CurrentDomainUnhandledException(object sender,
                                                     UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a value that is not an Exception arrives in
            // HandleException as null.
            HandleException("CurrentDomainUnhandledException", e.ExceptionObject as Exception);
        }

        private void TaskSchedulerUnobservedTaskException(object? sender,
                                                          UnobservedTaskExceptionEventArgs e)
        {
            HandleException("TaskSchedulerUnobservedTaskException", e.Exception);
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object? sender,
                                                                 RaiseThrowableEventArgs e)
        {
            // Handled becomes true only in the swallowed-stream case; every other exception is
            // left unhandled and the default crash path continues.
            e.Handled = HandleException("UnhandledExceptionRaiser", e.Exception);
        }

        /// <summary>
        /// Returns true only when the exception matches the disposed-stream pattern and is
        /// swallowed; otherwise it logs to Logger and Crashlytics and returns false. A failure
        /// while logging is caught and reduced to a debug message. The AppCrashed event is sent
        /// only on the false path, because the swallowed case returns first, and the
        /// null-conditional call skips it when no analytics service is set.
        /// </summary>
        private bool HandleException(String source,
                                     Exception exception)
        {
            try
            {
                // An `ObjectDisposedException` for `MobileAuthenticatedStream` is swallowed.
                // It prevents from the app closing when the error occurs.
                if (exception is AggregateException aggregateException &&
                    aggregateException.InnerException is ObjectDisposedException objectDisposedException &&
                    objectDisposedException.ObjectName == "MobileAuthenticatedStream")
                {
                    Logger.Info("Swallowed exception");
                    return true;
                }

                Logger.Error(source, exception);
                Crashlytics.Crashlytics.LogException(Java.Lang.Throwable.FromException(exception));
            }
            catch (Exception ex)
            {
                Logger.Debug($"Failed to catch error {ex}");
            }
            Logger.AnalyticsService?.LogEvent(AnalyticsEvents.AppCrashed);

            return false;
        }

        private void UpdateWidgets()
        {
            UpdateWidget(typeof(SmallWidget));
            UpdateWidget(typeof(LargeWidget));
            UpdateWidget(typeof(DarkLargeWidget));
            UpdateWidget(typeof(OldLargeWidget));
        }

        private void UpdateWidget(Type widgetType)
        {
            // Finds the ids of placed widgets for the provider component, whose Java class name is
            // derived from the managed widget type.
            var widgetsIds = AppWidgetManager
                .GetInstance(this)
                .GetAppWidgetIds(new ComponentName(this, Java.Lang.Class.FromType(widgetType).Name));
            // No placed instances of this widget type means no broadcast is sent for it.
            if (widgetsIds.Length == 0)
                return;

            // The intent targets the provider class directly with the standard widget-update
            // action, carrying the ids plus an AppTriggered extra set to true.
            var intent = new Intent(this, widgetType);
            intent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, widgetsIds);
            intent.PutExtra("AppTriggered", true);
            SendBroadcast(intent);
        }

        /// <summary>
        /// Constructs one instance of each listed calendar and discards it, so only the
        /// constructors' side effects matter. They run in order inside a single try; if one
        /// constructor throws, the ones after it are skipped, the exception is dropped and OnCreate
        /// continues.
        /// </summary>
        private void FixCalendars()
        {
            try
            {
                new ThaiBuddhistCalendar();
                new HijriCalendar();
                new HebrewCalendar();
                new JulianCalendar();
                new KoreanCalendar();
                new TaiwanCalendar();
                new PersianCalendar();
                new JapaneseCalendar();
                new UmAlQuraCalendar();
                new ChineseLunisolarCalendar();
                new KoreanLunisolarCalendar();
                new TaiwanLunisolarCalendar();
                new JapaneseLunisolarCalendar();
                new GregorianCalendar();
            }
            catch
            {
            }
        }
    }
}
