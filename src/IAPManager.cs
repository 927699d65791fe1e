using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary> In-App Purchases manager. </summary>
public class IAPManager : SingletonGameObject<IAPManager>, IStoreListener
{
    #region Public Methods

    /// <summary> Initializes a <see cref="IAPManager"/> and registers callbacks, which are called on initialization result. </summary>
    public void Initialize(Action onSuccessCallback, Action onFailCallback)
    {
        // Callbacks wait here until the store answers. Exactly one of the two lists is run and
        // then both are cleared. Init registers null here.
        m_onInitializeSuccessCallbacks.Add(onSuccessCallback);
        m_onInitializeFailCallbacks.Add(onFailCallback);

        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GooglePlayAppKey);
        // Only RemoveAds is registered, so lookups for any other IAPType find no product.
        RegisterProduct(builder, ProductType.NonConsumable, IAPType.RemoveAds);

        // The result arrives later through OnInitialized or OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary> Is the IAPManager initialized? </summary>
    public bool IsInitialized { get; private set; }

    /// <summary> Returns product's information (price, localized title, etc) from Google Play or Apple App Store. </summary>
    public Product GetProductInfo(IAPType productType)
    {
        return m_controller.products.WithID(GetProductId(productType));
    }

    /// <summary> Initiates purchasing process for a product, which is identified by <see cref="IAPType"/> </summary>
    public void BuyIAP(IAPType type, Action<PurchaseEventArgs> onSuccessCallback, Action<PurchaseFailureReason> onFailCallback)
    {
        var product = m_controller.products.WithID(GetProductId(type));
        if (product == null)
        {
            throw new Exception("IAP with id = " + type.ToString() + ", has not been registered as IAP");
        }
        if (!IsInitialized)
        {
            // Before initialization the purchase is deferred until the store reports success. On
            // failure the caller gets PurchasingUnavailable instead.
            Initialize(() => { BuyIAPInternal(type, product, onSuccessCallback, onFailCallback); },
                       () => { onFailCallback.SafeInvoke(PurchaseFailureReason.PurchasingUnavailable); });
        }
        else
        {
            BuyIAPInternal(type, product, onSuccessCallback, onFailCallback);
        }
    }

    /// <summary> Hand over the transaction back to the app. Only iOS is supported. </summary>
    public void RestorePurchases( Action onSuccessCallback = null, Action onFailCallback = null )
    {
        if ( !IsInitialized )
        {
            Debug.LogError( "Trying to restore purchases, but IAPManager has not been properly initialized" );
            onFailCallback.SafeInvoke( );
            return;
        }

        // Only the Apple extension is queried. Restored transactions come back through
        // ProcessPurchase with no registered callbacks.
        var apple = m_extensionsProvider.GetExtension<IAppleExtensions>();
        apple.RestoreTransactions( result =>
        {
            if ( result )
            {
                onSuccessCallback.SafeInvoke( );
            }
            else
            {
                onFailCallback.SafeInvoke( );
            }
        } );
    }

    /// <summary> <see cref="IStoreListener.OnInitialized"/> </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // The controller and extensions must be stored before the queued callbacks run, because
        // deferred BuyIAPInternal calls use m_controller.
        m_controller = controller;
        m_extensionsProvider = extensions;
        IsInitialized = true;

