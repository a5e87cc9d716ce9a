/*
 * Reads a product's store id and its price, kept as the plugin's text, from one of the plugin's
 * dictionaries.
 */
using Godot;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public class SkuDetails
    {
        // Constructor from a Godot Dictionary
        public SkuDetails(Godot.Collections.Dictionary skuDetails)
        {
            Sku = (string)skuDetails["sku"];
            Price = (string)skuDetails["price"];
        }

        // Properties
        public string Sku { get; set; }
        public string Price { get; set; }
    }
}
