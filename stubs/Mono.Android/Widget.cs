// Stand-in for Mono.Android's Android.Widget, Android.Appwidget and Android.Text (not to be had
// here): widgets as plain views, toasts kept by the system, RemoteViews recording what the app
// sets on each view id, and the app-widget manager of the home screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// Context and duration are ignored; Show only appends the text to AndroidSystem.Toasts, so
        /// nothing is displayed or taken away later.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            lock (AndroidSystem.Toasts) AndroidSystem.Toasts.Add(text);
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public Color TextColor { get; private set; } = Color.Black;
        public Text.InputTypes InputType { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;

        protected override void OnDraw(Canvas canvas) => canvas.DrawText(Text ?? "", 0, 0, new Paint { Color = TextColor });
        public void SetTextColor(Color color) => TextColor = color;
        public void SetRawInputType(Text.InputTypes type) => InputType = type;

        public sealed class BufferType
        {
            public static readonly BufferType Editable = new BufferType();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Switch : Button
    {
        public Switch(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }
        public Drawable TrackDrawable { get; } = new Drawable();
        public Drawable ThumbDrawable { get; } = new Drawable();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public enum ShowDividers
    {
        None = 0
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public ShowDividers ShowDividers { get; set; }
        public int DividerPadding { get; set; }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        public int DividerHeight { get; set; } = 1;
        public Drawable Divider { get; set; }

        public void SetHeaderDividersEnabled(bool headerDividersEnabled) { }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context)
        {
        }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get; set; }
        public string[] DisplayedValues { get; private set; }

        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
    }

    public class DatePicker : View
    {
        public DatePicker(Context context) : base(context)
        {
        }

        internal DatePickerDialog Dialog { get; set; }
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public DateTime DateTime { get; private set; } = DateTime.Today;

        // Months are zero-based, as in Java; the date is kept within MinDate and MaxDate.
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var date = new DateTime(year, month + 1, dayOfMonth);
            var ms = new DateTimeOffset(date).ToUnixTimeMilliseconds();
            // A MaxDate of 0 counts as no upper limit. MinDate defaults to 0, so dates before the
            // Unix epoch are raised to its local date, whereas Android's default minimum is the
            // start of 1900.
            if (MaxDate > 0 && ms > MaxDate)
                date = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
            if (ms < MinDate)
                date = DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
            DateTime = date;
            Dialog?.OnDateChanged(this, date.Year, date.Month - 1, date.Day);
        }
    }

    // Records every call by view id; Describe writes them out in the order the views were first set.
    public class RemoteViews : Java.Lang.Object, IParcelable
    {
        readonly List<int> order = new List<int>();
        readonly Dictionary<int, Dictionary<string, string>> views = new Dictionary<int, Dictionary<string, string>>();
        readonly Dictionary<int, List<RemoteViews>> children = new Dictionary<int, List<RemoteViews>>();

        public RemoteViews(string packageName, int layoutId)
        {
            LayoutId = layoutId;
        }

        public int LayoutId { get; }
        public Dictionary<int, PendingIntent> Clicks { get; } = new Dictionary<int, PendingIntent>();

        public string Get(int viewId, string what) => views.TryGetValue(viewId, out var v) && v.TryGetValue(what, out var s) ? s : null;

        void Set(int viewId, string what, string value)
        {
            if (!views.ContainsKey(viewId))
            {
                order.Add(viewId);
                views[viewId] = new Dictionary<string, string>();
            }
            views[viewId][what] = value;
        }

        public void SetTextViewText(int viewId, string text) => Set(viewId, "text", text);
        public void SetTextColor(int viewId, Color color) => Set(viewId, "color", color.ToString());
        public void SetImageViewResource(int viewId, int srcId) => Set(viewId, "image", AndroidSystem.ResourceName("Drawable", srcId));
        public void SetViewVisibility(int viewId, ViewStates visibility) => Set(viewId, "visibility", visibility.ToString());
        public void SetViewPadding(int viewId, int left, int top, int right, int bottom) => Set(viewId, "padding", $"{left},{top},{right},{bottom}");
        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => Clicks[viewId] = pendingIntent;

        public void AddView(int viewId, RemoteViews nestedView)
        {
            Set(viewId, "children", null);
            if (!children.ContainsKey(viewId))
                children[viewId] = new List<RemoteViews>();
            children[viewId].Add(nestedView);
        }

        public void RemoveAllViews(int viewId)
        {
            Set(viewId, "children", null);
            children.Remove(viewId);
        }

        // A view is left out when it, or a view around it in the layout, is gone.
        internal void Describe(StringBuilder text, string indent)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var layout = AndroidSystem.Layout(LayoutId);
            var set = order.ToDictionary(id => AndroidSystem.ResourceName("Id", id), id => views[id].GetValueOrDefault("visibility"));
            string Id(XElement e) => ((string)e.Attribute(android + "id"))?.Split('/').Last();
            bool Gone(string name) => name != null && (set.GetValueOrDefault(name) ?? (string)layout?.DescendantsAndSelf().FirstOrDefault(e => Id(e) == name)?.Attribute(android + "visibility"))?.ToLowerInvariant() == "gone";
            bool Hidden(string name) => Gone(name) || layout?.DescendantsAndSelf().FirstOrDefault(e => Id(e) == name)?.Ancestors().Any(e => Gone(Id(e))) == true;
            foreach (var id in order)
            {
                var name = AndroidSystem.ResourceName("Id", id);
                var parts = views[id].Where(p => p.Key != "visibility" && p.Value != null).Select(p => p.Key == "text" ? $"\"{p.Value}\"" : $"{p.Key}={p.Value}").ToList();
                children.TryGetValue(id, out var list);
                if (Hidden(name) || parts.Count == 0 && list == null)
                    continue;
                text.AppendLine($"{indent}{name}: {string.Join(" ", parts)}");
                foreach (var child in list ?? new List<RemoteViews>())
                    child.Describe(text, indent + "  ");
            }
        }
    }
}

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetUpdateOptions = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        public const string ExtraAppwidgetIds = "appWidgetIds";
        public const string ExtraAppwidgetId = "appWidgetId";
        public const string ExtraAppwidgetOptions = "appWidgetOptions";
        public const string OptionAppwidgetMinHeight = "appWidgetMinHeight";
        public const string OptionAppwidgetMaxHeight = "appWidgetMaxHeight";

        static readonly AppWidgetManager instance = new AppWidgetManager();

        public static AppWidgetManager GetInstance(Context context) => instance;

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (AndroidSystem.Widgets)
                return AndroidSystem.Widgets.Where(w => w.Value.Provider.FullName == provider.ClassName).Select(w => w.Key).ToArray();
        }

        public Bundle GetAppWidgetOptions(int appWidgetId)
        {
            lock (AndroidSystem.Widgets)
                return AndroidSystem.Widgets.TryGetValue(appWidgetId, out var widget) ? widget.Options : new Bundle();
        }

        public void UpdateAppWidget(int appWidgetId, Widget.RemoteViews views)
        {
            lock (AndroidSystem.Widgets)
                if (AndroidSystem.Widgets.TryGetValue(appWidgetId, out var widget))
                    widget.Views = views;
        }
    }

    // Dispatches the app-widget broadcasts to OnUpdate and OnAppWidgetOptionsChanged.
    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var manager = AppWidgetManager.GetInstance(context);
            // Only the update and options broadcasts are handled; Android's provider also passes
            // the deleted, enabled, disabled and restored broadcasts on to callbacks that this
            // stub lacks.
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate)
            {
                var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
                if (ids != null && ids.Length > 0)
                    OnUpdate(context, manager, ids);
            }
            else if (intent.Action == AppWidgetManager.ActionAppwidgetUpdateOptions)
            {
                // This is called even when the intent lacks the id or the options, giving id 0 or
                // a null bundle, whereas Android calls it only when both extras are present.
                OnAppWidgetOptionsChanged(context, manager, intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, 0),
                    intent.GetBundleExtra(AppWidgetManager.ExtraAppwidgetOptions));
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }

        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagNoSuggestions = 524288
    }

    public class TextPaint : Paint
    {
    }

    public class Layout : Java.Lang.Object
    {
        public sealed class Alignment
        {
            public static readonly Alignment AlignCenter = new Alignment();
        }
    }

    public class StaticLayout : Layout
    {
        readonly string[] lines;
        readonly TextPaint paint;

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            // Width, alignment, spacing and padding are ignored, so lines break only at '\n' and
            // are never wrapped to the given width as Android does.
            lines = source.Split('\n');
            this.paint = paint;
        }

        /// <summary>
        /// Each line counts as 1.2 times the text size, whatever the spacing arguments were, so 3
        /// lines at a text size of 40 give a height of 144.
        /// </summary>
        public int Height => (int)(lines.Length * paint.TextSize * 1.2f);

        public void Draw(Canvas canvas)
        {
            for (var i = 0; i < lines.Length; i++)
                canvas.DrawText(lines[i], 0, (i + 1) * paint.TextSize * 1.2f, paint);
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>
        /// Always true, unlike Android, which follows the user's time-format setting.
        /// </summary>
        public static bool Is24HourFormat(Context context) => true;
    }
}
