/*
 * Tells one-time in-app products (0) apart from subscriptions (1).
 */
namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public enum PurchaseType
    {
        InApp = 0,
        Subs = 1,
    }
}
