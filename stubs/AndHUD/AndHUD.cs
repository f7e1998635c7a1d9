// Stand-in for AndHUD (not to be had here): the progress HUD is a status text the Android
// stand-in's screen shows until it is dismissed or its timeout passes.
using System;
using Android.Content;
using Android.Host;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear = 2,
        Black = 3
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null) =>
            Set(status ?? "", timeout);

        public void ShowSuccessWithStatus(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null,
            Action clickCallback = null, Action cancelCallback = null) =>
            Set("✓ " + status, timeout);

        public void Dismiss(Context context = null) => AndroidSystem.Hud = null;

        static void Set(string status, TimeSpan? timeout)
        {
            AndroidSystem.Hud = status;
            if (timeout.HasValue)
                AndroidSystem.StartTimer(timeout.Value, () =>
                {
                    if (AndroidSystem.Hud == status)
                        AndroidSystem.Hud = null;
                    return false;
                });
        }
    }
}
