/*
 * Wraps Prism delegate commands so that on Android, an execution within 800 ms of the previous one
 * is dropped; other platforms run every execution. The throttle flag is static, so one command's
 * execution blocks all safe commands until the flag resets.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Utils
{
    public class SafeDelegateCommand : DelegateCommand
    {
    	public SafeDelegateCommand(Action action) : base(action) { }
        public SafeDelegateCommand(Action action, Func<bool> canExecute) : base(action, canExecute) { }

        protected override void Execute(object parameter)
        {
            if(!CommandUtils.CanNavigate()) return;
            base.Execute(parameter);
        }
    }

    public class SafeDelegateCommand<T> : DelegateCommand<T>
    {
    	public SafeDelegateCommand(Action<T> action) : base(action) { }
        public SafeDelegateCommand(Action<T> action, Func<T, bool> canExecute) : base(action, canExecute) { }

        protected override void Execute(object parameter)
        {
            if(!CommandUtils.CanNavigate()) return;
            base.Execute(parameter);
        }
    }

    internal static class CommandUtils
    {
        public static bool CanNavigate()
        {
            if (Device.RuntimePlatform != Device.Android) return true;

            if (!canInvoke)
            {
                Logger.Info("Skipped command - too fast");
                return false;
            }

            canInvoke = false;
            // The reset runs on a continuation thread, which is why the flag is volatile; a
            // blocked call does not extend the window.
            Task.Delay(800).ContinueWith(t => canInvoke = true);
            return true;
        }

        private static volatile bool canInvoke = true;
    }
}
