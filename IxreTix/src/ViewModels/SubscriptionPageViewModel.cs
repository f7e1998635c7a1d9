/*
 * Drives the premium-package purchase page. It reads the triggering feature and the price from the
 * navigation parameters, and its three commands go back, restore, or buy. Buying first checks
 * connectivity and whether the package is already owned, then calls BuyPremium, which falls back
 * to restore attempts through TryRestore when the store does not report a purchase. Each
 * successful path sets Activated and then calls OnGoBack, which hands Activated and Feature back
 * to the previous page through modal back navigation. A progress indicator is shown around store
 * calls and hidden again before alerts.
 */
using Common;
using Plugin.InAppBilling.Abstractions;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using ObtaRen.Utils;

namespace IxreTix.ViewModels
{
    public class SubscriptionPageViewModel : ViewModelBase
    {
        private readonly IConnectivityService connectivityService;
        private readonly IProgressService progressService;
        private readonly IInAppPurchaseService inAppPurchaseService;
        private Utils.SafeDelegateCommand _backCommand;
        public Utils.SafeDelegateCommand BackCommand
        {
            get { return _backCommand; }
            set { if (object.Equals(_backCommand, value)) return; _backCommand = value; OnPropertyChanged(nameof(BackCommand)); }
        }
        private Utils.SafeDelegateCommand _purchaseCommand;
        public Utils.SafeDelegateCommand PurchaseCommand
        {
            get { return _purchaseCommand; }
            set { if (object.Equals(_purchaseCommand, value)) return; _purchaseCommand = value; OnPropertyChanged(nameof(PurchaseCommand)); }
        }
        private Utils.SafeDelegateCommand _restoreCommand;
        public Utils.SafeDelegateCommand RestoreCommand
        {
            get { return _restoreCommand; }
            set { if (object.Equals(_restoreCommand, value)) return; _restoreCommand = value; OnPropertyChanged(nameof(RestoreCommand)); }
        }

        private string _price;
        public string Price
        {
            get { return _price; }
            set { if (string.Equals(_price, value, StringComparison.Ordinal)) return; _price = value; OnPropertyChanged(nameof(Price)); }
        }

        private string _feature;
        public string Feature
        {
            get { return _feature; }
            set { if (string.Equals(_feature, value, StringComparison.Ordinal)) return; _feature = value; OnPropertyChanged(nameof(Feature)); }
        }

        /// <summary>
        /// Reset to false on every arrival at the page and set true only after a successful
        /// purchase or restore. OnGoBack reports it to the previous page and uses it to decide
        /// whether to log a cancellation.
        /// </summary>
        private bool activated;
        public bool Activated
        {
            get { return activated; }
            set { if (activated == value) return; activated = value; OnPropertyChanged(nameof(Activated)); }
        }

        public SubscriptionPageViewModel(
            INavigationService navigationService,
            IConnectivityService connectivityService,
            IProgressService progressService,
            IInAppPurchaseService inAppPurchaseService) : base(navigationService)
        {
            this.connectivityService = connectivityService;
            this.progressService = progressService;
            this.inAppPurchaseService = inAppPurchaseService;

            BackCommand = new Utils.SafeDelegateCommand(OnGoBack);
            PurchaseCommand = new Utils.SafeDelegateCommand(OnPurchase);
            RestoreCommand = new Utils.SafeDelegateCommand(OnRestore);
        }
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Each visit starts unactivated; only OnRestore or OnPurchase set it true.
            Activated = false;
            Feature = (string)parameters["feature"];
            Logger.Info("Opened subscription page triggered by " + Feature, "OnNavigatingTo");
            analyticsService.LogEvent("subscription_page_displayed");
            // The raw "price" parameter is inserted into the localized ThenPriceFormat string, so
            // Price holds display text rather than the bare price.
            Price = string.Format(Resources.Strings.ThenPriceFormat, (string)parameters["price"]);
        }

        /// <summary>
        /// Called by BackCommand and after each successful purchase or restore. While Activated is
        /// still false, leaving is logged as a cancelled purchase. The previous page receives
        /// "activated" and "feature", so it knows which feature opened this page and whether it is
        /// now unlocked.
        /// </summary>
        public void OnGoBack()
        {
            if (!Activated)
                analyticsService.LogEvent("cancel_purchase_subscription");

            var parameters = new NavigationParameters();
            parameters.Add("activated", Activated);
            parameters.Add("feature", Feature);
            navigationService.GoBackAsync(parameters,
                                          useModalNavigation: true);
        }

        private async void OnRestore()
        {
            analyticsService.LogEvent("restore_subscription");

            progressService.ShowIndicator(Resources.Strings.Restoring, true);

            // Fixed one-second pause, with the Restoring indicator visible, before the store is
            // asked.
            await Task.Delay(1000);

            var result = await inAppPurchaseService.RestorePurchase(InAppProductId.PremiumPackage);

            // The indicator is hidden before either alert appears. On success the alert is awaited
            // before navigating back, so the user dismisses it first.
            progressService.HideIndicator();

            if (result)
            {
                Activated = true;
                await Alerts.ShowAlert(Resources.Strings.RestoredPurchases, Resources.Strings.YouCanActivatePurchases, Resources.Strings.Ok);
                OnGoBack();
            }
            else
            {
                await Alerts.ShowAlert(Resources.Strings.RestoredPurchases, Resources.Strings.YouDontHavePurchases, Resources.Strings.Ok);
            }
        }

