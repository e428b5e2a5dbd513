using System.ComponentModel.Composition;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
using RalnoRa.Data;
using System.Data.Common;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>
    /// Represents the loyalty processor plugin
    /// </summary>
	[InheritedExport(typeof(ILoyaltyProcessor))]
    public interface ILoyaltyProcessor
    {
        bool Active { get; set; }
        string Name { get; }
        bool IntegrateLocalPoints { get; set; }
        decimal PointsToAmountRatio { get; set; }
        bool UsePointsAsPaymentType { get; set; }

        /// <summary>
        /// Represents whether a hold was done or not, so when we commit we should refund what we did in the hold
        /// </summary>
        bool IsHoldSuccessful { get; set; }

		/// <summary>
		/// Represents an action for processors to set the customer (e.g.: in the POS, the setter will set the customer's information from a document)
		/// </summary>
	    Action<Entity, DbUniversal> CustomerSetter { get; set; }

        /// <summary>
        /// Gets the identifier of the current customer in the loyalty processor
        /// </summary>
        /// <param name="dbContext">database context</param>
        /// <param name="customer">the customer</param>
        /// <param name="customerIdentifier">identifier of the loyalty processor's customer</param>
        /// <param name="number">number of the customer</param>
        /// <returns>A string with an optional message</returns>
        string GetCustomerIdentifier(DbUniversal dbContext, ref Entity customer, ref string customerIdentifier, string number = "");

		/// <summary>
		/// Creates a new customer and subscribes to the loyalty method
		/// </summary>
		/// <param name="dbContext">the database context</param>
		/// <param name="actualEntity">the customer that we're using</param>
		/// <param name="customerIdentifier">An empty string that it will return with the identifier of the customer</param>
		/// <param name="currentEntity">Entity with the customers data</param>
		/// <param name="createOnXD">true (by default) if customer information should be saved on database, false if only create the customer on the loyalty processing system and don't save it on the database (grid's entity data)</param>
		/// <returns>The message to show to the operator</returns>
		string CreateSubscriptionCustomer(DbUniversal dbContext, ref Entity actualEntity, ref string customerIdentifier, Entity currentEntity = null, bool createOnXD = true);

        /// <summary>
        /// Validates if the movement is done using a real customer (system specific, retail card, vat number, etc)
        /// </summary>
        /// <param name="customer">the current customer</param>
        /// <returns>True if it's valid otherwise false</returns>
        bool ValidateSubscriber(Entity customer);

        /// <summary>
        /// Hold a document for later processing
        /// </summary>
        /// <param name="customer">the current customer</param>
        /// <param name="documentHeader">document's header</param>
        /// <param name="documentBodyList">document's list of items</param>
        void HoldMovement(Entity customer, DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodyList);

        /// <summary>
        /// Cancels a held movement
        /// </summary>
        /// <returns>True if it was canceled, false if something went wrong</returns>
        bool CancelHoldMovement();

        /// <summary>
        /// Is a registered customer
        /// </summary>
        /// <param name="customer">the current customer</param>
        /// <returns>True if the customer is a subscriber/registered otherwise false for anonymous</returns>
        bool IsSubscriber(Entity customer);

        /// <summary>
        /// Gets the balance of the current customer (in amount, the points method should convert it accordingly)
        /// </summary>
        /// <param name="customer">the current customer</param>
        /// <returns>the amount of the balance</returns>
        decimal GetSubscriberBalance(Entity customer);

        /// <summary>
        /// Gets the balance of the current customer (in points, the amount method should convert it accordingly)
        /// </summary>
        /// <returns>the amount of the balance</returns>
        decimal GetAvailablePoints();

        /// <summary>
        /// Returns true if the customer has balance available to use
        /// </summary>
        bool HasBalance();

        /// <summary>
        /// Resets customer balance and campaigns
        /// </summary>
        void ResetBalanceAndCampaigns();

        /// <summary>
        /// Returns true if the map that holds the advanced discount settings is not empty
        /// </summary>
        /// <returns>True if it has discounts, otherwise false</returns>
        bool HasDiscounts();

        /// <summary>
        /// Sets the advanced discount settings with the correct height according to the itemBE sizes
        /// </summary>
        /// <param name="settings">list of advanced discount settings to prepare for processing</param>
        /// <param name="documentHeader">the document header</param>
        /// <param name="listDocumentTable">the list of documents for processing</param>
        void SetDiscountsToAdvancedDiscountSettings(List<AdvancedDiscountSettings> settings, DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocumentTable);

        /// <summary>
        /// Gets the points's amount money available, the amount of points to use and the amount of discount
        /// </summary>
        /// <param name="total">the total to pay</param>
        /// <param name="discountAmount">the discount amount to keep track on the local point system</param>
        /// <returns>A response containing a message and whether we should use points or not</returns>
        FunctionResponse ProcessPoints(decimal total, ref decimal discountAmount);

        /// <summary>
        /// Commits the movement
        /// </summary>
        /// <param name="dbContext">the database context</param>
        /// <param name="customer">the customer</param>
        /// <param name="documentHeader">header of the document</param>
        /// <param name="documentBodyList">list with the lines of the document</param>
        void InsertMovement(DbUniversal dbContext, Entity customer, DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodyList);

        /// <summary>
        /// Sets the points of customer's balance manually if possible
        /// </summary>
        /// <param name="customer">the customer</param>
        /// <param name="points">Amount of points to set</param>
        /// <param name="movement">type of movement</param>
        /// <param name="reason">the reason</param>
        /// <param name="docId">the document id</param>
        void SetPointsManually(Entity customer, int points, LoyaltyPointMovementType movement, LoyaltyManualPointMovementReason reason, string docId = null);

        /// <summary>
        /// Refund a document
        /// </summary>
        /// <param name="listReturns">Document information to refund</param>
        void RefundDocument(List<LoyaltyProcessorReturnObject> listReturns);
    }
}
