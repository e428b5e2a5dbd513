/*
 * Carries optional inputs for a consumption operation, such as the customer, cashier account, and
 * document type and series.
 */
namespace XRest
{
	public class PConsumoExtraParameters
	{
		public bool ExternalFunction
		{
			get;
			set;
		}
		public RalnoRa.Entities.Entity Customer
		{
			get;
			set;
		}

		public RalnoRa.Entities.BusinessAccount CashierAccount
		{
			get;
			set;
		}

		/// <summary>
		/// Getter-only and created with the object, so callers change its properties instead of
		/// replacing it.
		/// </summary>
		public LR_Business.InvoiceGeneration.Steps.ResetAllFlagsProperties ResetAllFlagsSetup { get; } = new LR_Business.InvoiceGeneration.Steps.ResetAllFlagsProperties();

		public RalnoRa.Entities.XConfigDocumentsTypesBE DocumentType { get; set; }
		public RalnoRa.Entities.XConfigDocumentsSeriesBE DocumentSeries { get; set; }
	}
}
