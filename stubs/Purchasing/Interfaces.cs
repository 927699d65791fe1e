// Stand-in for Unity IAP (UnityEngine.Purchasing): the interfaces the game's IAPManager implements
// and calls.
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP's IStoreListener also declares OnInitializeFailed; this stub leaves it out.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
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

    public interface IGooglePlayConfiguration
    {
        void SetPublicKey(string key);
    }
}
