/*
 * Wraps in-app billing for the single declared product, PremiumPackage. Purchase, price and
 * restore run asynchronously, while IsPurchased answers synchronously.
 */
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace ObtaRen.Utils
{
    public enum InAppProductId
    {
        PremiumPackage
    }

    public interface IInAppPurchaseService
    {
        Task<InAppBillingPurchase> PurchaseProduct(InAppProductId id);
        Task<string> GetPrice(InAppProductId id);
        Task<bool> CheckSubscriptionAndUpdate();
        Task<bool> RestorePurchase(InAppProductId id);
        bool IsPurchased(InAppProductId id);
        void ChangeToAndroidId();
    }
}
