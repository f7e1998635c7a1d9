/*
 * Treats a purchase as owned when the store reports a free trial, a pending payment, a purchase or
 * a restore; any other state counts as not owned.
 */
using Plugin.InAppBilling.Abstractions;

namespace ObtaRen.Utils
{
    public static class InAppExtension
    {
        public static bool IsPurchased(this PurchaseState state)
        {
            return (state == PurchaseState.FreeTrial ||
                        state == PurchaseState.PaymentPending ||
                        state == PurchaseState.Purchased ||
                        state == PurchaseState.Restored);
        }
    }
}
