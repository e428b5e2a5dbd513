/*
 * Describes discount results and the data a discount can be aimed at. AdvancedDiscountSettings
 * records one change: its kind is in Changes, its size in Amount, and the line or whole document
 * it touches is identified by AffectedObjectId. AdvancedDiscountTarget copies a fixed set of
 * fields from an Entity into a plain object.
 */
using RalnoRa.Entities;
using System;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public partial class AdvancedDiscountSettings
	{

		public enum AffectedType
		{
			Line,
			Document,
			// The POS's names: a rule on a document line, a rule on the whole sale.
			StockDocumentLine = Line,
			SalesDocument = Document
		}

		/// <summary>
		/// The members from QuantityOffer through OfferPercentageLine take implicit values in
		/// declaration order, and the aliases below reuse those values. Inserting a member among
		/// them therefore renumbers every later member and alias. Because several names share one
		/// value, converting a value back to its name may yield any of its spellings.
		/// </summary>
		public enum ChangeType
		{
			QuantityOffer, 
			DiscountPercentage,
			DiscountAmount,
			PointsAmount, 
			VoucherAmount,
			VoucherPercentage,
			/// <summary>
			/// The line's price is set to Amount.
			/// </summary>
			Price,
			/// <summary>
			/// Amount units of OfferedItemKeyId are offered on a new line.
			/// </summary>
			QuantityOfferNewItem,
			NONE,
			USE_DEFAULT,
			SpecialOffers,
			OfferVoucherWithLowerThreshold,
			OfferVoucherWithHigherThreshold,
			GeneratedClientReward,
			GeneratedVolumeGift,
			OfferTotalLine,
			OfferPercentageLine,
			// The POS's discount screens: row 0 of their type combo an amount, row 1 a percentage ("%").
			CALCULATED_DISCOUNT = DiscountAmount,
			CALCULATED_VALUE = DiscountPercentage,
			VOUCHER_VALUE = VoucherAmount,
			VOUCHER_PERCENT = VoucherPercentage,
			Percentage = DiscountPercentage,
			Percent = DiscountPercentage,
			Amount = DiscountAmount,
			Fixed = DiscountAmount,
			Free = QuantityOffer,
			OfferVoucherFixedAmount = VoucherAmount,
			OfferVoucherPercentualPrice = VoucherPercentage
		}

		public AdvancedDiscountSettings()
		{
		}

		public Guid Id { get; set; }

		/// <summary>
		/// For a Line, OffersTemplate stores the Guid of the DocumentBodyBE here.
		/// </summary>
		public Guid AffectedObjectId { get; set; }

		public AffectedType AffectedObjectType { get; set; }

		/// <summary>
		/// Decides how Amount is read; OffersTemplate uses QuantityOffer, with Amount as the number
		/// of units offered on the affected line.
		/// </summary>
		public ChangeType Changes { get; set; }

		public decimal Amount { get; set; }

		public VoucherSettings VoucherData { get; set; }

	}

	public class AdvancedDiscountTarget
	{
		public AdvancedDiscountTarget()
		{
		}

		public AdvancedDiscountTarget (Entity entity)
		{
			// A null entity yields a target with every property left at its default value.
			if (entity == null) {
				return;
			}
			this.KeyId = entity.KeyId;
			this.DateOfBirth = entity.DateOfBirth;
			this.SalesMan = entity.SalesMan;
			this.Gender = entity.Gender;
			this.PostalCode = entity.PostalCode;
			this.City = entity.City;
			this.State = entity.State;
			this.Country = entity.Country;
			this.SalesZoneId = entity.SalesZoneId;
			this.EntityGroupId = entity.EntityGroupId;
			this.TypeHolder = entity.TypeHolder;
		}

		#region Entity Technical Fields

		[DisplayNameLocalized(4251)]
		public string KeyId { get; set; }

		[DisplayNameLocalized(105)]
		public DateTime DateOfBirth { get; set; }

		[DisplayNameLocalized(14080)]
		public int SalesMan { get; set; }

		[DisplayNameLocalized(14130)]
		public bool Gender { get; set; }

		[DisplayNameLocalized(31239)]
		public string PostalCode { get; set; }

		[DisplayNameLocalized(30847)]
		public string City { get; set; }

		[DisplayNameLocalized(31079)]
		public string State { get; set; }

		[DisplayNameLocalized(31242)]
		public string Country { get; set; }

		[DisplayNameLocalized(39345)]
		public int SalesZoneId { get; set; }

		[DisplayNameLocalized(36716)]
		public int EntityGroupId { get; set; }

		[DisplayNameLocalized(31911)]
		public string TypeHolder { get; set; }

		#endregion
	}
}
