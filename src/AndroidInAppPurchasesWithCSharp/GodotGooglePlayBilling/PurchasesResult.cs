/*
 * Extends the base billing result with an array of purchases. The array is read from the
 * "purchases" entry of a Godot dictionary and converted through GooglePlayBillingUtils.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public class PurchasesResult : BillingResult
    {
        // Constructor
        public PurchasesResult()
            : base()
        {
            Purchases = null;
        }

        // Constructor from a Godot Dictionary
        public PurchasesResult(Godot.Collections.Dictionary purchasesResult)
            : base(purchasesResult)
        {
            try
            {
                // Purchases stays null when the key is absent; a value that is present must be a
                // Godot array, or the cast throws.
                Purchases = purchasesResult.Contains("purchases")
                    ? GooglePlayBillingUtils.ConvertPurchaseDictionaryArray((Godot.Collections.Array)purchasesResult["purchases"])
                    : null;
            }
            catch (Exception e)
            {
                // Any conversion error is printed and swallowed, so construction still succeeds
                // and Purchases stays null.
                GD.Print("PurchasesResult: ", e.ToString());
            }
        }

        // Properties
        public Purchase[] Purchases { get; set; }
    }
}
