// Stand-in for Mono.Android's Android.Views, Android.Views.Animations, Android.Views.InputMethods
// and Android.Animation (not to be had here): views as plain objects; Invalidate draws a view at
// once on a Canvas that keeps the operations (View.Drawn); animators run on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public enum DescendantFocusability
    {
        BlockDescendants = 393216
    }

    public class View : Java.Lang.Object
    {
        ViewTreeObserver observer;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public bool SaveEnabled { get; set; } = true;
        public float Elevation { get; set; }
        public Color BackgroundColor { get; private set; }
        public int[] Padding { get; private set; } = new int[4];
        public Animations.Animation Animation { get; private set; }
        public bool WillNotDraw { get; private set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<string> Drawn { get; private set; } = new List<string>();
        public ViewTreeObserver ViewTreeObserver => observer ??= new ViewTreeObserver();
        internal List<View> Children { get; } = new List<View>();

        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
            foreach (var child in Children.ToList())
                child.Draw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        // The touch goes to the children drawn last first, then to the view itself.
        public bool DispatchTouchEvent(MotionEvent e) => Children.AsEnumerable().Reverse().Any(c => c.DispatchTouchEvent(e)) || OnTouchEvent(e);

        protected virtual void OnDetachedFromWindow()
        {
        }

        public void DispatchDetachedFromWindow()
        {
            foreach (var child in Children.ToList())
                child.DispatchDetachedFromWindow();
            OnDetachedFromWindow();
        }

        public virtual IParcelable OnSaveInstanceState() => new Bundle();

        public virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        // Draws the view at once; a view without a size is drawn at the screen's width, 300 px high.
        public void Invalidate()
        {
            var ops = new List<string>();
            Draw(new Canvas(Width > 0 ? Width : Context.Resources.DisplayMetrics.WidthPixels, Height > 0 ? Height : 300, ops));
            Drawn = ops;
        }

        public void PostInvalidateOnAnimation() => AndroidSystem.Post(Invalidate);

        /// <summary>
        /// Does nothing in this stub, unlike Android, which marks the view so that the next layout
        /// pass measures and lays it out again.
        /// </summary>
        public void ForceLayout()
        {
        }

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public virtual void SetPadding(int left, int top, int right, int bottom) => Padding = new[] { left, top, right, bottom };

        public void StartAnimation(Animations.Animation animation) => Animation = animation;

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var metrics = Context.Resources.DisplayMetrics;
            // A shown keyboard is taken to cover the lower two fifths of the screen, so a screen
            // 2000 px high gives a visible frame 1200 px high.
            outRect.Set(0, 0, metrics.WidthPixels, AndroidSystem.KeyboardShown ? metrics.HeightPixels * 3 / 5 : metrics.HeightPixels);
        }

        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

        // Views of an inflated layout are made when first looked up.
        public T FindViewById<T>(int id) where T : View
        {
            var found = Find(id);
            if (found == null && this is LayoutInflater.InflatedLayout)
            {
                // Android returns null for an id that is not in the hierarchy. Here an inflated
                // layout builds the view through T's constructor that takes a Context, so T needs
                // such a constructor, and the new view is added as a child so that later lookups
                // find it.
                found = (View)Activator.CreateInstance(typeof(T), Context);
                found.Id = id;
                Children.Add(found);
            }
            return (T)found;
        }

        View Find(int id) => Id == id ? this : Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public DescendantFocusability DescendantFocusability { get; set; }

        public void AddView(View child) => Children.Add(child);

        public void RemoveView(View child) => Children.Remove(child);

        public void SetClipToPadding(bool clipToPadding) { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context context, int themeResId) : base(context)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public View DecorView { get; }
        public Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Add(listener);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);

        public void DispatchOnGlobalLayout() => listeners.ToList().ForEach(l => l.OnGlobalLayout());

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        /// <summary>
        /// Unlike Android, which attaches the inflated views to a non-null root, this stub ignores
        /// root and returns an empty layout that only records the resource id.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => new InflatedLayout(context) { Layout = resource };

        internal class InflatedLayout : ViewGroup
        {
            public InflatedLayout(Context context) : base(context)
            {
            }

            public int Layout { get; set; }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public MotionEventActions Action { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, x = x, y = y };

        public float GetX() => x;
        public float GetY() => y;
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1
    }

    public enum RepeatMode
    {
        Restart = 1
    }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public long Duration { get; set; }
        public RepeatMode RepeatMode { get; set; }
        public int RepeatCount { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText => AndroidSystem.KeyboardShown;
    }
}

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;

        protected void OnEnd() => AnimationEnd?.Invoke(this, EventArgs.Empty);
    }

    // Steps from the first value to the last on the main looper, a frame every 16 ms.
    public class ValueAnimator : Animator
    {
        float[] values;
        long duration = 300;

        public Java.Lang.Object AnimatedValue { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { values = values };

        public ValueAnimator SetDuration(long duration)
        {
            this.duration = duration;
            return this;
        }

        public void Start()
        {
            var start = DateTime.UtcNow;
            AndroidSystem.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                // Progress is linear in time here, unlike Android's default accelerate-decelerate
                // interpolator; 150 ms into the default 300 ms gives a fraction of 0.5.
                var fraction = (float)Math.Min(1, (DateTime.UtcNow - start).TotalMilliseconds / duration);
                // Only the first and last values are used, so OfFloat(0, 5, 1) moves straight from
                // 0 to 1, whereas Android passes through every given value in turn.
                AnimatedValue = Java.Lang.Object.From(values[0] + (values[values.Length - 1] - values[0]) * fraction);
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
                if (fraction < 1)
                    return true;
                OnEnd();
                return false;
            });
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}
