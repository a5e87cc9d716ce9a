using Godot;

namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    public class BillingResult
    {
        // Constructor
        public BillingResult()
        {
        }

        // Constructor from a Godot Dictionary
        public BillingResult(Godot.Collections.Dictionary billingResult)
        {
            // The plugin sends "response_code" and "debug_message" only with a failed status.
            Status = (int)billingResult["status"];
            ResponseCode = billingResult.Contains("response_code")
                ? (BillingResponseCode)(int)billingResult["response_code"]
                : BillingResponseCode.Ok;
            DebugMessage = billingResult.Contains("debug_message")
                ? (string)billingResult["debug_message"]
                : null;
        }

        // Properties
        public int Status { get; set; }
        public BillingResponseCode ResponseCode { get; set; }
        public string DebugMessage { get; set; }
    }
}
