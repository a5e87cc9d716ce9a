/*
 * Reads one purchase from the billing plugin's dictionary into typed properties: its state,
 * product ids, acknowledgement flag and the token used to acknowledge it.
 */
using Godot;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public class Purchase
    {
        // Constructor from a Godot Dictionary
        public Purchase(Godot.Collections.Dictionary purchase)
        {
            // Unlike BillingResult, no key is checked with Contains first, so all four must be
            // present.
            PurchaseState = (PurchaseState)(int)purchase["purchase_state"];
            Products = (string[])purchase["skus"];
            IsAcknowledged = (bool)purchase["is_acknowledged"];
            PurchaseToken = (string)purchase["purchase_token"];
        }

        // Properties
        public PurchaseState PurchaseState { get; set; }
        public string[] Products { get; set; }
        public bool IsAcknowledged { get; set; }
        public string PurchaseToken { get; set; }
    }
}
