// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions and store ids, and
// the purchase event that hands a product back.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }

        public ProductType type { get; private set; }
    }

    public class Product
    {
        public Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products;

        public ProductCollection(List<Product> products)
        {
            m_products = products;
        }

        /// <summary> The product with that id, or null. </summary>
        public Product WithID(string id)
        {
            foreach (Product product in m_products)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    /// <summary> Store-specific ids of a product, filled with a collection initializer. </summary>
    public class IDs : IEnumerable
    {
        private readonly Dictionary<string, string> m_idsByStore = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            m_idsByStore[store] = id;
        }

        public IEnumerator GetEnumerator()
        {
            return m_idsByStore.GetEnumerator();
        }
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
