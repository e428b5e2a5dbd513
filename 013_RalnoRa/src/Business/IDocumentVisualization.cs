using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	/// <summary>
	/// Represents a document through a set of lines and total records and allows virtual
	/// calculations.
	/// </summary>
	public interface IDocumentVisualization
	{
		int CurrentUserId
		{
			get;
			set;
		}

		Entities.Entity CurrentCustomer
		{
			get;
			set;
		}

		/// <summary>
		/// Keeps the user who first created the document, even after CurrentUserId changes.
		/// </summary>
		int FirstCreationUserId { get; }

		decimal Total { get; }

		/// <summary>
		/// Each Virtual total is a calculated figure kept beside the stored one of the same name.
		/// </summary>
		decimal VirtualTotal { get; }

		decimal SubTotal { get; }

		/// <summary>
		/// The subtotal with the entrance amount left out.
		/// </summary>
		decimal SubTotalWithoutEntrance { get; }

		decimal VirtualSubTotal { get; }

		decimal HeaderDiscount { get; }

		decimal VirtualHeaderDiscount { get; }

		decimal TotalDiscounts { get; }

		decimal VirtualTotalDiscounts { get; }

		decimal TotalTaxes { get; }

		decimal TotalShipmentCostTaxes { get; }

		decimal VirtualTotalTaxes { get; }

		decimal TotalHoldingTaxes { get; }

		decimal TotalServiceTax { get; }

		decimal TotalShipmentCosts { get; }

		decimal VirtualTotalServiceTax { get; }

		decimal TotalNonFiscalAdvance { get; }

		bool SameRegion { get; }

		/// <summary>
		/// Gets a list with the document lines
		/// </summary>
		/// <returns>A file list</returns>
		List<DocumentBodyBE> GetList();
		
		/// <summary>
		/// Reloads the document from its internal source.
		/// <para>Additionally, it recalculates all totals and virtual totals.</para>
		/// </summary>
		void ReloadAndRecalculateAll(bool forceBodyRecalculation, bool skipCustomerDiscountApplication, DbUniversal dbContext = null);
	}
}
