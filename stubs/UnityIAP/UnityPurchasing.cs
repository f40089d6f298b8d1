// Stand-in for Unity IAP: purchases answer unpaid unless a test's own call makes the store pay.
using System;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public interface IStoreListener { }
    public interface IStoreController { }
    public interface IExtensionProvider { }
    public interface IAppleExtensions { }
    public class IDs { }
    public class Product { }
    public class PurchaseEventArgs { }
    public class ConfigurationBuilder { }
    public class StandardPurchasingModule { }
    public static class UnityPurchasing { }
}
