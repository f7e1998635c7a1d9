// Stand-in for Xamarin.Forms.Platform.Android's renderers (not to be had here): a renderer is a
// native view bound to its element; it gets OnElementChanged when bound, every property change of
// the element, its size in pixels from the element's bounds, and the element's platform effects.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AListView = Android.Widget.ListView;
using ASwitch = Android.Widget.Switch;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }

    // What every renderer does with its element, whatever native view it is.
    static class RendererBinding
    {
        static readonly FieldInfo routingInner = typeof(RoutingEffect).GetField("Inner", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Bind(IVisualElementRenderer renderer, VisualElement old, VisualElement element, PropertyChangedEventHandler changed, Action elementChanged)
        {
            if (old != null)
                old.PropertyChanged -= changed;
            if (element != null)
                element.PropertyChanged += changed;
            elementChanged();
            if (element != null)
            {
                UpdateSize(renderer);
                element.EffectControlProvider = (IEffectControlProvider)renderer;
            }
        }

        public static void UpdateSize(IVisualElementRenderer renderer)
        {
            var density = renderer.View.Context.Resources.DisplayMetrics.Density;
            foreach (var view in new[] { renderer.View, (renderer as IControlHolder)?.Control }.Where(v => v != null))
            {
                // Android views get their width and height from measure and layout passes, but
                // this stub assigns them directly from the element's bounds times the display
                // density.
                view.Width = (int)(Math.Max(0, renderer.Element.Width) * density);
                view.Height = (int)(Math.Max(0, renderer.Element.Height) * density);
            }
        }

        public static void OnPropertyChanged(IVisualElementRenderer renderer, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                UpdateSize(renderer);
                renderer.View.Invalidate();
            }
        }

        public static void RegisterEffect(IVisualElementRenderer renderer, Effect effect)
        {
            if ((effect is RoutingEffect ? routingInner.GetValue(effect) : effect) is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(renderer.View as ViewGroup);
                platformEffect.SetControl((renderer as IControlHolder)?.Control ?? renderer.View);
            }
        }
    }

    interface IControlHolder
    {
        AView Control { get; }
    }

    public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            // Unlike the real renderer, this SetElement raises no ElementChanged event and creates
            // no renderers for the element's children.
            RendererBinding.Bind(this, old, element, OnElementPropertyChanged, () => OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element)));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => RendererBinding.OnPropertyChanged(this, e);

        void IEffectControlProvider.RegisterEffect(Effect effect) => RendererBinding.RegisterEffect(this, effect);

        protected override void Dispose(bool disposing)
        {
            // The real renderer also calls base.Dispose and tears down its trackers, but this stub
            // only unhooks the property handler.
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>, IControlHolder where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }
        AView IControlHolder.Control => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
            RendererBinding.UpdateSize(this);
        }

        protected virtual TNativeView CreateNativeControl() => default;
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override AButton CreateNativeControl() => new AButton(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            if (e.NewElement != null)
                Update();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Update();
        }

        void Update()
        {
            // Only text and enabled state are copied, on every property change. The real button
            // renderer also applies font, colors, image and padding.
            Control.Text = Element.Text;
            Control.Enabled = Element.IsEnabled;
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Control.Text = Element.Text;
        }
    }

    public class SwitchRenderer : ViewRenderer<Switch, ASwitch>
    {
        public SwitchRenderer(Context context) : base(context)
        {
        }

        protected override ASwitch CreateNativeControl() => new ASwitch(Context);

        /// <summary>
        /// No checked-change listener is set, so toggling the native switch never reaches the
        /// element. The real renderer sends that change back to IsToggled.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            if (e.NewElement != null)
                Control.Checked = e.NewElement.IsToggled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Control.Checked = Element.IsToggled;
        }
    }

    // The table's rows are the views its cells' renderers make.
    public class TableViewRenderer : ViewRenderer<TableView, AListView>
    {
        public TableViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new AListView(Context));
            foreach (var cell in e.NewElement.Root.SelectMany(section => section))
            {
                var type = Registrar.Registered.GetHandlerType(cell.GetType()) ?? (cell is TextCell ? typeof(TextCellRenderer) : typeof(CellRenderer));
                // Android's ListView is an AdapterView, and AddView on it throws. The real table
                // renderer supplies its rows through an adapter.
                Control.AddView(((CellRenderer)Activator.CreateInstance(type)).GetCell(cell, null, Control, Context));
            }
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new BaseCellView(context);
    }

    public class TextCellRenderer : CellRenderer
    {
        /// <summary>
        /// The text is copied once, and convertView is ignored. The real text cell renderer reuses
        /// a suitable convertView and updates the view as the cell's properties change.
        /// </summary>
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) =>
            new BaseCellView(context) { MainText = ((TextCell)item).Text, DetailText = ((TextCell)item).Detail };
    }

    public class BaseCellView : global::Android.Widget.LinearLayout
    {
        public BaseCellView(Context context) : base(context)
        {
        }

        /// <summary>
        /// In this stub, these texts and colors are only stored. The real BaseCellView shows them
        /// in its child text views.
        /// </summary>
        public string MainText { get; set; }
        public string DetailText { get; set; }
        public Color MainTextColor { get; private set; }
        public Color DetailTextColor { get; private set; }
        public bool ImageVisible { get; private set; } = true;

        public void SetMainTextColor(Color color) => MainTextColor = color;
        public void SetDetailTextColor(Color color) => DetailTextColor = color;
        public void SetImageVisible(bool visible) => ImageVisible = visible;
    }

    /// <summary>
    /// This is a plain ViewGroup with no content renderer. The real ScrollViewRenderer is a
    /// scrolling Android view that lays out the scroll view's content.
    /// </summary>
    public class ScrollViewRenderer : ViewGroup, IVisualElementRenderer, IEffectControlProvider
    {
        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            RendererBinding.Bind(this, old, element, OnElementPropertyChanged, () => OnElementChanged(new VisualElementChangedEventArgs(old, element)));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => RendererBinding.OnPropertyChanged(this, e);

        void IEffectControlProvider.RegisterEffect(Effect effect) => RendererBinding.RegisterEffect(this, effect);
    }

    /// <summary>
    /// This stub loads no image and sets no click listener. The real renderer shows the Source
    /// image and sends Clicked to the element when tapped.
    /// </summary>
    public class ImageButtonRenderer : global::Android.Widget.ImageButton, IVisualElementRenderer, IEffectControlProvider
    {
        public ImageButtonRenderer(Context context) : base(context)
        {
        }

        public ImageButton Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (ImageButton)element;
            RendererBinding.Bind(this, old, element, OnElementPropertyChanged, () => OnElementChanged(new ElementChangedEventArgs<ImageButton>(old, Element)));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => RendererBinding.OnPropertyChanged(this, e);

        void IEffectControlProvider.RegisterEffect(Effect effect) => RendererBinding.RegisterEffect(this, effect);
    }
}
