/*
 * Holds optional settings such as delivery printing, document series, table list and payment fees.
 * ExternalFunction starts false and PaymentFeeConfig starts null.
 */
namespace XRest
{
	using RalnoRa.Entities;
	using RalnoRa.Entities.Constants;

	public class SContaExtraParameters
	{
		public DeliveryPrintBE DeliveryPrint
		{
			get;
			set;
		}

		public bool ExternalFunction
		{
			get;
			set;
		} = false;

		public XConfigDocumentsSeriesBE DocumentSerie { get; set; }

		public string ListTables { get; set; }

		public bool HandleMinimumConsumptionAndEntryPrice { get; set; }

		public bool IgnorePrintRequest { get; set; }

		public PaymentFeeConfigurations PaymentFeeConfig
		{
			get;
			set;
		} = null;
	}
}
