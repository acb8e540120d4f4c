// Stand-in for Unity IAP (UnityEngine.Purchasing): no store is reachable and nothing gets paid,
// unless a test's own code sets StoreOpen and ApprovePurchases.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        public string definitionId;
        public string localizedPriceString;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);
        void OnInitializeFailed(string error);
        // The purchase succeeded.
        void ProcessPurchase(Product product);
        void OnPurchaseFailed(Product product, string reason);
    }

    public interface IStoreController
    {
        Product GetProduct(string productId);
        void InitiatePurchase(string productId);
    }

    public static class UnityPurchasing
    {
        // Test side only: false means no store is reachable.
        public static bool StoreOpen;
        // Test side only: false means every purchase fails, unpaid.
        public static bool ApprovePurchases;
        // The localised price of every product while the store is open.
        public static string Price = "$0.99";

        public static void Initialize(IStoreListener listener, params string[] productIds)
        {
            if (StoreOpen)
            {
                listener.OnInitialized(new StoreController(listener, productIds));
            }
            else
            {
                listener.OnInitializeFailed("no store");
            }
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private readonly string[] productIds;

            public StoreController(IStoreListener listener, string[] productIds)
            {
                this.listener = listener;
                this.productIds = productIds;
            }

            // Only the products asked for at initialisation exist.
            public Product GetProduct(string productId)
            {
                if (System.Array.IndexOf(productIds, productId) < 0)
                {
                    return null;
                }
                return new Product { definitionId = productId, localizedPriceString = Price };
            }

            public void InitiatePurchase(string productId)
            {
                Product product = GetProduct(productId);
                if (ApprovePurchases)
                {
                    listener.ProcessPurchase(product);
                }
                else
                {
                    listener.OnPurchaseFailed(product, "unpaid");
                }
            }
        }
    }
}
