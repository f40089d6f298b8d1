/*
 * Singleton built on Unity IAP. It registers five consumable bone packs, a non-consumable
 * character and a consumable skip-level product, then applies completed purchases to GMRewrite. A
 * buy request stores one callback, which ProcessPurchase or OnPurchaseFailed invokes with success
 * or failure and then clears. The static store controller and extension provider are set only on
 * successful initialization, and they gate all buy and restore calls.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener {
    public const string FRANK_PRODUCT_ID = "Sgtfrank";
    public const string SKIP_LEVEL_ID = "SKPLVL";

    public const string BONES_200_ID = "FBP300";
    public const string BONES_2500_ID = "BBP99";
    public const string BONES_5250_ID = "SBP199";
    public const string BONES_8250_ID = "GBP299";
    public const string BONES_11500_ID = "PBP499";

    /// <summary>
    /// The amount ProcessPurchase adds to the score is productValue, not the number in the field
    /// name. Name and ID are the same string.
    /// </summary>
    public static LanrilorConsumable bones200 = new LanrilorConsumable("FBP300", "FBP300", 600).SetFree(true);
    public static LanrilorConsumable bones2500 = new LanrilorConsumable("BBP99", "BBP99", 10000);
    public static LanrilorConsumable bones5250 = new LanrilorConsumable("SBP199", "SBP199", 25000);
    public static LanrilorConsumable bones8250 = new LanrilorConsumable("GBP299", "GBP299", 40000);
    public static LanrilorConsumable bones11500 = new LanrilorConsumable("PBP499", "PBP499", 500000);

    public static LanrilorConsumable[] LanrilorConsumables = { bones200, bones2500, bones5250, bones8250, bones11500 };


    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// InitializePurchasing registers each pack by productName, while BuyConsumable looks it up by
    /// productID. The two must match for a purchase to find the product.
    /// </summary>
    public struct LanrilorConsumable {
        public string productName;
        public string productID;
        public int productValue;
        public IDs storeIDs;
        public bool free;

        public LanrilorConsumable(string name, string id, int value) {
            productName = name;
            productID = id;
            productValue = value;
            // Default store map: the ID as given is used for the Apple App Store and its
            // lower-case form for Google Play, so "FBP300" becomes "fbp300".
            IDs GETEMCEDES00 = new IDs();
            GETEMCEDES00.Add(id, new[] { "AppleAppStore" });
            GETEMCEDES00.Add(id.ToLower(), new[] { "GooglePlay" });
            storeIDs = GETEMCEDES00;
            free = false;
        }

        public LanrilorConsumable(string name, string id, int value, IDs stores) {
            productName = name;
            productID = id;
            productValue = value;
            storeIDs = stores;
            free = false;
        }

        /// <summary>
        /// Returns the struct by value, so chaining it on a constructor call, as bones200 does,
        /// yields the flagged copy.
        /// </summary>
        public LanrilorConsumable SetFree(bool free) {
            this.free = free;
            return this;
        }
    }

    private static Purchaser _i;
    public static Purchaser instance { get {
            if (_i == null) {
                _i = GameObject.FindObjectOfType<Purchaser>();
            }

            return _i;
        } set { _i = value; } }

    public bool isPurchasing { get; private set; }
    System.Action<bool> buyCompleteCallback;

    /// <summary>
    /// The first instance persists across scene loads. Any later duplicate destroys itself before
    /// touching the store.
    /// </summary>
    void Awake() {
        if (_i == null) {
            _i = this;
            DontDestroyOnLoad(_i.gameObject);
        }
        else {
            Destroy(gameObject);
            return;
        }

        if (m_StoreController == null) {
            Debug.Log("Initialize Awake");
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Start repeats the attempt when the controller is still unset after Awake.
    /// </summary>
    void Start() {
        if (m_StoreController == null) {
            Debug.Log("Initialize Start");
            InitializePurchasing();
        }
    }

    public void InitializePurchasing() {
        if (IsInitialized()) {
            return;
        }

        Debug.Log("Initializing");
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (LanrilorConsumable g in LanrilorConsumables) {
            builder.AddProduct(g.productName, ProductType.Consumable, g.storeIDs);
            Debug.Log("Adding Products");
        }

        // The character and skip-level products use the same scheme: the constant for Apple and
        // its lower-case form for Google Play.
        builder.AddProduct(FRANK_PRODUCT_ID, ProductType.NonConsumable, new IDs() {
            { FRANK_PRODUCT_ID, AppleAppStore.Name },
            {FRANK_PRODUCT_ID.ToLower(), GooglePlay.Name }
        });

        builder.AddProduct(SKIP_LEVEL_ID, ProductType.Consumable, new IDs() {
            { SKIP_LEVEL_ID, AppleAppStore.Name },
            {SKIP_LEVEL_ID.ToLower(), GooglePlay.Name }
        });

        // The result arrives asynchronously through OnInitialized or OnInitializeFailed on this
        // listener.
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyConsumable(LanrilorConsumable consumable, System.Action<bool> completeCallback) {
        Debug.Log("Trying to Buy");
        BuyProductID(consumable.productID, completeCallback);
    }

    /// <summary>
    /// Does nothing if the store is uninitialized or the product is unknown or unavailable. In
    /// those cases the callback is never called and isPurchasing is left unchanged.
    /// </summary>
    public void BuyProductID(string productID, System.Action<bool> completeCallback) {
        Debug.Log("BuyProductID");

        
        Debug.Log("Try");
        if (IsInitialized()) {
            Debug.Log("Is Initialized");
            Product product = m_StoreController.products.WithID(productID);
            Debug.Log(product);

            if (product != null && product.availableToPurchase) {
                Debug.Log("Product Available");
                Debug.Log("Starting Purchase");
                isPurchasing = true;
                // Only one callback is held, so a second request made before the first finishes
                // replaces it.
                buyCompleteCallback = completeCallback;

                m_StoreController.InitiatePurchase(product);
            }
        }
    }

    public void RestorePurchases() {
        if (!IsInitialized()) {
            return;
        }

        // Restoring only happens on Apple platforms, and its result is only logged.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) =>
            {
                Debug.Log(result);
            });
        }
    }

    private bool IsInitialized() {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log(error);
    }

    /// <summary>
    /// Compares the purchased ID ordinally with each known ID and applies the matching reward. Bone
    /// packs add productValue to the score, skip-level sets canSkipLevel, and the character product
    /// sets index 6 in both character arrays. Returning Complete tells Unity IAP the transaction is
    /// finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        isPurchasing = false;


        if (string.Equals(e.purchasedProduct.definition.id, BONES_200_ID, System.StringComparison.Ordinal)) {
            GMRewrite.SetScore(GMRewrite.GetScore() + bones200.productValue);
        }
        if (string.Equals(e.purchasedProduct.definition.id, BONES_2500_ID, System.StringComparison.Ordinal)) {
            GMRewrite.SetScore(GMRewrite.GetScore() + bones2500.productValue);
        }
        if (string.Equals(e.purchasedProduct.definition.id, BONES_5250_ID, System.StringComparison.Ordinal)) {
            GMRewrite.SetScore(GMRewrite.GetScore() + bones5250.productValue);
        }
        if (string.Equals(e.purchasedProduct.definition.id, BONES_8250_ID, System.StringComparison.Ordinal)) {
            GMRewrite.SetScore(GMRewrite.GetScore() + bones8250.productValue);
        }
        if (string.Equals(e.purchasedProduct.definition.id, BONES_11500_ID, System.StringComparison.Ordinal)) {
            GMRewrite.SetScore(GMRewrite.GetScore() + bones11500.productValue);
        }

        if(string.Equals(e.purchasedProduct.definition.id, SKIP_LEVEL_ID, System.StringComparison.Ordinal)) {
            GMRewrite.canSkipLevel = true;
        }

        if (string.Equals(e.purchasedProduct.definition.id, FRANK_PRODUCT_ID, System.StringComparison.Ordinal)) {
            GMRewrite.unlockedCharacters[6] = true;
            GMRewrite.purchasedCharacters[6] = true;
        }


        // Rewards are applied even when no callback is pending. A pending callback receives true
        // and is then cleared.
        if (buyCompleteCallback != null) {
            buyCompleteCallback(true);
        }
        buyCompleteCallback = null;

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// A failure clears the purchasing flag, reports false to any pending callback, and then drops
    /// that callback.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
        Debug.Log(i + " Failed: " + p);
        isPurchasing = false;
        if (buyCompleteCallback != null) {
            buyCompleteCallback(false);
        }
        buyCompleteCallback = null;
    }
}
