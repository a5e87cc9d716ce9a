/*
 * Converts Godot arrays of dictionaries into typed C# arrays, wrapping each dictionary in a
 * Purchase or SkuDetails object in the same order. Both converters return null for a null input.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public static class GooglePlayBillingUtils
    {
        public static Purchase[] ConvertPurchaseDictionaryArray(Godot.Collections.Array arrPurchases)
        {
            if (arrPurchases == null)
            {
                return null;
            }
            
            Purchase[] arrNativePurchases = new Purchase[arrPurchases.Count];
            for (int i = 0; i < arrPurchases.Count; i++)
            {
                // Each element is cast to a Godot dictionary, so an element of any other type
                // throws InvalidCastException here.
                arrNativePurchases[i] = new Purchase((Godot.Collections.Dictionary)arrPurchases[i]);
            }
            return arrNativePurchases;
        }
        
        public static SkuDetails[] ConvertSkuDetailsDictionaryArray(Godot.Collections.Array arrSkuDetails)
        {
            if (arrSkuDetails == null)
            {
                return null;
            }
            
            SkuDetails[] arrNativeSkuDetails = new SkuDetails[arrSkuDetails.Count];
            for (int i = 0; i < arrSkuDetails.Count; i++)
            {
                // As in the purchase converter, every element must be a Godot dictionary for the
                // cast to succeed.
                arrNativeSkuDetails[i] = new SkuDetails((Godot.Collections.Dictionary)arrSkuDetails[i]);
            }
            return arrNativeSkuDetails;
        }
    }
}
