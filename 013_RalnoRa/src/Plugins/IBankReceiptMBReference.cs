using RalnoRa.Entities;
using System;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// Interface for handling the generation of MB References for a bank receipt. It doesn't inherit from any view model because 
    /// there may be different kinds of views that need to handle bank receipt payments (e.g.: DocumentLinesView.cs,
    /// ADocumentInterceptorBase.cs )
    /// </summary>
    public interface IBankReceiptMBReference
    {
		/// <summary>
		/// Generates an MB reference from BackOffice
		/// First, it will validate if there's already a MB Reference generated for the given bank receipt.
		/// If not, it will generate and fill all necessary fields.
		/// </summary>
		/// <param name="reference">This bank receipt payment's current MB Reference.</param>
		/// <param name="expirationDate">The date this bank receipt will expire.</param>
		void FillBankreceiptReferenceData(MBReference reference, DateTime expirationDate);
    }
}
