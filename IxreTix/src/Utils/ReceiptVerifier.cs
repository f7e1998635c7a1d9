/*
 * Verifier the in-app billing plugin calls for a purchase. It forwards the signed data and
 * signature to ValidateReceipt together with whether the device runs Android. The product and
 * transaction ids are not passed on, and the backend's answer is returned unchanged.
 */
using System.Threading.Tasks;
using Common;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;

namespace IxreTix.Utils
{
    /// <summary>
    /// Store purchases are verified by the app's backend (ISmogService.ValidateReceipt).
    /// </summary>
    public class ReceiptVerifier : IInAppBillingVerifyPurchase
    {
        private readonly ISmogService smogService;

        public ReceiptVerifier(ISmogService smogService)
        {
            this.smogService = smogService;
        }

        public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            return smogService.ValidateReceipt(signedData, signature, Device.RuntimePlatform == Device.Android);
        }
    }
}
