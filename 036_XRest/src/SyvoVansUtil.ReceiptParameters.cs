/*
 * Builds the name-to-value dictionary of parameters for a receipt's report. It fills the
 * dictionary in stages: receipt header fields, currency fields, every readable property of the
 * customer entity loaded by key, license details, and one numbered group of keys per tax summary
 * line. Amounts are rounded to two decimals with midpoints away from zero and formatted as "N2"
 * strings. Null header texts become empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Web.UI;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.GC.Reports;
namespace XRest
{
    public partial class SyvoVansUtil
    {
		/// <summary>
		/// Cria um Dictionary contendo os parametros usados no relatorio do documento
		/// </summary>
		/// <param name="document">Documento</param>
		/// <param name="receiptTaxesResume">Linhas do documento</param>
		/// <param name="currentDocumentSeries">Serie do Documento</param>
		private static Dictionary<string, object> CreateFreciboParamentersDictionary(ReceiptHeaderBE document, List<ReceiptTaxDetailBE> receiptTaxesResume, XConfigDocumentsSeriesBE currentDocumentSeries)
		{
			var parameters = new Dictionary<string, object>();
			// Joins the type's short text, series and number, so a short text "FR", series 3 and
			// number 15 give "FR 3/15".
			AddParameter(parameters, "DOCUMENTID", document.DocumentTypeShortDescriptionHolder + " " + document.SerieId + "/" + document.Number);
            // The RAL value from the series is only added when this validation call returns true;
            // otherwise the key is absent.
            if (FunctionValidation.ValidateFunctionActiveProtection())
            {
                AddParameter(parameters, "RAL", currentDocumentSeries.Ral);
            }
            AddParameter(parameters, "ReceiptsHeaders.Id", document.Id.ToString());
            AddParameter(parameters, "ReceiptsHeaders.Number", document.Number.ToString());
			AddParameter(parameters, "ReceiptsHeaders.SerieId", document.SerieId.ToString());
			AddParameter(parameters, "ReceiptsHeaders.SignatureVersionPT", document.DocumentTypeId.ToString());
            AddParameter(parameters, "ReceiptsHeaders.SignatureStampPT", document.SerieId.ToString());
			AddParameter(parameters, "ReceiptsHeaders.NumDocCX", document.Number.ToString());
            AddParameter(parameters, "ReceiptsHeaders.SubTotalReference", document.OsDate.ToString());
            // Date and time go into separate keys, "yyyy-MM-dd" and "HH:mm", so a creation at
            // 14:05 on a given day yields the day string plus "14:05".
            AddParameter(parameters, "ReceiptsHeaders.CreationDate", document.CreationDate.ToString("yyyy-MM-dd"));
			AddParameter(parameters, "ReceiptsHeaders.CreationDateHour", document.CreationDate.ToString("HH:mm"));
			AddParameter(parameters, "ReceiptsHeaders.CreationUserId", document.CreationUserId.ToString());
			AddParameter(parameters, "ReceiptsHeaders.EntityKeyId", document.EntityKeyId.ToString());
			AddParameter(parameters, "ReceiptsHeaders.EntityDescription", document.EntityDescription != null ? document.EntityDescription.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.EntityAddress", document.EntityAddress != null ? document.EntityAddress.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.EntityPostalCode", document.EntityPostalCode != null ? document.EntityPostalCode.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.EntityCity", document.EntityCity != null ? document.EntityCity.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.EntityState", document.EntityState != null ? document.EntityState.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.EntityVat", document.EntityVat != null ? document.EntityVat.ToString() : string.Empty);
			AddParameter(parameters, "ReceiptsHeaders.CurrencyId", document.CurrencyId.ToString());
			AddParameter(parameters, "ReceiptsHeaders.CurrencyRate", document.CurrencyRate.ToString());
			// Midpoint rounding away from zero turns 0.125 into 0.13 rather than 0.12. "N2" also
			// inserts group separators according to the current culture.
			AddParameter(parameters, "ReceiptsHeaders.Total", Math.Round(document.Total, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			AddParameter(parameters, "ReceiptsHeaders.Obs", document.Obs != null ? document.Obs.ToString() : string.Empty);
			// The amount written in words is based on the same rounded total as the numeric key,
			// so both texts agree.
			AddParameter(parameters, "ReceiptsHeaders.TotalText", Converter.ToExtenso(Math.Round(document.Total, 2, MidpointRounding.AwayFromZero), document.OriginalCurrency));
			AddParameter(parameters, "ReceiptsHeaders.DiscountPercentage", Math.Round(document.DiscountPercentage, 2, MidpointRounding.AwayFromZero).ToString("N2"));
            AddParameter(parameters, "ReceiptsHeaders.DiscountValue", Math.Round(document.DiscountValue, 2, MidpointRounding.AwayFromZero).ToString("N2"));
            // Adds the discount back onto the total before rounding, so a total of 90 with a
            // discount of 10 gives "100.00" under a culture that uses a dot as the decimal
            // separator.
            AddParameter(parameters, "ReceiptsHeaders.Illiquid", Math.Round(document.Total + document.DiscountValue, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			
			var currencyBe = document.OriginalCurrency;
			AddParameter(parameters, "XConfigCurrency.Id", (object)currencyBe.Id);
			AddParameter(parameters, "XConfigCurrency.Description", currencyBe.Description);
			AddParameter(parameters, "XConfigCurrency.EuroConvertionRate", Math.Round(currencyBe.EuroConvertionRate, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			AddParameter(parameters, "XConfigCurrency.Symbol", currencyBe.Symbol);

			// Loads the customer from the printer-order context using the receipt's entity key.
			var entityFinal = new EntityProvider(DbContexts.PrinterOrder).Get(document.EntityKeyId);
			// Reflection exposes every public property under a "Customers." prefix, so new entity
			// properties reach the report without changes here.
			foreach (var properties in entityFinal.GetType().GetProperties())
			{
				// A property whose getter throws is skipped, so the loop goes on with the
				// remaining properties.
				try
				{
					AddParameter(parameters, "Customers." + properties.Name, properties.GetValue(entityFinal, null));
				}
				catch (Exception)
				{
				}
			}
			// Indexer assignment replaces any value already stored under the same key.
			foreach (var d in getLicenseDetails())
			{
				parameters[d.Key] = d.Value;
			}
			AddParameter(parameters, "XConfigCurrency.Symbol", currencyBe.Symbol);
			// Each tax summary line gets its index appended to its key names, for example
			// TaxValue0 and TaxValue1 for two lines. An empty list adds no tax keys.
			for (var i = 0; i < receiptTaxesResume.Count; i++)
			{
				AddParameter(parameters, "ReceiptTaxDetails.TaxValue" + i, Math.Round(receiptTaxesResume[i].TaxValue, 2, MidpointRounding.AwayFromZero).ToString("N2"));
				AddParameter(parameters, "ReceiptTaxDetails.TotalIncome" + i, Math.Round(receiptTaxesResume[i].TotalIncome, 2, MidpointRounding.AwayFromZero).ToString("N2"));
				AddParameter(parameters, "ReceiptTaxDetails.TotalTaxes" + i, Math.Round(receiptTaxesResume[i].TotalTaxes, 2, MidpointRounding.AwayFromZero).ToString("N2"));
				AddParameter(parameters, "ReceiptTaxDetails.TaxExemptionReasonHolder" + i, receiptTaxesResume[i].TaxExemptionReasonHolder);
				AddParameter(parameters, "ReceiptTaxDetails.NetAmount" + i, Math.Round(receiptTaxesResume[i].NetAmount, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			}
			return parameters;
		}
    }
}
