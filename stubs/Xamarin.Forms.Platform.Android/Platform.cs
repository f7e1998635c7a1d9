// Stand-in for Xamarin.Forms.Platform.Android's activity and platform (not to be had here):
// LoadApplication starts the Forms app; the platform shows its main page and modal pages, lays
// them out on the phone's screen, binds a renderer to each element whose type has an exported
// renderer (or that carries effects), keeps the alerts the app opens and handles the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        FormsApplication application;
        bool started, paused;

        protected void LoadApplication(FormsApplication application)
        {
            this.application = application;
            FormsApplication.SetCurrentApplication(application);
            Platform.Current = new Platform(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
                application?.SendStart();
            started = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
                application?.SendResume();
            paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            application?.SendSleep();
            paused = true;
        }

        // The top page may handle the back button; an open modal page is closed; otherwise the
        // activity finishes.
        public override void OnBackPressed()
        {
            var platform = Platform.Current;
            var top = platform?.VisiblePage;
            if (top != null && top.SendBackButtonPressed())
                return;
            if (platform != null && platform.ModalStack.Count > 0)
            {
                _ = platform.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            Platform.Current?.Clear();
            base.OnDestroy();
        }
    }

    public class Platform : INavigation
    {
        readonly FormsAppCompatActivity activity;
        readonly FormsApplication application;
        readonly List<Page> modals = new List<Page>();
        readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        Page root;

        internal Platform(FormsAppCompatActivity activity, FormsApplication application)
        {
            this.activity = activity;
            this.application = application;
            // Alerts and action sheets are only recorded in Alerts here, unlike Xamarin.Forms,
            // which opens an Android dialog for each.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Alerts.Add(args));
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(FormsApplication.MainPage))
                    SetPage(application.MainPage);
            };
            if (application.MainPage != null)
                SetPage(application.MainPage);
        }

        public static Platform Current { get; internal set; }

        // Open alerts and action sheets (AlertArguments, ActionSheetArguments), the last on top.
        public List<object> Alerts { get; } = new List<object>();

        public Page VisiblePage => Shown(modals.LastOrDefault() ?? root);

        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => (root as NavigationPage)?.Navigation.NavigationStack ?? new List<Page>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            Current != null && Current.renderers.TryGetValue(element, out var renderer) ? renderer : null;

        static Page Shown(Page page) => page is NavigationPage navigation ? Shown(navigation.CurrentPage) : page;

        void SetPage(Page page)
        {
            if (root != null)
                Hide(root);
            foreach (var modal in modals)
                Hide(modal);
            modals.Clear();
            root = page;
            if (page != null)
                Show(page);
        }

        void Show(Page page)
        {
            application.NavigationProxy.Inner = this;
            page.DescendantAdded += OnDescendantAdded;
            page.DescendantRemoved += OnDescendantRemoved;
            Attach(page);
            var metrics = activity.Resources.DisplayMetrics;
            page.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
            page.SendAppearing();
            activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }

        // The keyboard shows while the user types into an entry.
        internal void SetKeyboard(bool shown)
        {
            AndroidSystem.KeyboardShown = shown;
            activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }

        void Hide(Page page)
        {
            page.SendDisappearing();
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantRemoved -= OnDescendantRemoved;
            Detach(page);
        }

        internal void Clear()
        {
            SetPage(null);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);

        void OnDescendantRemoved(object sender, ElementEventArgs e) => Detach(e.Element);

        void Attach(Element element)
        {
            foreach (var visual in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                visual.IsPlatformEnabled = true;
                if (renderers.ContainsKey(visual))
                    continue;
                var type = Registrar.Registered.GetHandlerType(visual.GetType());
                // An element with no exported renderer gets none here unless it has effects,
                // whereas Xamarin.Forms falls back to a default renderer for every element.
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    type = visual.Effects.Count > 0 ? typeof(VisualElementRenderer<VisualElement>) : null;
                if (type == null)
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, activity);
                renderers[visual] = renderer;
                renderer.SetElement(visual);
            }
        }

        void Detach(Element element)
        {
            foreach (var visual in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                if (!renderers.Remove(visual, out var renderer))
                    continue;
                renderer.View.DispatchDetachedFromWindow();
                renderer.Dispose();
            }
        }

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        /// <summary>
        /// The animated flag is ignored and the modal appears at once, unlike Xamarin.Forms, which
        /// animates it when asked.
        /// </summary>
        public Task PushModalAsync(Page modal, bool animated)
        {
            VisiblePage?.SendDisappearing();
            modal.Parent = application;
            modals.Add(modal);
            Show(modal);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// Here too the animated flag is ignored, and the popped page leaves at once.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = modals.Last();
            modals.Remove(modal);
            Hide(modal);
            modal.Parent = null;
            VisiblePage?.SendAppearing();
            return Task.FromResult(modal);
        }

        const string NoNavigationPage = "PushAsync is not supported globally on Android, please use a NavigationPage.";

        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(NoNavigationPage);
        public Task<Page> PopAsync() => throw new InvalidOperationException(NoNavigationPage);
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(NoNavigationPage);
        public Task PopToRootAsync() => throw new InvalidOperationException(NoNavigationPage);
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(NoNavigationPage);
        public Task PushAsync(Page page) => throw new InvalidOperationException(NoNavigationPage);
        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException(NoNavigationPage);
        public void RemovePage(Page page) => throw new InvalidOperationException(NoNavigationPage);
    }
}
