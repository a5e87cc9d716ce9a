/*
 * Connects the store layer to the iOS InAppStore singleton. Unlike on Android, results are queued
 * rather than signalled, so CheckPendingEvents must be called again and again to drain the queue.
 * Events whose result is "ok" are dispatched: product_info updates prices, while restore and
 * purchase mark the product bought and save the encrypted cache. Products are set up from the
 * cache with default prices before the store is queried.
 */
using Godot;
using System;
using System.Collections.Generic;

public class IapManagerIos : IapManager
{
	/// <summary>
	/// These ids differ from the Android ones and include the famous places and coloring products.
	/// </summary>
	protected Dictionary<ProductSku,string> productsSku = new Dictionary<ProductSku,string> {
		{ ProductSku.unlockFoods, "unlock_foods_gk" },
		{ ProductSku.unlockFamousPlaces, "unlock_famous_places_gk" },
		{ ProductSku.unlockColoring, "unlock_coloring_gk" },
		{ ProductSku.unlockAll, "unlock_all_gk" },
		{ ProductSku.unlockDifferences, "unlock_differences_gk" }
	};

	private Godot.Object payment;
	/// <summary>
	/// Both argument dictionaries are reused between calls; product_ids is filled once in InitIap.
	/// </summary>
	private Godot.Collections.Dictionary productsSkuDictionary = new Godot.Collections.Dictionary();
	private Godot.Collections.Dictionary purchaseDictionary = new Godot.Collections.Dictionary();

	protected override void InitIap()
	{
		SetupIapProducts();

		if (Engine.HasSingleton("InAppStore"))
		{
			payment = Engine.GetSingleton("InAppStore");
			payment?.Call("set_auto_finish_transaction", true);
			productsSkuDictionary.Add("product_ids", GetSkuArrayFromDictionary(productsSku));
			RequestProductInfo();
		}
		else
		{
			GD.Print("Ios IAP support is not enabled");
		}
	}

	public override void CheckPendingEvents()
	{
		// A null payment reports zero events, so without the singleton this loop does nothing.
		while (GetPendingEventCount() > 0)
		{
			var e = payment.Call("pop_pending_event") as Godot.Collections.Dictionary;
			if (e != null)
			{
				HandleIapEvent(e);
			}
		}
	}

	private void HandleIapEvent(Godot.Collections.Dictionary iapEvent)
	{
		string type = (string)iapEvent["type"];

		if ((string)iapEvent["result"] == "ok")
		{
			if (type == "product_info")
			{
				HandleProductInfoEvent(iapEvent);
			}
			else if (type == "restore" || type == "purchase")
			{
				HandleRestoreOrPurchaseEvent(iapEvent);
			}
		}
		else
		{
			GD.Print("Iap manager, error for event: " + type);
		}
	}

	private void HandleProductInfoEvent(Godot.Collections.Dictionary iapEvent)
	{
		// The two arrays pair up by index: ids[i] is priced by localized_prices[i].
		string[] skuIds = (iapEvent["ids"] as string[]);
		string[] skuPrices = (iapEvent["localized_prices"] as string[]);

		// If either array is missing or is not a string array, the event is ignored.
		if (skuIds == null || skuPrices == null)
		{
			return;
		}

		for (int i = 0; i < skuIds.Length; ++i)
		{
			string sku = skuIds[i];
			string price = skuPrices[i];
			iapProducts[sku].UpdatePrice(price);
		}
	}

	private void HandleRestoreOrPurchaseEvent(Godot.Collections.Dictionary iapEvent)
	{
		string sku = (string)iapEvent["product_id"];
		// Nothing here ever sets a product back to not purchased.
		iapProducts[sku].SetPurchased(true);

		iapCachefile.SetValue("", sku, true);
		iapCachefile.SaveEncrypted(iapCachefilePath, iapCacheFileKey);
	}

	public override void RestorePurchases()
	{
		RequestProductInfo();
		if (payment == null) { return; }
		// The file cache is cleared only when the restore call is accepted; the flags held in
		// memory are left as they are, and restored products come back as restore events.
		if ((Godot.Error)payment.Call("restore_purchases") == Godot.Error.Ok)
		{
			iapCachefile.Clear();
		}
	}

	public override void Purchase(ProductSku sku)
	{
		purchaseDictionary["product_id"] = GetProductSkuName(sku);
		payment?.Call("purchase", purchaseDictionary);
	}

	private void RequestProductInfo()
	{
		payment?.Call("request_product_info", productsSkuDictionary);
	}

	private int GetPendingEventCount()
	{
		if (payment == null) { return 0; }
		return (int)payment.Call("get_pending_event_count");
	}

	protected override string GetProductSkuName(ProductSku sku)
	{
		return productsSku[sku];
	}

	private void SetupIapProducts()
	{
		iapCachefile.LoadEncrypted(iapCachefilePath, iapCacheFileKey);

		SetupIapProduct(productsSku[ProductSku.unlockFoods], "2.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockFamousPlaces], "2.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockColoring], "2.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockAll], "6.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockDifferences], "2.99 $");
	}
}
