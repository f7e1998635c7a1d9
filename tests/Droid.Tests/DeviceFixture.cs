// Starts the replacement server and the app on the Android stand-in the way Android does, once for all tests.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using IxreTix;
using IxreTix.Droid;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Droid.Tests
{
    public class DeviceFixture : IDisposable
    {
        readonly WebApplication server = Server.ServerApp.Start(0);

        public DeviceFixture()
        {
            // Test threads block while they wait for the screen; enough pool threads keep the app's timers on time.
            ThreadPool.SetMinThreads(32, 32);
            // A fresh install: the app keeps its files in the documents folder of an empty home.
            var home = Directory.CreateTempSubdirectory("ixretix-droid").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("IXRETIX_SERVER", server.Urls.First());
            Environment.SetEnvironmentVariable("IXRETIX_GPS", "50.06,19.94");

            AndroidSystem.StartApplication(typeof(MainApplication));
            AndroidSystem.Launch(typeof(MainActivity));
            Assert.True(AndroidSystem.WaitFor(() => Screen.Text().Contains("Kraków Krasińskiego") && Screen.Text().Contains("[alert Update]")));
            Screen.Press("Skip");
        }

        // A user's tap; the app ignores commands that come within 800 ms of the last one.
        public static void Tap(string text)
        {
            Thread.Sleep(900);
            Screen.Tap(text);
        }

        // A user's flip of the switch beside the text, at a user's pace as a tap.
        public static void Flip(string text)
        {
            Thread.Sleep(900);
            Screen.Flip(text);
        }

        public static void WaitForScreen(string text) => Assert.True(AndroidSystem.WaitFor(() => Screen.Text().Contains(text)), Screen.Text());

        public T Resolve<T>() => (T)((App)Xamarin.Forms.Application.Current).IocContainer.Resolve(typeof(T));

        public void Dispose() => server.StopAsync().Wait();
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture> { }
}
