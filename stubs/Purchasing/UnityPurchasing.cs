// Stand-in for Unity IAP (UnityEngine.Purchasing): configuration and the store itself. Initialize
// reports the configured products at once, every purchase answers unpaid, and restoring hands back
// only the products that a test marked bought with MarkBoughtForTest.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        internal List<ProductDefinition> Products
        {
            get { return m_products; }
        }

        public T Configure<T>()
        {
            if (typeof(T) == typeof(IGooglePlayConfiguration))
            {
                return (T)(object)new GooglePlayConfiguration();
            }
            // Unity IAP also configures other stores here; this stub supports only the Google Play
            // configuration and throws for any other type.
            throw new NotSupportedException("No configuration " + typeof(T).Name);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // The store-specific ids are ignored, so each product keeps only its own id.
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }

        private class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            /// <summary>
            /// The key is ignored in this stub.
            /// </summary>
            public void SetPublicKey(string key)
            {
            }
        }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> s_boughtProductIds = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.Products)
            {
                products.Add(new Product(definition));
            }
            Store store = new Store(listener, products);
            // Unity IAP reports initialization later and asynchronously. Here OnInitialized runs
            // before Initialize returns, and initialization never fails.
            listener.OnInitialized(store, store);
        }

        /// <summary>
        /// Marks a product as bought, so that RestoreTransactions hands it back (tests only).
        /// </summary>
        public static void MarkBoughtForTest(string productId)
        {
            s_boughtProductIds.Add(productId);
        }

        /// <summary> Clears every mark made by MarkBoughtForTest. </summary>
        public static void Reset()
        {
            s_boughtProductIds.Clear();
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener m_listener;
            private readonly List<Product> m_productList;

            public Store(IStoreListener listener, List<Product> productList)
            {
                m_listener = listener;
                m_productList = productList;
                products = new ProductCollection(productList);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                // Nothing is ever paid here.
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            public T GetExtension<T>()
            {
                if (typeof(T) == typeof(IAppleExtensions))
                {
                    return (T)(object)this;
                }
                throw new NotSupportedException("No extension " + typeof(T).Name);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                foreach (Product product in m_productList)
                {
                    if (s_boughtProductIds.Contains(product.definition.id))
                    {
                        m_listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                }
                // Restoring always reports success here.
                callback(true);
            }
        }
    }
}
