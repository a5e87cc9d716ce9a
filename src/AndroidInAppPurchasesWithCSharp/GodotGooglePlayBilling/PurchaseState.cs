/*
 * Marks a purchase's state as unspecified (0), purchased (1) or pending (2).
 */
namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public enum PurchaseState
    {
        UnspecifiedState = 0,

        Purchased = 1,

        Pending = 2
    }
}
