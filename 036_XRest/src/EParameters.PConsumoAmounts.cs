/*
 * Holds four decimal amounts: total minimum price, exchange, delivered and tip values.
 */
namespace XRest
{
	public struct PConsumoAmounts
	{
		public decimal TotalMinPrice
		{
			get;
			set;
		}

		public decimal ExchangeValue
		{
			get;
			set;
		}

		public decimal DeliveredValue
		{
			get;
			set;
		}

		public decimal TipValue
		{
			get;
			set;
		}
	}
}
