/*
 * Relays Google Play billing between the game and the engine singleton the plugin registers. The
 * public methods pass requests straight to the plugin, which answers later through its own
 * signals. _Ready connects each of those signals to a private handler that re-emits it under this
 * node's signal of the same meaning, so the game listens only here. When the singleton is missing,
 * _payment stays null and IsAvailable stays false: the void calls do nothing, IsReady is false and
 * Purchase returns null. The node has to enter the tree, so that _Ready runs, before any call
 * reaches the plugin.
 */
using Godot;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    /// <summary>
    /// Autoload at /root/GooglePlayBilling wrapping the engine singleton "GodotGooglePlayBilling":
    /// calls go to the plugin, and the plugin's signals come back under the names below.
    /// </summary>
    public class GooglePlayBilling : Node
    {
        [Signal] public delegate void Connected();
        [Signal] public delegate void Disconnected();
        [Signal] public delegate void ConnectError(int code, string message);
        [Signal] public delegate void PurchasesUpdated(Godot.Collections.Array purchases);
        [Signal] public delegate void PurchaseError(int code, string message);
        [Signal] public delegate void SkuDetailsQueryCompleted(Godot.Collections.Array skuDetails);
        [Signal] public delegate void PurchaseAcknowledged(string purchaseToken);
        [Signal] public delegate void PurchaseAcknowledgementError(int code, string message);
        [Signal] public delegate void QueryPurchasesResponse(Godot.Collections.Dictionary purchasesResult);
        /// <summary>
        /// Not relayed from the plugin: _Notification raises it when the app returns to the front.
        /// </summary>
        [Signal] public delegate void BillingResume();

        /// <summary>
        /// Stays null until _Ready finds the plugin; the void calls guard it with ?. and IsReady
        /// and Purchase guard it with IsAvailable.
        /// </summary>
        private Godot.Object _payment;

        public bool IsAvailable { get; private set; }

        public override void _Ready()
        {
            if (Engine.HasSingleton("GodotGooglePlayBilling"))
            {
                IsAvailable = true;
                _payment = Engine.GetSingleton("GodotGooglePlayBilling");

                // Each plugin signal is bound to the handler named by nameof, so a renamed handler
                // stays connected, but the plugin's snake_case signal names must match exactly.
                _payment.Connect("connected", this, nameof(OnConnected));
                _payment.Connect("disconnected", this, nameof(OnDisconnected));
                _payment.Connect("connect_error", this, nameof(OnConnectError));
                _payment.Connect("purchases_updated", this, nameof(OnPurchasesUpdated));
                _payment.Connect("purchase_error", this, nameof(OnPurchaseError));
                _payment.Connect("sku_details_query_completed", this, nameof(OnSkuDetailsQueryCompleted));
                _payment.Connect("purchase_acknowledged", this, nameof(OnPurchaseAcknowledged));
                _payment.Connect("purchase_acknowledgement_error", this, nameof(OnPurchaseAcknowledgementError));
                _payment.Connect("query_purchases_response", this, nameof(OnQueryPurchasesResponse));
            }
        }

        public override void _Notification(int what)
        {
            // The app came back to the front, e.g. after the store's own screen was closed.
            if (what == NotificationAppResumed)
            {
                EmitSignal(nameof(BillingResume));
            }
        }

        public void StartConnection()
        {
            // The outcome arrives later as Connected or ConnectError.
            _payment?.Call("startConnection");
        }

        public bool IsReady()
        {
            // The && stops before _payment is touched when the plugin is missing, so Call is never
            // made on null.
            return IsAvailable && (bool)_payment.Call("isReady");
        }

        public void QuerySkuDetails(string[] querySkuDetails, PurchaseType type)
        {
            // The details come back through SkuDetailsQueryCompleted.
            _payment?.Call("querySkuDetails", querySkuDetails, GetPurchaseTypeName(type));
        }

        public void QueryPurchases(PurchaseType purchaseType)
        {
            // Answered through QueryPurchasesResponse.
            _payment?.Call("queryPurchases", GetPurchaseTypeName(purchaseType));
        }

        /// <summary>
        /// Returns the result of launching the store's purchase flow, or null without the plugin;
        /// the purchase itself arrives later through PurchasesUpdated or PurchaseError.
        /// </summary>
        public BillingResult Purchase(string sku)
        {
            if (!IsAvailable)
            {
                return null;
            }
            // The plugin returns a dictionary that must hold "status", which BillingResult reads
            // without checking.
            return new BillingResult((Godot.Collections.Dictionary)_payment.Call("purchase", sku));
        }

        public void AcknowledgePurchase(string purchaseToken)
        {
            // Answered by PurchaseAcknowledged or PurchaseAcknowledgementError.
            _payment?.Call("acknowledgePurchase", purchaseToken);
        }

        private static string GetPurchaseTypeName(PurchaseType type)
        {
            // Every type but InApp becomes "subs".
            return type == PurchaseType.InApp ? "inapp" : "subs";
        }

        private void OnConnected()
        {
            EmitSignal(nameof(Connected));
        }

        private void OnDisconnected()
        {
            EmitSignal(nameof(Disconnected));
        }

        private void OnConnectError(int code, string message)
        {
            EmitSignal(nameof(ConnectError), code, message);
        }

        private void OnPurchasesUpdated(Godot.Collections.Array purchases)
        {
            EmitSignal(nameof(PurchasesUpdated), purchases);
        }

        private void OnPurchaseError(int code, string message)
        {
            EmitSignal(nameof(PurchaseError), code, message);
        }

        private void OnSkuDetailsQueryCompleted(Godot.Collections.Array skuDetails)
        {
            EmitSignal(nameof(SkuDetailsQueryCompleted), skuDetails);
        }

        private void OnPurchaseAcknowledged(string purchaseToken)
        {
            EmitSignal(nameof(PurchaseAcknowledged), purchaseToken);
        }

        // The plugin adds the token; the game's handler takes only the code and message.
        private void OnPurchaseAcknowledgementError(int code, string message, string purchaseToken)
        {
            EmitSignal(nameof(PurchaseAcknowledgementError), code, message);
        }

        private void OnQueryPurchasesResponse(Godot.Collections.Dictionary purchasesResult)
        {
            EmitSignal(nameof(QueryPurchasesResponse), purchasesResult);
        }
    }
}
