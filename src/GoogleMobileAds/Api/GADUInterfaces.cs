using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents an in-app purchase.
    /// </summary>
    public interface ICustomInAppPurchase
    {
        /// <summary>
        /// Gets the product id of the in-app purchase.
        /// </summary>
        /// <remarks>
        /// This id is specified on your Play Developer Console during application
        /// creation.
        /// </remarks>
        string ProductId { get; }

        /// <summary>
        /// Record whether the purchase was successful or not.
        /// </summary>
        /// <param name="resolution">The result of the purchase.</param>
        void RecordResolution(PurchaseResolutionType resolution);
    }

    /// <summary>
    /// Handles an in-app purchase.
    /// </summary>
    public interface ICustomInAppPurchaseProcessor
    {
        /// <summary>
        /// This method is invoked when your app attempts to make a in app purchase.
        /// </summary>
        /// <param name="purchase">An object representing the in-app purchase.</param>
        /// <seealso cref="ICustomInAppPurchase" />
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }

    /// <summary>
    /// Handles a default in-app purchase.
    /// </summary>
    public interface IDefaultInAppPurchaseProcessor
    {
        /// <summary>
        /// This method is invoked when your app makes a SimpleAPI purchase.
        /// </summary>
        /// <param name="result">An object representing the in app purchase result."/></param>
        void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);

        /// <summary>
        /// This method is invoked when your app makes a SimpleAPI purchase.
        /// </summary>
        /// <param name="sku">A SKU checked for purchase validation.</param>
        /// <returns><c>true</c> if the purchase check for the given <c>sku</c> 
        /// returns valid.</returns>
        bool IsValidPurchase(string sku);

        /// <summary>
        /// Gets the android public key - required for verifying
        /// validating purchases.
        /// </summary>
        string AndroidPublicKey { get; }
    }

    /// <summary>
    /// Represents the results from an in-app purchase.
    /// </summary>
    public interface IInAppPurchaseResult
    {
        /// <summary>
        /// Gets the product id of the in-app purchase.
        /// </summary>
        /// <remarks>
        /// This id is specified on your Play Developer Console during application
        /// creation.
        /// </remarks>
        string ProductId { get; }

        /// <summary>
        /// Mark the purchase as completed so your user does not get charged for the
        /// in-app purchase.
        /// </summary>
        void FinishPurchase();
    }

    /// <summary>
    /// Represents the results of the in-app purchase.
    /// </summary>
    public enum PurchaseResolutionType
    {
        /// <summary>
        /// The product id is for an in-app purchase, but the purchase failed.
        /// </summary>
        Failure,

        /// <summary>
        /// The in-app purchase succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// The Product id is for an in-app purchase, but the purchase was
        /// cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// The product id is for an in-app purchase, but the product was used
        /// again after purchase.
        /// </summary>
        InvalidProduct
    }
}