        private async void OnPurchase()
        {
            analyticsService.LogEvent("purchase_subscription");

            // Without a connection the purchase is abandoned before any indicator is shown, so
            // there is nothing to hide.
            if (!connectivityService.HasInternetConnection)
            {
                await Alerts.ShowNoInternet();
                return;
            }

            progressService.ShowIndicator(Resources.Strings.Processing, true);

            try
            {
                // An already-owned package is handled like a successful restore: it shows the same
                // alert as OnRestore and starts no store purchase.
                if (inAppPurchaseService.IsPurchased(InAppProductId.PremiumPackage))
                {
                    progressService.HideIndicator();
                    Activated = true;
                    await Alerts.ShowAlert(Resources.Strings.RestoredPurchases, Resources.Strings.YouCanActivatePurchases, Resources.Strings.Ok);
                    OnGoBack();
                    return;
                }

                var result = await BuyPremium();
                // BuyPremium has already shown any warning or error, so a false result simply
                // returns. The finally block still hides the indicator.
                if (!result)
                    return;

                progressService.HideIndicator();
                Activated = true;
                await Alerts.ShowAlert(Resources.Strings.Activated, Resources.Strings.ThankYouForPurchase, Resources.Strings.Ok);
                OnGoBack();
            }
            catch (Exception ex)
            {
                // Exceptions that reach here come from outside BuyPremium's own handling, such as
                // from IsPurchased. They are logged to Crashlytics, and no alert is shown.
                Logger.Error("Purchase check failed", ex, recordToCrashlytics: true);
            }
            finally
            {
                // Runs on every exit, including the early returns, so HideIndicator can be called
                // twice for one purchase.
                progressService.HideIndicator();
            }
        }

        /// <summary>
        /// Returns true in four cases: the store reports a purchased state, a restore succeeds
        /// afterwards, the store says the package is already owned, or a restore succeeds after any
        /// other billing error. It returns false without a message on user cancellation. On other
        /// failures it shows a warning or error first and then returns false, so callers need not
        /// alert.
        /// </summary>
        private async Task<bool> BuyPremium()
        {
            try
            {
                var result = await inAppPurchaseService.PurchaseProduct(InAppProductId.PremiumPackage);
                // A null result or any non-purchased state counts as not purchased. The state is
                // still logged, and on failure it appears in the warning, falling back to
                // PurchaseState.Unknown when result is null.
                var purchased = result?.State.IsPurchased() == true;

                Logger.Info($"Purchase result = {purchased}, purchase state = {result?.State}");

                if (!purchased)
                {
                    Logger.Info("Trying to restore purchase...");

                    if (!await TryRestore())
                    {
                        analyticsService.LogEvent("purchase_failed", "Message", $"Failed after restore {result?.State}");
                        await Alerts.ShowWarning(string.Format(Resources.Strings.PurchaseStatusFormat, (result?.State ?? PurchaseState.Unknown)));
                    }
                    else
                    {
                        Logger.Info("Purchase succeded after restore");
                        return true;
                    }
                }

                return purchased;
            }
            catch (InAppBillingPurchaseException ex)
            {
                // User cancellation is a normal outcome, with no log, analytics event or alert.
                if (ex.PurchaseError == PurchaseError.UserCancelled)
                    return false;
                else if (ex.PurchaseError == PurchaseError.AlreadyOwned)
                {
                    Logger.Info("Purchase - Already Owned");
                    analyticsService.LogEvent("purchase_already_owned");
                    return true;
                }
                else
                {
                    // Any other billing error gets a single restore attempt before it is reported;
                    // TryRestore's retries are not used on this path.
                    if (await inAppPurchaseService.RestorePurchase(InAppProductId.PremiumPackage))
                    {
                        Logger.Info("Purchase - Restored");
                        analyticsService.LogEvent("purchase_restored_after_fail");
                        return true;
                    }
                    else
                    {
                        analyticsService.LogEvent("purchase_failed", "Message", $"{ex.PurchaseError} - {ex.Message}");
                        await Alerts.ShowError(string.Format(
                            Resources.Strings.PurchaseFailedFormat, $"{ex.PurchaseError}: {ex.Message}"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Non-billing exceptions are logged to Crashlytics and their message is shown,
                // then execution falls through to return false.
                Logger.Error("Purchase failed", ex, recordToCrashlytics: true);
                await Alerts.ShowError(string.Format(Resources.Strings.PurchaseFailedFormat, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Asks the store to restore recursively, up to the given number of attempts, waiting two
        /// seconds after each failure. With the default of 3, the log counter 4 - retries reads 1,
        /// 2 and 3. If all three fail, the call with retries 0 returns false after about six
        /// seconds of waiting in total. The first success returns true at once.
        /// </summary>
        private async Task<bool> TryRestore(int retries = 3)
        {
            if (retries == 0) return false;

            if (!await inAppPurchaseService.RestorePurchase(InAppProductId.PremiumPackage))
            {
                Logger.Info($"Purchase failed. Restoring no. {4 - retries} failed");
                await Task.Delay(2000);
                return await TryRestore(retries - 1);
            }

            Logger.Info($"Purchase failed. Restoring no. {4 - retries} succeded");
            return true;
        }
    }
}
