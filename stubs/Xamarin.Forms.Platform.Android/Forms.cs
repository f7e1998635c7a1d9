// Stand-in for Xamarin.Forms.Platform.Android (not to be had here): Forms.Init gives Xamarin.Forms
// the platform services of the Android stand-in (main-thread dispatch on the looper, timers,
// opening a URI as a started intent, text sizes) and the system resources, and registers the
// exported renderers and effects.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            // Every device is a phone in this stub, unlike Xamarin.Forms, which chooses Phone or
            // Tablet from the screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                             Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !AndroidSystem.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always light here, unlike Xamarin.Forms, which follows the device's
            /// night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => AndroidSystem.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Header => 96,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            // Images are not drawn here, so nothing is downloaded.
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult(Stream.Null);

            /// <summary>
            /// Isolated storage throws in this stub, unlike Xamarin.Forms, which gives the
            /// application's store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) =>
                AndroidSystem.CurrentActivity?.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

            public void StartTimer(TimeSpan interval, Func<bool> callback) => AndroidSystem.StartTimer(interval, callback);

            public void QuitApplication() => AndroidSystem.CurrentActivity?.Finish();

            // Text is measured as 8 units a character and 20 a line.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Sizes come from text length alone here, whereas Xamarin.Forms measures the
                // element's native Android view.
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
                var width = Math.Min(widthConstraint, Math.Max(40, text.Length * 8));
                var lines = double.IsInfinity(width) || width <= 0 ? 1 : Math.Ceiling(text.Length * 8 / width);
                return new SizeRequest(new Size(width, Math.Max(20, lines * 20)));
            }
        }

        class LooperTicker : Ticker
        {
            int generation;

            protected override void EnableTimer()
            {
                var current = ++generation;
                AndroidSystem.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (current != generation)
                        return false;
                    SendSignals();
                    return true;
                });
            }

            protected override void DisableTimer() => generation++;
        }
    }
}
