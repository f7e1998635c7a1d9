/*
 * Tells shared code when the on-screen keyboard appears or disappears and how tall it is, for the
 * current activity. AddGlobalListener puts a single GlobalLayoutListener on the window's decor
 * view, replacing any earlier one. On every layout pass that listener asks the InputMethodManager
 * whether an editor is accepting text and raises Show or Hide, so these events repeat on each
 * layout rather than firing only on a change. GetKeyboardHeight measures the space below the
 * visible window frame in dp.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Common;

namespace IxreTix.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        /// <summary>
        /// Kept so that a later AddGlobalListener call can unregister it.
        /// </summary>
        private GlobalLayoutListener globalLayoutListener;
        public event EventHandler Hide;
        public event EventHandler Show;

        public int GetKeyboardHeight()
        {
            var r = new Rect();
            View view = MainActivity.Current.Window.DecorView;
            view.GetWindowVisibleDisplayFrame(r);
            // The result is the screen height minus the bottom of the visible frame, converted to
            // dp. For example, 1920 − 1200 = 720 px at density 3 gives 240.
            return ConvertPixelsToDp(MainActivity.Current.Resources.DisplayMetrics.HeightPixels - r.Bottom);
        }

        public void AddGlobalListener()
        {
            // The old listener is removed first so that Show and Hide are not raised twice per
            // layout pass.
            if (globalLayoutListener != null)
            {
                MainActivity.Current.Window.DecorView.ViewTreeObserver.RemoveOnGlobalLayoutListener(globalLayoutListener);
            }
            globalLayoutListener = new GlobalLayoutListener(this);
            MainActivity.Current.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(globalLayoutListener);
        }

        public void InvokeKeyboardHide()
        {
            Hide?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeKeyboardShow()
        {
            Show?.Invoke(this, EventArgs.Empty);
        }

        private static int ConvertPixelsToDp(float pixelValue)
        {
            // The cast truncates toward zero, so 719 px at density 3 gives 239 rather than 240.
            return (int)(pixelValue / MainActivity.Current.Resources.DisplayMetrics.Density);
        }
    }

    class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Static, so every listener instance shares it; it is fetched again once its Java handle
        /// has gone.
        /// </summary>
        private static InputMethodManager inputManager;
        private readonly KeyboardService keyboardService;

        public GlobalLayoutListener(KeyboardService keyboardService)
        {
            this.keyboardService = keyboardService;
            ObtainInputManager();
        }

        private static void ObtainInputManager()
        {
            inputManager = (InputMethodManager)MainActivity.Current.GetSystemService(Context.InputMethodService);
        }

        public void OnGlobalLayout()
        {
            // A zero handle means the Java object behind the manager was released, so a fresh one
            // is obtained before use.
            if (inputManager.Handle == IntPtr.Zero)
                ObtainInputManager();

            // Whether an editor is accepting text stands in for whether the keyboard is visible.
            if (inputManager.IsAcceptingText)
                keyboardService.InvokeKeyboardShow();
            else
                keyboardService.InvokeKeyboardHide();
        }
    }
}
