namespace AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling
{
    /// <summary>
    /// Numbers are fixed, not ordinal; only Ok (0) means success, negative codes describe the
    /// service connection.
    /// </summary>
    public enum BillingResponseCode
    {
        /**
         * The request has reached the maximum timeout before Google Play responds.
         */
        ServiceTimeout = -3,

        /**
         * Requested feature is not supported by Play Store on the current device.
         */
        FeatureNotSupported = -2,

        /**
         * Play Store service is not connected now - potentially transient state.
         */
        ServiceDisconnected = -1,

        /**
         * Success
         */
        Ok = 0,

        /// <summary>
        /// The user backed out of the billing flow; nothing was bought.
        /// </summary>
        UserCanceled = 1,

        /**
         * The network connection is down
         */
        ServiceUnavailable = 2,

        /**
         * Billing API version is not supported for the type requested
         */
        BillingUnavailable = 3,

        /**
         * Requested SKU is not available for purchase for the calling app
         */
        ItemUnavailable = 4,

        /**
         * Invalid arguments provided to the API.
         */
        DeveloperError = 5,

        /**
         * Fatal error during the API action - general failure.
         */
        Error = 6,

        /**
         * Failure to purchase since the item is already owned
         */
        ItemAlreadyOwned = 7,

        /**
         * Failure to consume since the item is not owned
         */
        ItemNotOwned = 8
    }
}
