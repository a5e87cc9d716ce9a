// Stand-in for the Android Google Play billing device plugin (engine singleton "GodotGooglePlayBilling"), answering unpaid.
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// Answers from its own state: the details of requested skus it has a price for, and the purchases it
/// holds. Both are empty until a test's own SetPrice or AddOwnedProduct; purchase always fails. Answers
/// come at once, as signals named as the plugin's.
/// </summary>
public class GodotGooglePlayBilling : Godot.Object
{
    private const int StatusOk = 0;
    private const int StatusFailed = 1;
    private const int BillingUnavailable = 3;
    private const int ItemNotOwned = 8;
    private const int PurchaseStatePurchased = 1;

    private readonly Dictionary<string, string> prices = new Dictionary<string, string>();
    private readonly List<string> owned = new List<string>();
    private readonly HashSet<string> acknowledged = new HashSet<string>();
    private bool ready;

    public void SetPrice(string sku, string price)
    {
        prices[sku] = price;
    }

    public void AddOwnedProduct(string sku)
    {
        if (!owned.Contains(sku))
        {
            owned.Add(sku);
        }
    }

    /// <summary>As a refund: the next query no longer holds the purchase.</summary>
    public void RemoveOwnedProduct(string sku)
    {
        owned.Remove(sku);
        acknowledged.Remove(sku);
    }

    public bool IsAcknowledged(string sku) => acknowledged.Contains(sku);

    public void startConnection()
    {
        ready = true;
        EmitSignal("connected");
    }

    public bool isReady() => ready;

    public void querySkuDetails(string[] skus, string type)
    {
        var details = new Godot.Collections.Array();
        foreach (string sku in skus.Where(prices.ContainsKey))
        {
            details.Add(new Godot.Collections.Dictionary { { "sku", sku }, { "price", prices[sku] } });
        }
        EmitSignal("sku_details_query_completed", details);
    }

    public void queryPurchases(string type)
    {
        var purchases = new Godot.Collections.Array();
        foreach (string sku in owned)
        {
            purchases.Add(new Godot.Collections.Dictionary
            {
                { "purchase_state", PurchaseStatePurchased },
                { "skus", new[] { sku } },
                { "is_acknowledged", acknowledged.Contains(sku) },
                { "purchase_token", TokenOf(sku) }
            });
        }
        EmitSignal("query_purchases_response", new Godot.Collections.Dictionary { { "status", StatusOk }, { "purchases", purchases } });
    }

    /// <summary>No store screen here, so the purchase flow never launches and nothing is bought.</summary>
    public Godot.Collections.Dictionary purchase(string sku)
    {
        return new Godot.Collections.Dictionary
        {
            { "status", StatusFailed },
            { "response_code", BillingUnavailable },
            { "debug_message", "No store in the stand-in: " + sku + " was not bought." }
        };
    }

    public void acknowledgePurchase(string purchaseToken)
    {
        string sku = owned.FirstOrDefault(s => TokenOf(s) == purchaseToken);
        if (sku == null)
        {
            EmitSignal("purchase_acknowledgement_error", ItemNotOwned, "No purchase holds this token.", purchaseToken);
            return;
        }
        acknowledged.Add(sku);
        EmitSignal("purchase_acknowledged", purchaseToken);
    }

    private static string TokenOf(string sku) => "token-" + sku;
}
