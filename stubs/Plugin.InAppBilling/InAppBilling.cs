// Stand-in for the Plugin.InAppBilling package (not served here): the app store's billing. It
// connects and lists the subscription with a price, but answers unpaid: no purchases, no receipt,
// and a purchase that does not complete. Only a test's own call to RecordPurchase adds a purchase
// (CancelPurchase ends it, as a lapsed subscription).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
        FreeTrial,
        PaymentPending,
        Unknown
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        UserCancelled,
        AlreadyOwned,
        PaymentNotAllowed
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }
        public PurchaseError PurchaseError { get; }
    }

    public class MissingReceiptException : Exception
    {
        public MissingReceiptException() : base("No receipt on this device") { }
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<string> GetReceipt();
    }
}

namespace Plugin.InAppBilling
{
    public class InAppBillingImplementation : IInAppBilling
    {
        static readonly ConcurrentDictionary<string, InAppBillingPurchase> purchases = new ConcurrentDictionary<string, InAppBillingPurchase>();

        public static void RecordPurchase(string productId) =>
            purchases[productId] = new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow };

        public static void CancelPurchase(string productId) => purchases.TryRemove(productId, out _);

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Every id asked for comes back with the same fixed price, and itemType is ignored; the
        /// real plugin asks the store and returns only the products it knows, at their store
        /// prices.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = "$1.99" }));

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            if (purchases.ContainsKey(productId))
                throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned);
            throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
        }

        /// <summary>
        /// itemType and verifyPurchase are ignored, so every recorded purchase is listed for either
        /// item type, while the real plugin asks the store for purchases of that type.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.Values.ToList());

        public Task<string> GetReceipt()
        {
            if (purchases.IsEmpty)
                throw new MissingReceiptException();
            return Task.FromResult(string.Join(";", purchases.Keys));
        }
    }
}
