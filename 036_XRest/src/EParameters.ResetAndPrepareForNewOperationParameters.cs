/*
 * Bundles the state used to reset and prepare for a new operation: series discount, document
 * header, current counter, previous display text, exchange amount and reset-flags options.
 */
namespace XRest
{
	using RalnoRa.Entities;
	using XRest.LR_Business.InvoiceGeneration.Steps;

	public class ResetAndPrepareForNewOperationParameters
	{
		public SeriesDiscountBE SerieDiscount
		{
			get;
			set;
		}

		public DocumentHeaderBE DocumentHeader
		{
			get;
			set;
		}

		public XConfigDocumentsCountersBE CurrentDocumentCounter
		{
			get;
			set;
		}

		public string OldDisplayValue
		{
			get;
			set;
		}

		public decimal Exchange
		{
			get;
			set;
		}

		public ResetAllFlagsProperties ResetAllFlags
		{
			get;
			set;
		}
	}
}
