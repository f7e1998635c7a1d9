/*
 * Decides whether a back press may go ahead by looking at the topmost page: the last page of the
 * navigation stack, or any modal above it. On the main page, the first press is refused with a
 * toast, and a static flag then stays set for 2.5 seconds. A second press within that window is
 * allowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using IxreTix.Views;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Utils 
{
    public static class BackNavigationUtils 
    {
        public static Task<bool> CanNavigateBackAsync() 
        {
            try 
            {
                var page = Application.Current.MainPage?.Navigation?.NavigationStack?.LastOrDefault() 
                           ?? Application.Current.MainPage;

                page = page?.Navigation?.ModalStack?.LastOrDefault() ?? page;

                Logger.Debug($"Current page = {page?.GetType().Name}");
                return page is MainPage ? HandleExitNavigation() : Task.FromResult(true);
            } 
            catch (Exception e) 
            {
                // Errors let the back press through rather than blocking navigation.
                Logger.Error("Error on back button navigation", e);
                return Task.FromResult(true);
            }
        }

        private static Task<bool> HandleExitNavigation() 
        {
            if (exitBackTapped) 
            {
                return Task.FromResult(true);
            } 
            else 
            {
                var service = (IToastService) ((App) Application.Current).IocContainer.Resolve(typeof(IToastService));
                service?.ShowToast("Naciśnij przycisk powrotu jeszcze raz, aby zamknąć aplikację", true);
                SetExitBackTappedFlagTemporary();
                return Task.FromResult(false);
            }
        }

        private static async void SetExitBackTappedFlagTemporary() 
        {
            // The flag is shared across calls and resets after 2500 ms, so a later press starts
            // the cycle again.
            exitBackTapped = true;
            await Task.Delay(2500);
            exitBackTapped = false;
        }

        private static bool exitBackTapped;
    }
}
