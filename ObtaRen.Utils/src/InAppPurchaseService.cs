/*
 * Sells and checks a single premium subscription through the in-app billing plugin and remembers
 * ownership in the keychain. A product counts as owned when its keychain entry, named after the
 * enum value, holds PurchaseKey; purchases and restores write or delete that entry, and
 * IsPurchased reads it as the answer when the store cannot be asked. Store calls each connect and
 * disconnect on their own, and every product lookup goes through productToId, so ChangeToAndroidId
 * must run before them on Android.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;
using Plugin.KeyChain.Abstractions;

namespace ObtaRen.Utils
{
    public class InAppPurchaseService : IInAppPurchaseService
    {
        private const string PremiumPackage = "pl.obtaren.DailyAirQuality.premium";
        private const string PremiumPackageAndroid = "pl.obtaren.dailyairquality.premium";
        /// <summary>
        /// The value written to the keychain to mark a product as owned; IsPurchased compares
        /// against it exactly.
        /// </summary>
        private const string PurchaseKey = "34c5a1dxFFx12Cc";

        private readonly IInAppBilling inAppBilling;
        private readonly IKeyChain keyChain;
        private readonly IAnalyticsService analyticsService;
        private readonly IInAppBillingVerifyPurchase verifyPurchase;

        /// <summary>
        /// Maps products to store ids; a product missing here makes productToId[id] throw, which
        /// the callers' catch blocks turn into null, "n/a" or the stored state.
        /// </summary>
        private readonly Dictionary<InAppProductId, string> productToId = new Dictionary<InAppProductId, string>
        {
           { InAppProductId.PremiumPackage, PremiumPackage }
        };

        public InAppPurchaseService(IInAppBilling inAppBilling, IKeyChain keyChain, IAnalyticsService analyticsService, IInAppBillingVerifyPurchase verifyPurchase)
        {
            this.inAppBilling = inAppBilling;
            this.keyChain = keyChain;
            this.analyticsService = analyticsService;
            this.verifyPurchase = verifyPurchase;
        }

        public void ChangeToAndroidId()
        {
            // Replaces the id in place, so it affects every later store call made on this
            // instance.
            productToId[InAppProductId.PremiumPackage] = PremiumPackageAndroid;
        }
        /// <summary>
        /// Verifies the receipt with the store in up to four attempts, waiting 5 s after each
        /// failed one except the last. A missing receipt clears the stored purchase and returns
        /// false at once, an invalid receipt clears it too, and a valid one returns true without
        /// writing storage. If every attempt throws, the stored keychain state decides the result.
        /// </summary>
        public async Task<bool> CheckSubscriptionAndUpdate()
        {
            var lastError = "";
            int remainingRetries = 4;

            while (remainingRetries > 0)
            {
                try
                {
                    var receipt = await inAppBilling.GetReceipt();
                    Logger.Info("Trying to validate subscription...");
                    var valid = await verifyPurchase.VerifyPurchase(receipt, null, null, null);
                     
                    if (!valid)
                    {
                        RemoveSubscription();
                    }

                    Logger.Info(valid ? "Subscription is valid" : "Subscription expired");
                    return valid;
                }
                catch (MissingReceiptException ex)
                {
                    Logger.Error("Could not find receipt", ex);
                    RemoveSubscription();
                    analyticsService.LogEvent("missing_receipt");
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to check subscription", ex, false);
                    lastError = ex.Message;

                    // After the fourth failure the counter reaches zero, so the loop ends without
                    // a further delay: three waits, 15 s in total at most.
                    remainingRetries--;
                    if (remainingRetries > 0)
                    {
                        Logger.Info($"Retrying ({remainingRetries})...");
                        await Task.Delay(5000);
                    }
                }
            }

            analyticsService.LogEvent("failed_to_check_receipt", "Message", lastError);

            Logger.Info("Could not validate subscription, using stored purchase state");
            return IsPurchased(InAppProductId.PremiumPackage);
        }
        /// <summary>
        /// Buys a product as a subscription and, when the returned state counts as owned, writes it
        /// to the keychain. Returns null when the store cannot be reached or a non-billing error
        /// occurs; billing errors are rethrown to the caller.
        /// </summary>
        public async Task<InAppBillingPurchase> PurchaseProduct(InAppProductId id)
        {
            try
            {
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                {
                    Logger.Info("Could not connect to store");
                    return null;
                }

                Logger.Info($"Purchase request for {id}");

                var result = await inAppBilling.PurchaseAsync(productToId[id], ItemType.Subscription, string.Empty, verifyPurchase);

                if (result != null && result.State.IsPurchased())
                {
                    analyticsService.LogEvent("in_app_purchase", "product", id.ToString());
                    UpdatePurchases(new Dictionary<InAppProductId, bool> { { id, true } });
                    Logger.Info($"Purchase date: {result.TransactionDateUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}, purchase state = {result.State}");
                }
                else
                {
                    Logger.Error($"Invalid purchase state - {result?.State}");
                    analyticsService.LogEvent("purchase_failed", "Message", $"Invalid state {result?.State}");
                }

                return result;
            }
            catch (Plugin.InAppBilling.Abstractions.InAppBillingPurchaseException ex)
            {
                Logger.Info($"Purchase exception: {ex}");

                // AlreadyOwned means the store still holds the subscription, so purchases are read
                // again to bring the keychain in line before the exception is rethrown.
                if (ex.PurchaseError == PurchaseError.AlreadyOwned)
                {
                    await CheckPurchaseStatus(new[] { InAppProductId.PremiumPackage });
                }

                // User cancellation and already-owned cases were only logged at info level above;
                // every other billing error is also logged as an error.
                if (ex.PurchaseError != PurchaseError.UserCancelled && ex.PurchaseError != PurchaseError.AlreadyOwned)
                    Logger.Error($"Error while purchasing - {ex.PurchaseError}", ex, ex.PurchaseError != PurchaseError.AppStoreUnavailable);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while purchasing", ex);
                return null;
            }
            finally
            {
                // Disconnect runs on every path, including a failed connect; in the AlreadyOwned
                // case it follows the separate connect/disconnect pair inside RestorePurchases.
                await inAppBilling.DisconnectAsync();
            }
        }
        /// <summary>
        /// Returns the store's localized price of the first matching product, or "n/a" when the
        /// store cannot be reached, returns nothing, or throws.
        /// </summary>
        public async Task<string> GetPrice(InAppProductId id)
        {
            try
            {
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                {
                    Logger.Info("Could not connect to store");
                    return "n/a";
                }

                Logger.Info("Get price requested");

                var products = await inAppBilling.GetProductInfoAsync(ItemType.Subscription, productToId[id]);
                return products?.FirstOrDefault()?.LocalizedPrice ?? "n/a";
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting price", ex);
                return "n/a";
            }
            finally
            {
                await inAppBilling.DisconnectAsync();
            }
        }
        /// <summary>
        /// Reads only the keychain, with no store call, and serves as the fallback for
        /// CheckSubscriptionAndUpdate and CheckPurchaseStatus.
        /// </summary>
        public bool IsPurchased(InAppProductId id)
        {
            if (keyChain.GetKey(id.ToString()) != PurchaseKey)
            {
                Logger.Info("Purchase not found");
                return false;
            }

            Logger.Info($"Detected purchase for {id}");
            return true;
        }
        public async Task<bool> RestorePurchase(InAppProductId id)
        {
            Logger.Info("Restoring purchases");
            var result = await CheckPurchaseStatus(new[] { id });
            // The lookup cannot miss, since CheckPurchaseStatus puts every requested id into its
            // result before anything can throw.
            return result[id];
        }

        /// <summary>
        /// Returns the store's subscription purchases, or null when it cannot connect or a
        /// non-billing error occurs; billing errors are rethrown for CheckPurchaseStatus to catch.
        /// </summary>
        private async Task<IList<InAppBillingPurchase>> RestorePurchases()
        {
            try
            {
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                {
                    Logger.Info("Could not connect to store");
                    return null;
                }

                Logger.Info("Restore purchases requested");

                var result = await inAppBilling.GetPurchasesAsync(ItemType.Subscription, verifyPurchase);
                return result?.ToList();
            }
            catch (InAppBillingPurchaseException ex)
            {
                Logger.Error($"Error while restoring purchases - {ex.PurchaseError}", ex, false);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while restoring purchases", ex);
                return null;
            }
            finally
            {
                await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Starts each id from its keychain state, then replaces it with whether the store lists an
        /// owned purchase of that product, and saves the new values. If RestorePurchases or the id
        /// lookup throws, the keychain-based values are returned unsaved; if it returns null, every
        /// id becomes false and its stored entry is deleted.
        /// </summary>
        private async Task<IDictionary<InAppProductId, bool>> CheckPurchaseStatus(IEnumerable<InAppProductId> ids)
        {
            var result = new Dictionary<InAppProductId, bool>();

            foreach (var id in ids)
                result[id] = IsPurchased(id);

            try
            {
                var inAppPurchases = await RestorePurchases();
                foreach (var id in ids)
                {
                    var productId = productToId[id];

                    var purchase = inAppPurchases?.FirstOrDefault(x => x.ProductId == productId && x.State.IsPurchased());
                    result[id] = purchase != null;
                }

                Logger.Info("Detected purchases = " + string.Join(", ", inAppPurchases?.Select(x => $"{x.ProductId}={x.State}") ?? new string[0]));
                UpdatePurchases(result);
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Error when checking purchases status", ex, false);
                return result;
            }
        }

        /// <summary>
        /// Each entry has its own try, so a keychain failure on one product does not stop the
        /// others; a false entry deletes only a key that already exists.
        /// </summary>
        private void UpdatePurchases(IDictionary<InAppProductId, bool> purchases)
        {
            foreach (var purchase in purchases)
            {
                try
                {
                    if (purchase.Value)
                    {
                        keyChain.SetKey(purchase.Key.ToString(), PurchaseKey);
                    }
                    else if (!string.IsNullOrEmpty(keyChain.GetKey(purchase.Key.ToString())))
                    {
                        keyChain.DeleteKey(purchase.Key.ToString());
                    }

                    Logger.Info("Purchases saved to storage " + string.Join(",", purchases.Select(x => $"{x.Key}={x.Value}")));
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not update purchase storage", ex);
                }
            }
        }

        /// <summary>
        /// Deletes only the premium entry and ignores any keychain error, so receipt checks still
        /// return their result.
        /// </summary>
        private void RemoveSubscription()
        {
            Logger.Info("Removing subscription");
            try
            {
                keyChain.DeleteKey(InAppProductId.PremiumPackage.ToString());
            }
            catch { }
        }
    }
}
