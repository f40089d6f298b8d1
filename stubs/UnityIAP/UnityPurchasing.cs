// Stand-in for Unity IAP: purchases answer unpaid unless a test's own call makes the store pay.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>A product's id in each store (store name to id).</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; }
        /// <summary>
        /// Every product is available here. In Unity IAP this depends on the store's product
        /// metadata.
        /// </summary>
        internal Product(ProductDefinition definition) { this.definition = definition; availableToPurchase = true; }
        public override string ToString() => definition.id;
    }

    public class ProductCollection
    {
        private readonly List<Product> all;
        internal ProductCollection(List<Product> all) { this.all = all; }
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        private StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();
        private ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// storeIDs is ignored here. Unity IAP uses it to map the product to each store's own id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new Product(new ProductDefinition(id, type)));
            return this;
        }
    }

    /// <summary>
    /// Initialises at once with the products asked for. A purchase answers OnPurchaseFailed with
    /// PaymentDeclined, unless a test has called <see cref="PayNextPurchase"/>: then that one purchase
    /// reaches ProcessPurchase. Restore finds nothing. Purchases and restores asked are recorded.
    /// </summary>
    public static class UnityPurchasing
    {
        /// <summary>Ids of the products whose purchase was asked, in order.</summary>
        public static readonly List<string> purchases = new List<string>();
        /// <summary>How many restores were asked.</summary>
        public static int restores { get; private set; }
        private static bool payNext;

        static UnityPurchasing() { Engine.OnReset += Reset; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called before Initialize returns, with no store query, and never
            // OnInitializeFailed. Unity IAP initialises asynchronously and can fail.
            Store store = new Store(listener, new ProductCollection(new List<Product>(builder.products)));
            listener.OnInitialized(store, store);
        }

        /// <summary>Stand-in's own, for tests only: the store pays for the next purchase (one only).</summary>
        public static void PayNextPurchase() { payNext = true; }

        /// <summary>Back to the defaults: nothing recorded, every purchase unpaid.</summary>
        public static void Reset()
        {
            purchases.Clear();
            restores = 0;
            payNext = false;
        }

        private sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;
            public ProductCollection products { get; }

            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                purchases.Add(product.definition.id);
                bool paid = payNext;
                payNext = false;
                // ProcessPurchase's result is ignored here. In Unity IAP, Pending leaves the
                // transaction open until it is confirmed.
                if (paid) listener.ProcessPurchase(new PurchaseEventArgs(product));
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            public T GetExtension<T>() => this is T extension ? extension : default(T);

            public void RestoreTransactions(Action<bool> callback)
            {
                restores++;
                // This stub reports success at once and replays nothing. Unity IAP passes restored
                // purchases to ProcessPurchase.
                if (callback != null) callback(true);
            }
        }
    }
}