        foreach (var callback in m_onInitializeSuccessCallbacks)
        {
            callback.SafeInvoke();
        }
        // Both lists are emptied, so fail callbacks from a successful round never fire on a later
        // failure.
        m_onInitializeSuccessCallbacks.Clear();
        m_onInitializeFailCallbacks.Clear();
    }

    /// <summary> <see cref="IStoreListener.OnInitializeFailed(InitializationFailureReason)"/> </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Reasons not listed here are not logged but still run the fail callbacks.
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("IAPManager initialization failed. Reason: Application is not known to Unity Services. Configure App ID properly");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.LogError("IAPManager initialization failed. Reason: In-app purchases are unavailable");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.LogError("IAPManager initialization failed. Reason: No products available for purchase.");
                break;
        }

        IsInitialized = false;

        foreach (var callback in m_onInitializeFailCallbacks)
        {
            callback.SafeInvoke();
        }
        m_onInitializeSuccessCallbacks.Clear();
        m_onInitializeFailCallbacks.Clear();
    }

    /// <summary> <see cref="IStoreListener.ProcessPurchase(PurchaseEventArgs)"/> </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
    {
        // Unknown ids map to Undefined, which is then treated as having no callbacks.
        var iapType = GetIapTypeFromProductId(purchaseEventArgs.purchasedProduct.definition.id);

        if (!m_onSuccessPurchaseCallbacks.ContainsKey(iapType) || m_onSuccessPurchaseCallbacks[iapType].Count == 0)
        {
            //Purchases without registered callbacks (e.g. restored ones, or ones after an earlier failed try) still remove ads
            if (iapType == IAPType.RemoveAds)
            {
                SingletonGameObject<AdsManager>.Instance.DisableAds();
                return PurchaseProcessingResult.Complete;
            }
            // Any product other than RemoveAds that completes with no pending BuyIAP call throws
            // here instead of returning a processing result.
            throw new Exception("Product purchase completed, but onSuccessCallback has not been found, Product ID = " + iapType);
        }

        foreach (var callback in m_onSuccessPurchaseCallbacks[iapType])
        {
            callback.SafeInvoke(purchaseEventArgs);
        }
        // Both lists are cleared because BuyIAPInternal always adds to both together. So the fail
        // list for this type exists whenever the success list does.
        m_onSuccessPurchaseCallbacks[iapType].Clear();
        m_onFailPurchaseCallbacks[iapType].Clear();
        return PurchaseProcessingResult.Complete;
    }

    /// <summary> <see cref="IStoreListener.OnPurchaseFailed(Product, PurchaseFailureReason)"/> </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        var iapType = GetIapTypeFromProductId(product.definition.id);

        // Only the key is checked. An empty list runs no callbacks and does not throw.
        if (!m_onFailPurchaseCallbacks.ContainsKey(iapType))
        {
            throw new Exception("Product purchase failed, but onFailCallback has not been found, Product ID = " + iapType);
        }

        foreach (var callback in m_onFailPurchaseCallbacks[iapType])
        {
            callback.SafeInvoke(failureReason);
        }
        // The success list exists here because BuyIAPInternal creates the success and fail entries
        // for a type together.
        m_onSuccessPurchaseCallbacks[iapType].Clear();
        m_onFailPurchaseCallbacks[iapType].Clear();
    }

    #endregion Public Methods


    #region Private Methods

    /// <summary> Registers new IAP product (non-subscribeable). </summary>
    private void RegisterProduct(ConfigurationBuilder builder, ProductType type, IAPType iapType)
    {
        // The same id is registered for both the App Store and Google Play, so the product ids set
        // up in each store must equal GetProductId.
        builder.AddProduct(GetProductId(iapType), type, new IDs
        {
            { GetProductId(iapType), AppleAppStore.Name },
            { GetProductId(iapType), GooglePlay.Name }
        });
    }

    /// <summary> Constructs productId string </summary>
    private string GetProductId(IAPType iapType)
    {
        // The id is the application identifier plus the lower-cased enum name. For example,
        // identifier "x.y" and RemoveAds give "x.y.removeads". GetIapTypeFromProductId depends on
        // this exact format.
        return Application.identifier + "." + iapType.ToString().ToLower();
    }

    /// <summary> Returns <see cref="IAPType"/> value, which corresponds to a given productId string. </summary>
    private IAPType GetIapTypeFromProductId(string productId)
    {
        // Replace strips every occurrence of the identifier prefix, not just a leading one. The
        // match against the lower-cased enum name is case-sensitive, so ids must follow the exact
        // format built by GetProductId.
        var shortenedProductId = productId.Replace(Application.identifier + ".", string.Empty);
        foreach (IAPType type in Enum.GetValues(typeof(IAPType)))
        {
            if (type.ToString().ToLower().Equals(shortenedProductId))
            {
                return type;
            }
        }
        Debug.LogError("Unable to extract IAPType from product id, Full productId = " + productId + ", shortened productId = " + shortenedProductId);
        return IAPType.Undefined;
    }

    /// <summary> Actually initiates purchasing operation. </summary>
    private void BuyIAPInternal(IAPType type, Product product, Action<PurchaseEventArgs> onSuccessCallback, Action<PurchaseFailureReason> onFailCallback)
    {
        // Callbacks pile up per type. Two BuyIAP calls made before the store answers are both
        // completed by the next ProcessPurchase or OnPurchaseFailed for that product.
        if (!m_onSuccessPurchaseCallbacks.ContainsKey(type))
        {
            m_onSuccessPurchaseCallbacks.Add(type, new List<Action<PurchaseEventArgs>>());
        }
        m_onSuccessPurchaseCallbacks[type].Add(onSuccessCallback);

        if (!m_onFailPurchaseCallbacks.ContainsKey(type))
        {
            m_onFailPurchaseCallbacks.Add(type, new List<Action<PurchaseFailureReason>>());
        }
        m_onFailPurchaseCallbacks[type].Add(onFailCallback);

        // The outcome comes back through ProcessPurchase or OnPurchaseFailed.
        m_controller.InitiatePurchase(product);
    }

    #endregion Private Methods


    #region Public Data

    /// <summary> All possible in-app purchases (IAP). </summary>
    public enum IAPType
    {
        /// <summary> Not defined IAP </summary>
        Undefined,
        /// <summary> Removes ads forever </summary>
        RemoveAds
    }

    #endregion Public Data


    #region Private And Protected Data

    /// <summary> Google Play app key. </summary>
    private const string GooglePlayAppKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    /// <summary> Controls the Unity Purchasing system. </summary>
    private IStoreController m_controller;

    /// <summary> Provides access to extended operations. </summary>
    private IExtensionProvider m_extensionsProvider;

    /// <summary> All registered success callbacks for OnInitialize. </summary>
    private readonly List<Action> m_onInitializeSuccessCallbacks = new List<Action>();

    /// <summary> All registered fail callbacks for OnInitialize. </summary>
    private readonly List<Action> m_onInitializeFailCallbacks = new List<Action>();

    /// <summary> All registered success callbacks for OnPurchase. </summary>
    private readonly Dictionary<IAPType, List<Action<PurchaseEventArgs>>> m_onSuccessPurchaseCallbacks =
        new Dictionary<IAPType, List<Action<PurchaseEventArgs>>>();

    /// <summary> All registered fail callbacks for OnPurchase. </summary>
    private readonly Dictionary<IAPType, List<Action<PurchaseFailureReason>>> m_onFailPurchaseCallbacks =
        new Dictionary<IAPType, List<Action<PurchaseFailureReason>>>();

    #endregion Private And Protected data


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
        base.Init();

        // Initialization starts on Init with no callbacks. IsInitialized becomes true only in
        // OnInitialized.
        Initialize(null, null);
    }

    #endregion MonoBehaviour Methods
}
