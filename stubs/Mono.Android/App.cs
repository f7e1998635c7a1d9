// Stand-in for Mono.Android's Android.App (not to be had here): application and activity
// lifecycles, pending intents, alarms, notification channels and dialogs, as the app calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call) => callbacks.ToList().ForEach(call);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Service : ContextWrapper
    {
    }

    // The base lifecycle methods report to the application's callbacks, as Android's do.
    public class Activity : ContextThemeWrapper
    {
        Window window;

        public Window Window => window ??= new Window(this);

        protected virtual void OnCreate(Bundle savedInstanceState) =>
            AndroidSystem.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => AndroidSystem.Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => AndroidSystem.Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => AndroidSystem.Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => AndroidSystem.Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => AndroidSystem.Application?.Dispatch(c => c.OnActivityDestroyed(this));

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            AndroidSystem.Post(() => AndroidSystem.Destroy(this));
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly bool broadcast;

        PendingIntent(Intent intent, bool broadcast)
        {
            Intent = intent;
            this.broadcast = broadcast;
        }

        public Intent Intent { get; }

        /// <summary>
        /// requestCode and flags are ignored and every call makes a new object, unlike Android,
        /// which hands back the existing PendingIntent when an equal intent and request code were
        /// used before.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, true);

        public void Send()
        {
            if (broadcast)
                AndroidSystem.SendBroadcast(Intent);
            else
                AndroidSystem.StartActivity(Intent);
        }
    }

    public enum AlarmType
    {
        Rtc = 1
    }

    public class AlarmManager : Java.Lang.Object
    {
        public static AlarmManager FromContext(Context context) => new AlarmManager();

        // An alarm for the same target replaces the one set before.
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (AndroidSystem.Alarms)
            {
                // Only the target type and action are compared, while Android cancels an earlier
                // alarm whose PendingIntent matches in full, including data, type, categories and
                // request code.
                AndroidSystem.Alarms.RemoveAll(a => a.Operation.Intent.Target == operation.Intent.Target && a.Operation.Intent.Action == operation.Intent.Action);
                AndroidSystem.Alarms.Add(new AndroidSystem.Alarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation });
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The channel is not registered anywhere in this stub, unlike Android, which creates the
        /// channel on API 26 and later.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    // An open dialog is on the screen until one of its buttons is pressed or it is cancelled.
    public class Dialog : Java.Lang.Object
    {
        protected readonly List<KeyValuePair<string, Action>> buttons = new List<KeyValuePair<string, Action>>();

        public Dialog(Context context)
        {
        }

        public string Title { get; private set; }
        public View View { get; protected set; }
        public IEnumerable<string> Buttons => buttons.Select(b => b.Key);

        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;

        public void Show()
        {
            lock (AndroidSystem.Dialogs) AndroidSystem.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            lock (AndroidSystem.Dialogs) AndroidSystem.Dialogs.Remove(this);
        }

        public void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Press(string button)
        {
            var action = buttons.First(b => string.Equals(b.Key, button, StringComparison.OrdinalIgnoreCase)).Value;
            Dismiss();
            action();
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            /// <summary>
            /// The theme resource id is ignored.
            /// </summary>
            public Builder(Context context, int themeResId)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            /// <summary>
            /// The flag is ignored, so the dialog stays cancellable, unlike Android, where false
            /// stops the back key and outside touches from cancelling it.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            Builder Button(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add(new KeyValuePair<string, Action>(text, () => handler?.Invoke(dialog, new DialogClickEventArgs())));
                return this;
            }
        }
    }

    public class DateSetEventArgs : EventArgs
    {
        public DateSetEventArgs(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context) { Dialog = this };
            View = DatePicker;
            buttons.Add(new KeyValuePair<string, Action>("OK", () => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.DateTime))));
            buttons.Add(new KeyValuePair<string, Action>("Cancel", () => Cancel()));
        }

        public DatePicker DatePicker { get; }

        public void UpdateDate(DateTime date) => DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);

        public virtual void OnDateChanged(DatePicker view, int year, int month, int dayOfMonth)
        {
        }
    }

    public class TimeSetEventArgs : EventArgs
    {
        public TimeSetEventArgs(int hourOfDay, int minute)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
        }

        public int HourOfDay { get; }
        public int Minute { get; }
    }

    public class TimePickerDialog : AlertDialog
    {
        /// <summary>
        /// is24HourView is ignored and no picker view is set, unlike Android, which shows a time
        /// picker in the chosen clock format.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            Hour = hourOfDay;
            Minute = minute;
            buttons.Add(new KeyValuePair<string, Action>("OK", () => callBack?.Invoke(this, new TimeSetEventArgs(Hour, Minute))));
            buttons.Add(new KeyValuePair<string, Action>("Cancel", () => Cancel()));
        }

        public int Hour { get; set; }
        public int Minute { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
    }
}
