// Stand-in for the iOS in-app store device plugin (engine singleton "InAppStore"), answering unpaid.
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// Queues events, as the plugin does, from its own state: product info for the requested products it
/// has a price for, and purchases and restores of the products it holds. Both are empty until a test's
/// own SetPrice or AddOwnedProduct; buying a product not held gives an "error" event.
/// </summary>
public class InAppStore : Godot.Object
{
    private readonly Dictionary<string, string> prices = new Dictionary<string, string>();
    private readonly List<string> owned = new List<string>();
    private readonly Queue<Godot.Collections.Dictionary> events = new Queue<Godot.Collections.Dictionary>();

    public void SetPrice(string productId, string price)
    {
        prices[productId] = price;
    }

    public void AddOwnedProduct(string productId)
    {
        if (!owned.Contains(productId))
        {
            owned.Add(productId);
        }
    }

    /// <summary>Transactions are not kept here, so there is nothing to finish either way.</summary>
    public void set_auto_finish_transaction(bool autoFinish) { }

    public Error request_product_info(Godot.Collections.Dictionary products)
    {
        var ids = (string[])products["product_ids"];
        var known = ids.Where(prices.ContainsKey).ToArray();
        events.Enqueue(new Godot.Collections.Dictionary
        {
            { "type", "product_info" },
            { "result", "ok" },
            { "ids", known },
            { "localized_prices", known.Select(id => prices[id]).ToArray() },
            { "invalid_ids", ids.Except(known).ToArray() }
        });
        return Error.Ok;
    }

    public Error purchase(Godot.Collections.Dictionary product)
    {
        var productId = (string)product["product_id"];
        var e = new Godot.Collections.Dictionary { { "type", "purchase" }, { "product_id", productId } };
        if (owned.Contains(productId))
        {
            e["result"] = "ok";
        }
        else
        {
            e["result"] = "error";
            e["error"] = "No store in the stand-in: " + productId + " was not bought.";
        }
        events.Enqueue(e);
        return Error.Ok;
    }

    public Error restore_purchases()
    {
        foreach (string productId in owned)
        {
            events.Enqueue(new Godot.Collections.Dictionary { { "type", "restore" }, { "result", "ok" }, { "product_id", productId } });
        }
        return Error.Ok;
    }

    public int get_pending_event_count() => events.Count;

    public Godot.Collections.Dictionary pop_pending_event() => events.Dequeue();
}
