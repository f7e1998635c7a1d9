/*
 * Wraps AndHUD to show and hide a progress indicator on the current activity.
 * ShowIndicatorWithDelay waits and then shows the indicator unless CancelShowIndicator was called
 * during the wait. The two counters let a cancel affect only the delayed shows pending at that
 * moment.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidHUD;
using Prism.Ioc;
using ObtaRen.Utils;

namespace IxreTix.Droid.Services
{
    public class ProgressService : IProgressService
    {
        // Counts, not flags, so that overlapping delayed shows do not reset each other's state.
        private int cancelled = 0;
        /// <summary>
        /// The number of delayed shows still waiting; CancelShowIndicator counts a cancel only
        /// while this is above zero.
        /// </summary>
        private int showInProgress = 0;

        public void HideIndicator()
        {
            Logger.Info("Hide indicator");
            // Dismissing does not stop a delayed show that is still waiting; that needs
            // CancelShowIndicator.
            AndHUD.Shared.Dismiss();
        }

        public void ShowSuccess(string text)
        {
            AndHUD.Shared.ShowSuccessWithStatus(MainActivity.Current, text, maskType: MaskType.None,
                timeout: TimeSpan.FromMilliseconds(1500));
        }

        public void ShowIndicator(string text, bool blocking = true)
        {
            Logger.Info($"Show indicator blocking={blocking}");
            // A blocking indicator uses a clear mask, and a non-blocking one uses none.
            var mask = blocking ? MaskType.Clear : MaskType.None;
            AndHUD.Shared.Show(MainActivity.Current, text, -1, mask, null, null, true);
        }

        public async void ShowIndicatorWithDelay(string text, int delay, bool blocking = true)
        {
            Logger.Info("Show indicator with delay");
            showInProgress++;
            // A snapshot of the counter. For example, with two shows pending and cancelled at 0,
            // one cancel raises it to 1 and both return, while a show started afterwards takes 1
            // as its baseline and still appears.
            var cancelledBefore = cancelled;

            try
            {
                await Task.Delay(delay);
                // Returning here still runs the finally block, so the pending count stays
                // accurate.
                if (cancelled != cancelledBefore)
                    return;

                var mask = blocking ? MaskType.Clear : MaskType.None;
                AndHUD.Shared.Show(MainActivity.Current, text, -1, mask, null, null, true);
            }
            finally
            {
                // A cancel affects only the shows pending when it came, so a later call starts
                // clean.
                showInProgress--;
            }
        }

        public void CancelShowIndicator()
        {
            // With nothing pending, a cancel does nothing, so it cannot suppress a show started
            // later.
            if (showInProgress > 0)
            {
                Logger.Info("Canceled show indicator");
                cancelled++;
            }
        }
    }
}
