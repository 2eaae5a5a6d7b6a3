/*
 * Registers the configured consumable and non-consumable product ids with Unity IAP, keeps the
 * list of purchasable products, and runs one purchase at a time. Awake builds the configuration
 * and starts initialization; the store then calls OnInitialized, which stores the controller and
 * Apple extensions that SubmitPurchase and RestoreTransactions use, so neither works before it. A
 * purchase started by SubmitPurchase ends in ProcessPurchase, which validates the receipt, or
 * OnPurchaseFailed; both clear the in-progress flag and report through the stored callback.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace GarneRa
{
    public class InAppPurchasesManager : Singleton<InAppPurchasesManager>, IStoreListener
    {
        public string[] ProductIdsConsumable;
        public string[] ProductIdsNonConsumable;
        public Action<Product, bool>    NonConsumableRestoreCallback { get; set; }
        /// <summary>
        /// Null until OnInitialized runs, then holds only products whose availableToPurchase was
        /// set at that moment.
        /// </summary>
        public List<Product>            Products            { get; private set; }
        /// <summary>
        /// Set by SubmitPurchase and cleared only by ProcessPurchase or OnPurchaseFailed.
        /// </summary>
        public bool                     PurchaseInProgress  { get; private set; }

        private IStoreController        m_controller;
        private IAppleExtensions        m_appleExtensions;
        /// <summary>
        /// Kept after a purchase finishes, so a later ProcessPurchase or OnPurchaseFailed not
        /// started by SubmitPurchase also calls the last callback given.
        /// </summary>
        private Action<Product, bool>   m_purchaseCallback;

        /// <summary>
        /// Returns false without touching the store when the product is null or a purchase is
        /// running, so a second call cannot replace the pending callback.
        /// </summary>
        public bool SubmitPurchase(Product _product, [NotNull] Action<Product, bool> _callback)
        {
            if (_product == null)
                return false;

            if (PurchaseInProgress)
                return false;

            m_purchaseCallback  = _callback;
            m_controller.InitiatePurchase(_product);
            PurchaseInProgress  = true;
            return true;
        }

        #region IStoreListener implementation

        public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
        {
            m_controller        = _controller;
            m_appleExtensions   = _extensions.GetExtension<IAppleExtensions>();

            m_appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

            Products = new List<Product>();

            if (Debug.isDebugBuild)
                Debug.Log("IAP initialiased");

            foreach (Product p in _controller.products.all)
            {
                if (p.availableToPurchase)
                    Products.Add(p);
            }
        }

        /// <summary>
        /// Both the rejected and accepted paths return Complete, so the store treats the
        /// transaction as finished even when the receipt check fails and no content is granted.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event)
        {
            IPurchaseReceipt[]  r               = null;
            bool                receiptSuccess  = false;

            try
            {
                // Validate throws IAPSecurityException for a receipt it rejects; that leaves
                // receiptSuccess false and r null, and other exception types are not caught here.
                var validator       = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
                r                   = validator.Validate(_event.purchasedProduct.receipt);
                receiptSuccess      = true;
            }
            catch (IAPSecurityException)
            {
                Debug.Log("IAP Invalid receipt, not unlocking content");
            }

            if (!receiptSuccess || !VerifyReceipts(_event.purchasedProduct, r))
            {
                Debug.Log("Purchase Failed: " + _event.purchasedProduct.definition.id);

                if (m_purchaseCallback != null)
                    m_purchaseCallback(_event.purchasedProduct, false);
            }
            else
            {
                Debug.Log("Purchase OK: " + _event.purchasedProduct.definition.id);

                TrackPurchase(_event);

                if (m_purchaseCallback != null)
                    m_purchaseCallback(_event.purchasedProduct, true);
            }

            PurchaseInProgress = false;
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Sends revenue as the localized price and a tax of 0.2 times it, so a price of 4.99 logs
        /// 0.998 tax; the item category is "Consumable" for every product.
        /// </summary>
        public void TrackPurchase(PurchaseEventArgs _event)
        {
            Product p   = _event.purchasedProduct;

            GoogleAnalyticsV4.instance.LogTransaction(p.transactionID, "IAPStore", (double)(float)p.metadata.localizedPrice, (double)((float)p.metadata.localizedPrice * 0.2f), 0.0, p.metadata.isoCurrencyCode);
            GoogleAnalyticsV4.instance.LogItem(p.transactionID, p.metadata.localizedTitle, p.definition.id, "Consumable", (double)(float)p.metadata.localizedPrice, 1L, p.metadata.isoCurrencyCode);
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "IAP_" + p.definition.id, p.definition.id, 1L);
        }

        public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
        {
            Debug.Log("Purchase failed: " + _product.definition.id + " " + _reason);
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PurchaseFailed_" + _product.definition.id, _reason.ToString(), 1L);

            PurchaseInProgress = false;

            if (m_purchaseCallback != null)
                m_purchaseCallback(_product, false);
        }

        /// <summary>
        /// A receipt counts when its product id equals the store-specific or generic id and either
        /// its transaction id or, for Google Play, its purchase token equals the product's
        /// transaction id.
        /// </summary>
        private bool VerifyReceipts(Product _product, IPurchaseReceipt[] _result)
        {
            if (_product == null || _result == null)
                return false;

            foreach (IPurchaseReceipt receipt in _result)
            {
                if (receipt == null || receipt.productID != _product.definition.storeSpecificId && receipt.productID != _product.definition.id)
                    continue;

                // A product with no transaction id can never match, so verification returns false.
                if (string.IsNullOrEmpty(_product.transactionID))
                    continue;

                if (receipt.transactionID == _product.transactionID)
                    return true;

                GooglePlayReceipt google = receipt as GooglePlayReceipt;
                if (google != null && google.purchaseToken == _product.transactionID)
                    return true;
            }

            return false;
        }

        public void OnInitializeFailed(InitializationFailureReason _error)
        {
            Debug.Log("Billing failed to initialize!");
            // Each case only logs, and reasons not listed here produce only the first message.
            switch (_error) 
            {
                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    Debug.Log("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    // Developer configuration error; check product metadata.
                    Debug.Log("No products available for purchase!");
                    break;
            }
        }

        /// <summary>
        /// Passes the callback straight to the Apple extension, so this needs OnInitialized to have
        /// run; the bool reports whether the restore request succeeded.
        /// </summary>
        public void RestoreTransactions([NotNull] Action<bool> _callback)
        {
            m_appleExtensions.RestoreTransactions(_callback);
        }

        #endregion

        /// <summary>
        /// Both id arrays must be assigned before this runs, since their lengths are read without a
        /// null check.
        /// </summary>
        private void Awake()
        {
            var module  = StandardPurchasingModule.Instance();
            // StandardUser only shapes the fake store used when no real store is available.
            module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

            var builder = ConfigurationBuilder.Instance(module);

            for (int i = 0; i < ProductIdsConsumable.Length; i++)
            {
                builder.AddProduct(ProductIdsConsumable[i], ProductType.Consumable);
            }

            for (int i = 0; i < ProductIdsNonConsumable.Length; i++)
            {
                builder.AddProduct(ProductIdsNonConsumable[i], ProductType.NonConsumable);
            }
            
            UnityPurchasing.Initialize (this, builder);
        }

        /// <summary>
        /// Nothing is done here, so PurchaseInProgress stays true until the store later calls
        /// ProcessPurchase or OnPurchaseFailed.
        /// </summary>
        private void OnDeferred(Product _product)
        {
            // This is typically because the user has been asked to authorize the purchase by a parent.
        }
    }
}
