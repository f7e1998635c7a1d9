// Stand-in for the Android system itself (not to be had here): the main looper thread, the
// lifecycle of the app's application, activities and receivers, broadcasts, alarms, the home
// screen's app widgets and the device state, kept in memory and driven by the host program.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Host
{
    public static class AndroidSystem
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        static readonly List<Activity> activities = new List<Activity>();
        static Thread mainThread;
        static int lastWidgetId;

        // Device settings: IXRETIX_NETWORK=off for no network, IXRETIX_LOCATION=denied for refused
        // location permission; both default to a working device.
        public static bool NetworkConnected { get; set; } = Environment.GetEnvironmentVariable("IXRETIX_NETWORK") != "off";
        public static bool LocationGranted { get; set; } = Environment.GetEnvironmentVariable("IXRETIX_LOCATION") != "denied";
        public static string PushToken { get; set; } = "push-token-0001";
        public static bool KeyboardShown { get; set; }
        public static string PackageName { get; set; } = "pl.obtaren.ixretix";

        public static readonly List<Exception> Crashes = new List<Exception>();
        public static readonly List<string> Toasts = new List<string>();
        public static string Hud { get; set; }
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<Intent> StartedIntents = new List<Intent>();
        public static readonly List<Alarm> Alarms = new List<Alarm>();
        public static readonly SortedDictionary<int, Widget> Widgets = new SortedDictionary<int, Widget>();

        public static Application Application { get; private set; }
        public static Activity CurrentActivity => activities.LastOrDefault();

        public class Alarm
        {
            public AlarmType Type;
            public long TriggerAtMillis;
            public PendingIntent Operation;
        }

        public class Widget
        {
            public Type Provider;
            public Bundle Options;
            public RemoteViews Views;
        }

        // The main thread: everything the app does runs here, posted in order.
        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static void Post(Action action)
        {
            lock (queue)
            {
                if (mainThread == null)
                {
                    mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                    mainThread.Start();
                }
            }
            queue.Add(action);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    AndroidEnvironment.Raise(new RaiseThrowableEventArgs(e));
                }
            }
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => AndroidSystem.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        // Runs the host's action on the main thread and waits for it; its exception is rethrown.
        public static void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        public static T Run<T>(Func<T> func)
        {
            var result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        // Lets the app work until the condition holds on the main thread, or the time is up.
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        // Calls back on the main thread after each interval for as long as it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) timers.Remove(timer);
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // Lifecycle: the process starts with the application's OnCreate.
        public static void StartApplication(Type applicationType) => Run(() =>
        {
            Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.Context = Application;
            Application.OnCreate();
            // Play services issue the device's push token on the first start and hand it to the app's messaging service.
            var messaging = applicationType.Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                .Any(f => ((IntentFilterAttribute)f).Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            if (messaging != null)
                StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    messaging.GetMethod("OnNewToken").Invoke(Activator.CreateInstance(messaging), new object[] { PushToken });
                    return false;
                });
        });

        public static Activity Launch(Type activityType, Bundle savedInstanceState = null) => Run(() =>
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activities.Add(activity);
            activity.PerformCreate(savedInstanceState);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        });

        public static void Back() => Run(() => CurrentActivity?.OnBackPressed());

        public static void Destroy(Activity activity) => Run(() =>
        {
            if (!activities.Remove(activity))
                return;
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
        });

        // Started intents are kept; one for an activity of the app that is not on top launches it.
        internal static void StartActivity(Intent intent)
        {
            lock (StartedIntents) StartedIntents.Add(intent);
            if (intent.Target != null && typeof(Activity).IsAssignableFrom(intent.Target) && CurrentActivity?.GetType() != intent.Target)
                Post(() => Launch(intent.Target));
        }

        // Broadcasts go to a new instance of the receiver the intent names, on the main thread.
        public static void SendBroadcast(Intent intent) => Post(() =>
        {
            if (intent.Target == null || !typeof(BroadcastReceiver).IsAssignableFrom(intent.Target))
                return;
            var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.Target);
            receiver.OnReceive(Application, intent);
        });

        // The home screen: placing a widget gives it an id and sends its provider the update.
        public static int PlaceWidget(Type provider, int minHeight = 110, int maxHeight = 160)
        {
            var id = Run(() =>
            {
                Widgets[++lastWidgetId] = new Widget { Provider = provider, Options = Options(minHeight, maxHeight) };
                return lastWidgetId;
            });
            var intent = new Intent(Application, provider).SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            SendBroadcast(intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
            return id;
        }

        public static void ResizeWidget(int id, int minHeight, int maxHeight)
        {
            var options = Options(minHeight, maxHeight);
            Run(() => Widgets[id].Options = options);
            var intent = new Intent(Application, Widgets[id].Provider).SetAction(AppWidgetManager.ActionAppwidgetUpdateOptions);
            SendBroadcast(intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, id).PutExtra(AppWidgetManager.ExtraAppwidgetOptions, options));
        }

        static Bundle Options(int minHeight, int maxHeight)
        {
            var options = new Bundle();
            options.PutInt(AppWidgetManager.OptionAppwidgetMinHeight, minHeight);
            options.PutInt(AppWidgetManager.OptionAppwidgetMaxHeight, maxHeight);
            return options;
        }

        public static void TapWidget(int id) => Run(() => Widgets[id].Views?.Clicks.Values.FirstOrDefault()?.Send());

        // Lets time pass: every alarm set goes off.
        public static int FireAlarms()
        {
            var due = Run(() =>
            {
                var list = Alarms.ToList();
                Alarms.Clear();
                return list;
            });
            foreach (var alarm in due)
                alarm.Operation.Send();
            return due.Count;
        }

        // The placed widgets as the texts, colours, images and visibility their views were given.
        public static string WidgetsText() => Run(() =>
        {
            var text = new StringBuilder();
            foreach (var pair in Widgets)
            {
                text.AppendLine($"[widget {pair.Value.Provider.Name} #{pair.Key}]");
                pair.Value.Views?.Describe(text, "  ");
            }
            return text.ToString();
        });

        // The app's layout file (Resources/layout beside the program), or null when it is not there.
        internal static XElement Layout(int layoutId)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", ResourceName("Layout", layoutId).ToLowerInvariant() + ".xml");
            return File.Exists(file) ? XDocument.Load(file).Root : null;
        }

        // Names of the app's resource ids, read off its Resource class.
        internal static string ResourceName(string kind, int id)
        {
            var resource = Application?.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType(kind) != null);
            var field = resource?.GetNestedType(kind).GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
            return field?.Name ?? id.ToString();
        }
    }
}
