// The Android services behind the shared interfaces, reached through the running app.
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Widget;
using Common;
using IxreTix.Models;
using IxreTix.Resources;
using ObtaRen.Utils;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Droid.Tests
{
    [Collection("Device")]
    public class AndroidServicesTests
    {
        readonly DeviceFixture device;

        /// <summary>
        /// The DeviceFixture comes from the "Device" collection, so the app started there is shared
        /// by every test class in that collection.
        /// </summary>
        public AndroidServicesTests(DeviceFixture device) => this.device = device;

        [Fact]
        public void ConnectivityFollowsTheDevice()
        {
            var connectivity = device.Resolve<IConnectivityService>();
            try
            {
                // These device flags are shared by every test, so the finally block has to put the
                // network and location back even when an assertion fails.
                AndroidSystem.NetworkConnected = false;
                AndroidSystem.LocationGranted = false;
                Assert.False(AndroidSystem.Run(() => connectivity.HasInternetConnection));
                Assert.False(AndroidSystem.Run(() => connectivity.HasGpsAccess));
            }
            finally
            {
                AndroidSystem.NetworkConnected = true;
                AndroidSystem.LocationGranted = true;
            }
            Assert.True(AndroidSystem.Run(() => connectivity.HasInternetConnection && connectivity.HasGpsAccess));
        }

        [Fact]
        public void FirstBackOnTheMainPageOnlyShowsAToast()
        {
            var activity = AndroidSystem.CurrentActivity;

            AndroidSystem.Back();

            // Exactly one toast line must be on screen, and the activity stays the same, so this
            // first Back press does not leave the app.
            Assert.StartsWith("[toast] Naciśnij przycisk powrotu", Screen.Text().Split('\n').Single(l => l.StartsWith("[toast]")));
            Assert.Same(activity, AndroidSystem.CurrentActivity);
        }

        [Fact]
        public void CancelledDelayedIndicatorNeverShows()
        {
            var progress = device.Resolve<IProgressService>();

            AndroidSystem.Run(() =>
            {
                // Two delayed shows are queued (100 and 200 ms) and one cancel follows; after
                // waiting 400 ms, longer than either delay, no HUD may appear.
                progress.ShowIndicatorWithDelay(Strings.Loading, 100);
                // One cancel reaches every pending show, also one that ends after another.
                progress.ShowIndicatorWithDelay(Strings.Loading, 200);
                progress.CancelShowIndicator();
            });
            // The condition never holds, so this simply waits out the 400 ms.
            AndroidSystem.WaitFor(() => false, 400);
            Assert.Null(AndroidSystem.Hud);

            // A single delayed show does appear once its delay passes, and HideIndicator clears it
            // at once.
            AndroidSystem.Run(() => progress.ShowIndicatorWithDelay(Strings.Saving, 100));
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.Hud == Strings.Saving));
            AndroidSystem.Run(progress.HideIndicator);
            Assert.Null(AndroidSystem.Hud);
        }

        [Fact]
        public void IndexPickedInItsDialogIsSavedOnlyWithANetwork()
        {
            var settings = device.Resolve<ISettingsService>();
            DeviceFixture.Tap(Strings.ApplicationInformation);
            DeviceFixture.WaitForScreen(Strings.SelectedIndex);
            try
            {
                // Position 1 in the picker stores DailyAirQuality, while the page heading is what
                // the wait below checks.
                PickIndex(1);
                DeviceFixture.WaitForScreen(Strings.DailyAirQualityIndex);
                Assert.Equal(AirQualityIndex.DailyAirQuality, settings.GetSetting("AirQualityIndex", AirQualityIndex.EU));

                // With no network the pick is refused: an alert appears, the stored index stays
                // DailyAirQuality, and Ok dismisses the alert.
                AndroidSystem.NetworkConnected = false;
                PickIndex(0);
                DeviceFixture.WaitForScreen(Strings.NoInternetConnection);
                Assert.Equal(AirQualityIndex.DailyAirQuality, settings.GetSetting("AirQualityIndex", AirQualityIndex.EU));
                Screen.Press(Strings.Ok);
            }
            finally
            {
                // With the network back, picking position 0 and leaving the page hands the next
                // test the info page closed.
                AndroidSystem.NetworkConnected = true;
                PickIndex(0);
                AndroidSystem.Back();
            }
        }

        static void PickIndex(int position)
        {
            DeviceFixture.Tap(Strings.SelectedIndex);
            // The picker lives in the newest dialog; its confirm button is then matched by the
            // upper-case form of the Ok text.
            AndroidSystem.Run(() => ((NumberPicker)AndroidSystem.Dialogs.Last().View).Value = position);
            Screen.Press(Strings.Ok.ToUpper());
        }

        [Fact]
        public void MailFormOpensAChooserWithTheAttachmentUri()
        {
            // The file goes where the app's file system resolves "report.txt", so the attachment
            // path given below points at a real file.
            File.WriteAllText(device.Resolve<IFileSystem>().GetFullPath("report.txt"), "log");

            AndroidSystem.Run(() => device.Resolve<IMailFormService>().ShowMailForm("to@example.org", "Subject", "Body", new AttachmentData { FilePath = "report.txt" }));

            // The mail intent is wrapped inside the chooser that was started last and is read back
            // from its ExtraIntent.
            var chooser = AndroidSystem.StartedIntents.Last();
            var mail = (Intent)chooser.Extras.Get(Intent.ExtraIntent);
            Assert.Equal((Intent.ActionChooser, Strings.SendEmail), (chooser.Action, chooser.Extras.Get(Intent.ExtraTitle)));
            Assert.Equal(Intent.ActionSend, mail.Action);
            Assert.Equal(new[] { "to@example.org" }, mail.Extras.Get(Intent.ExtraEmail));
            // The attachment is shared as a content URI whose authority is the bundle id, rather
            // than as a file path.
            Assert.Equal($"content://{Strings.AndroidBundleId}/report.txt", mail.Extras.Get(Intent.ExtraStream).ToString());
        }
    }
}
