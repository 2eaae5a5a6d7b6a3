// Stand-in for Unity IAP (UnityEngine.Purchasing, UnityEngine.Purchasing.Security), a billing
// service. It answers unpaid: a purchase fails unless a test's own call sets TestPurchasesPay.
// CrossPlatformValidator reads the stand-in's receipts and checks no signature. GooglePlayTangle
// and AppleTangle stand here with no key: Data() returns none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum FakeStoreUIMode { StandardUser }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
        void OnInitializeFailed(InitializationFailureReason _error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event);
        void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product _product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> _callback);
        void RestoreTransactions(Action<bool> _callback);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; set; }
        public string receipt { get; set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product _purchasedProduct) { purchasedProduct = _purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static bool TestPurchasesPay;
        public FakeStoreUIMode useFakeStoreUIMode;

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule _module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string _id, ProductType _type)
        {
            m_products.Add(new ProductDefinition { id = _id, storeSpecificId = _id, type = _type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Reports to the listener a fifth of a second later, as the store answers.
        public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
        {
            Store store = new Store(_listener, _builder.m_products);
            Engine.Schedule(0.2f, () => _listener.OnInitialized(store, store));
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static readonly decimal[] PRICES = { 0.99m, 2.99m, 7.99m };
        private readonly IStoreListener m_listener;
        private int m_transactions;

        public ProductCollection products { get; }

        public Store(IStoreListener _listener, List<ProductDefinition> _definitions)
        {
            m_listener = _listener;
            products = new ProductCollection { all = _definitions.Select((_definition, _index) => new Product
            {
                definition = _definition,
                metadata = new ProductMetadata { localizedTitle = _definition.id, isoCurrencyCode = "USD", localizedPrice = PRICES[_index % PRICES.Length], localizedPriceString = "$" + PRICES[_index % PRICES.Length].ToString(CultureInfo.InvariantCulture) },
            }).ToArray() };
        }

        public void InitiatePurchase(Product _product)
        {
            Engine.Schedule(0, () =>
            {
                if (!StandardPurchasingModule.TestPurchasesPay)
                {
                    m_listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                _product.transactionID = "T" + ++m_transactions;
                _product.receipt = JsonSerializer.Serialize(new StoreReceipt { Store = "GooglePlay", ProductId = _product.definition.storeSpecificId, TransactionID = _product.transactionID, BundleId = Application.bundleIdentifier });
                m_listener.ProcessPurchase(new PurchaseEventArgs(_product));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
        public void RegisterPurchaseDeferredListener(Action<Product> _callback) { }

        // There is nothing bought earlier to restore.
        public void RestoreTransactions(Action<bool> _callback) { _callback(true); }
    }

    internal class StoreReceipt
    {
        public string Store { get; set; }
        public string ProductId { get; set; }
        public string TransactionID { get; set; }
        public string BundleId { get; set; }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string _message) : base(_message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string purchaseToken { get; internal set; }
    }

    public class CrossPlatformValidator
    {
        private readonly string m_bundleId;

        public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _bundleId)
        {
            m_bundleId = _bundleId;
        }

        // Throws for a receipt that cannot be read or that was issued to another app.
        public IPurchaseReceipt[] Validate(string _receipt)
        {
            StoreReceipt receipt;
            try
            {
                receipt = JsonSerializer.Deserialize<StoreReceipt>(_receipt ?? string.Empty);
            }
            catch (JsonException)
            {
                throw new IAPSecurityException("Malformed receipt");
            }
            if (receipt?.ProductId == null || receipt.TransactionID == null)
                throw new IAPSecurityException("Malformed receipt");
            if (receipt.BundleId != m_bundleId)
                throw new IAPSecurityException("Receipt for another bundle: " + receipt.BundleId);
            return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = receipt.ProductId, transactionID = receipt.TransactionID, purchaseToken = receipt.TransactionID } };
        }
    }

    // Key classes that the IAP tools generate for an app; no key is held here.
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return null; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return null; }
    }
}
