/*
 * Builds a document's totals block for JSON: net, tax and gross amounts, plus a currency block
 * only when the document's currency key is not AOA. The currency is found by id in
 * GlobalVars.GlobalCurrencyList.
 */
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class DocumentTotals
    {
        [JsonProperty("taxPayable")]
        public decimal TaxPayable { get; set; }

        [JsonProperty("netTotal")]
        public decimal NetTotal { get; set; }

        [JsonProperty("grossTotal")]
        public decimal GrossTotal { get; set; }

        [JsonProperty("currency")]
        public Currency Currency { get; set; }

        /// <summary>
        /// GrossTotal is always net plus tax and never the total argument, which is used only as
        /// the foreign amount. For example, net 100, tax 14 and total 114 in USD give gross 114 and
        /// a currency block with amount 114.
        /// </summary>
        public static DocumentTotals CreateTotals(decimal totalNetAmount, decimal totalTaxAmount, decimal total, int currencyId)
        {
            DocumentTotals documentTotals = new DocumentTotals
            {
                NetTotal = totalNetAmount,
                TaxPayable = totalTaxAmount,
                GrossTotal = totalNetAmount + totalTaxAmount
            };

            DocumentCurrencyBE currency = GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.Id == currencyId);

            // An id absent from GlobalCurrencyList makes currency null, and this line then throws
            // NullReferenceException.
            if (currency.KeyId!="AOA")
            {
                documentTotals.Currency = new Currency
                {
                    CurrencyCode = currency.KeyId,
                    CurrencyAmount = total,
                    ExchangeRate = currency.EuroConvertionRate
                };
            }

            return documentTotals;
        }
    }
}
