// Stand-in for Unity IAP (UnityEngine.Purchasing): the enums the game's IAPManager uses.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }
}
