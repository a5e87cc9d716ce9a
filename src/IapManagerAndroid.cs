/*
 * Connects the store layer to Google Play Billing. InitIap loads cached purchase flags and default
 * prices, then, if the plugin is available, wires its signals and starts a connection. Once
 * connected, it requests product details, which update prices, and owned purchases. A successful
 * purchase query clears the cache, resets every product and re-applies the owned list. Purchase
 * updates go through the same UpdatePurchasedItems, which sets each flag, writes the cache,
 * acknowledges new purchases and saves the encrypted cache. A disconnect retries after 5 seconds.
 */
using Godot;
using System;
using System.Collections.Generic;
using AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling;

public class IapManagerAndroid : IapManager
{
	/// <summary>
	/// Callbacks look products up by these store id strings, so they must match the keys given to
	/// SetupIapProduct below.
	/// </summary>
	protected Dictionary<ProductSku,string> productsSku = new Dictionary<ProductSku,string> {
		{ ProductSku.removeAds, "remove_ads" },
		{ ProductSku.unlockFoods, "unlock_foods" },
		{ ProductSku.unlockAll, "unlock_all" },
		{ ProductSku.unlockDifferences, "unlock_differences" }
	};

	private GooglePlayBilling payment;

	protected override void InitIap()
	{
		SetupIapProducts();

		payment = GetNode<GooglePlayBilling>("/root/GooglePlayBilling");
		if (payment.IsAvailable)
		{
			payment.Connect("Connected", this, nameof(OnConnected));
			payment.Connect("Disconnected", this, nameof(OnDisconnected));
			payment.Connect("ConnectError", this, nameof(OnConnectError));
			payment.Connect("PurchasesUpdated", this, nameof(OnPurchasesUpdated));
			payment.Connect("PurchaseError", this, nameof(OnPurchaseError));
			payment.Connect("SkuDetailsQueryCompleted", this, nameof(OnSkuDetailsQueryCompleted));
			payment.Connect("PurchaseAcknowledged", this, nameof(OnPurchaseAcknowledged));
			payment.Connect("PurchaseAcknowledgementError", this, nameof(OnPurchaseAcknowledgementError));
			payment.Connect("QueryPurchasesResponse", this, nameof(OnQueryPurchasesResponse));
			payment.Connect("BillingResume", this, nameof(OnBillingResume));

			payment.StartConnection();
		}
		else
		{
			GD.Print("Android IAP support is not enabled");
		}
	}

	/// <summary>
	/// On Android results arrive as signals, so there is nothing to poll.
	/// </summary>
	public override void CheckPendingEvents() { }

	/// <summary>
	/// Every later disconnect schedules another retry, so reconnecting continues for as long as
	/// disconnects keep coming.
	/// </summary>
	async private void OnDisconnected()
	{
		// Wait 5 seconds and reconnect
		await ToSignal(GetTree().CreateTimer(5.0f, oneShot: true), "timeout");
		payment.StartConnection();
	}

	private void OnConnected()
	{
		// Results come back through SkuDetailsQueryCompleted and QueryPurchasesResponse.
		payment.QuerySkuDetails(GetSkuArrayFromDictionary(productsSku), PurchaseType.InApp);
		payment.QueryPurchases(PurchaseType.InApp);
	}

	private void OnBillingResume()
	{
		RestorePurchases();
	}

	private void OnPurchaseAcknowledged(string purchaseToken)
	{

	}

	private void OnQueryPurchasesResponse(Godot.Collections.Dictionary purchasesResultDictionary)
	{
		var result = new PurchasesResult(purchasesResultDictionary);
		// Only a successful response resets state; on any other status the cached flags stay as
		// they are.
		if (result.Status == (int)BillingResponseCode.Ok)
		{
			// Clearing first means any product missing from the response ends up not purchased.
			iapCachefile.Clear();
			SetAllProductsNotPurchased();
			UpdatePurchasedItems(result.Purchases);
		}
	}

	private void OnPurchasesUpdated(Godot.Collections.Array arrPurchases)
	{
		Purchase[] purchases = GooglePlayBillingUtils.ConvertPurchaseDictionaryArray(arrPurchases);
		UpdatePurchasedItems(purchases);
	}

	private void OnSkuDetailsQueryCompleted(Godot.Collections.Array arrSkuDetails)
	{
		var skuDetails = GooglePlayBillingUtils.ConvertSkuDetailsDictionaryArray(arrSkuDetails);

		foreach (SkuDetails detail in skuDetails)
		{
			iapProducts[detail.Sku].UpdatePrice(detail.Price);
		}
	}

	public override void RestorePurchases()
	{
		// When ready it reruns the queries directly; otherwise starting a connection triggers them
		// through OnConnected.
		if (payment.IsReady())
		{
			OnConnected();
		}
		else
		{
			payment.StartConnection();
		}
	}

	public override void Purchase(ProductSku sku)
	{
		// The result only reports whether the purchase flow started; the outcome arrives through
		// PurchasesUpdated or PurchaseError.
		var result = payment.Purchase(GetProductSkuName(sku));
		if (result != null)
		{
			if (result.Status != (int)BillingResponseCode.Ok)
			{
				GD.Print(string.Format("Purchase error: {0} {1}", result.ResponseCode, result.DebugMessage));
			}
		}
	}

	private void OnConnectError(int code, string message)
	{
		GD.Print("Iap manager, OnConnectError: " + message);
	}

	private void OnPurchaseError(int code, string message)
	{
		GD.Print("Iap manager, OnPurchaseError: " + message);
	}

	private void OnPurchaseAcknowledgementError(int code, string message)
	{
		GD.Print("Iap manager, OnPurchaseAcknowledgementError: " + message);
	}

	private void UpdatePurchasedItems(Purchase[] purchases)
	{
		if (purchases != null)
		{
			foreach (Purchase purchase in purchases)
			{
				// Any state other than Purchased sets the product's flag to false.
				bool isPurchased = purchase.PurchaseState == PurchaseState.Purchased;

				foreach (string sku in purchase.Products)
				{
					iapProducts[sku].SetPurchased(isPurchased);
					iapCachefile.SetValue("", sku, isPurchased);
				}

				// Only completed purchases that are not yet acknowledged are acknowledged.
				if (isPurchased && !purchase.IsAcknowledged)
				{
					payment.AcknowledgePurchase(purchase.PurchaseToken);
				}
			}
		}

		// The cache is saved even when the purchase list is null.
		iapCachefile.SaveEncrypted(iapCachefilePath, iapCacheFileKey);
	}

	protected override string GetProductSkuName(ProductSku sku)
	{
		return productsSku[sku];
	}

	/// <summary>
	/// The cache is loaded first so products start with their saved flags; these prices stay until
	/// store details replace them.
	/// </summary>
	private void SetupIapProducts()
	{
		iapCachefile.LoadEncrypted(iapCachefilePath, iapCacheFileKey);

		SetupIapProduct(productsSku[ProductSku.removeAds], "3.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockFoods], "1.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockAll], "5.99 $");
		SetupIapProduct(productsSku[ProductSku.unlockDifferences], "1.99 $");
	}
}
