using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using MonoReports.Model.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class SyvoVansUtil
	{
		/// <summary>
		/// The values an A4 sale document's template fills in besides its lines: every field of the header as
		/// "DocumentsHeaders.Name" (amounts with two decimals, dates as yyyy-MM-dd; not the ATCUD, which the document
		/// adds itself), the copy's caption
		/// ("DocumentType"), the document's id, the gross total before discounts and the discounts, the customer's
		/// fields as "Customers.Name" and the licence's.
		/// </summary>
		private static Dictionary<string, object> CreateFcontaParamentersDictionary(DocumentHeaderBE document, FacDocumentType docType, XConfigDocumentsSeriesBE documentSerie,
			decimal totalValue, decimal totalDiscounts, List<DocumentBodyBE> bodyDiscountList, DateTime documentDate)
		{
			var parameters = new Dictionary<string, object>();
			int caption = docType == FacDocumentType.DUPLICADO ? 30271 : docType == FacDocumentType.SEGUNDAVIA ? 30272 : docType == FacDocumentType.CANCELED ? 30273 : 30270;
			parameters["DocumentType"] = Language.Translate(caption);
			AddParameter(parameters, "DOCUMENTID", document.DocumentKeyId + " " + document.SerieId + "/" + document.Number);
			AddParameter(parameters, "DocumentsHeaders.CreationDate", documentDate.ToString("yyyy-MM-dd"));
			AddParameter(parameters, "DocumentsHeaders.CreationDateHour", documentDate.ToString("HH:mm"));
			AddParameter(parameters, "DocumentsHeaders.TotalValue", Math.Round(totalValue, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			AddParameter(parameters, "DocumentsHeaders.TotalDiscounts", Math.Round(totalDiscounts, 2, MidpointRounding.AwayFromZero).ToString("N2"));
			AddParameter(parameters, "DocumentsHeaders.DiscountLines", string.Join("\n", bodyDiscountList.Select(x => x.ItemDescription + " " + x.TotalAmount.ToString("N2"))));
			if (documentSerie != null)
			{
				AddParameter(parameters, "XConfigDocumentsSeries.Description", documentSerie.Description);
			}

			foreach (var property in typeof(DocumentHeaderBE).GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.Name != nameof(DocumentHeaderBE.ATCUD)))
			{
				try
				{
					AddParameter(parameters, "DocumentsHeaders." + property.Name, FormatValue(property.GetValue(document, null)));
				}
				catch (Exception)
				{
				}
			}

			Entity customer = string.IsNullOrEmpty(document.EntityKeyId) ? null : new EntityProvider(DbContexts.PrinterOrder).Get(document.EntityKeyId);
			if (customer != null)
			{
				foreach (var property in customer.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
				{
					try
					{
						AddParameter(parameters, "Customers." + property.Name, FormatValue(property.GetValue(customer, null)));
					}
					catch (Exception)
					{
					}
				}
			}

			foreach (var licenceValue in getLicenseDetails())
			{
				parameters[licenceValue.Key] = licenceValue.Value;
			}
			return parameters;
		}

		private static object FormatValue(object value)
		{
			switch (value)
			{
				case decimal amount: return Math.Round(amount, 2, MidpointRounding.AwayFromZero).ToString("N2");
				case DateTime date: return date.ToString("yyyy-MM-dd");
				default: return value;
			}
		}

		/// <summary>
		/// The lines of an A4 sale document as its template names them: "DocumentsBodys.Name" for every field of
		/// the line (amounts with two decimals, quantities with the configured places); filler lines (no item) show
		/// nothing.
		/// </summary>
		private static IDataSource CreateDocumentsBodysObjectDataSource(DbUniversal context, List<DocumentBodyBE> bodys)
		{
			var dataSource = new ObjectDataSource<DocumentBodyBE>(bodys);
			foreach (var property in typeof(DocumentBodyBE).GetProperties().Where(p => p.GetIndexParameters().Length == 0))
			{
				var field = property;
				dataSource.AddField("DocumentsBodys." + field.Name, line =>
				{
					if (string.IsNullOrEmpty(line.ItemKeyId))
					{
						return string.Empty;
					}
					object value = field.GetValue(line, null);
					return field.Name == "Quantity" ? line.Quantity.ToString(Formats.QuantityFormat) : Convert.ToString(FormatValue(value));
				});
			}
			return dataSource;
		}

		/// <summary>Writes the given PDF copies that exist, one after the other, into one file.</summary>
		private static void GenerateMergedDocument(string[] files, string mergedFile)
		{
			var document = new iTextSharp.text.Document();
			using (var stream = new FileStream(mergedFile, FileMode.Create))
			{
				var copy = new PdfCopy(document, stream);
				document.Open();
				foreach (string file in files.Where(f => !string.IsNullOrEmpty(f) && File.Exists(f)))
				{
					var reader = new PdfReader(file);
					for (int page = 1; page <= reader.NumberOfPages; page++)
					{
						copy.AddPage(copy.GetImportedPage(reader, page));
					}
					reader.Close();
				}
				document.Close();
			}
		}
	}
}
