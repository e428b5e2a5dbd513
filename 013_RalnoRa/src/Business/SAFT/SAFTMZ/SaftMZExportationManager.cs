/*
 * Exports the sales documents of a date range to an audit file, in a format chosen by the
 * extension of the target path. ExportSalesAuditFile runs a fixed sequence. InitialValidation
 * checks the folder, counters, protection dates and connectivity. LoadSalesInvoices fills the
 * header and line lists from SaftDocumentProvider. MapToInvoiceBundle turns those lists into
 * _invoiceBundle, and ExportFileByFormat hands that bundle to the XML, CSV or Excel writer. Every
 * writer reads only _invoiceBundle, so it must be built before any export, SavePurchaseAuditFile
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Entities.SAFT.SAFTMZ;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Document;
using ClosedXML.Excel;


namespace RalnoRa.Business.SAFT.SAFTMZ
{
	public class SaftMZExportationManager
	{
		/// <summary>
		/// These fields are set once in the constructor; _fullPath is validated, chooses the format
		/// by its extension and is where the file is written.
		/// </summary>
		private DateTime _finalDate;
		private DateTime _initialDate;
		private string _fullPath;
		public enum ExportFormat
		{
			Xml,
			Csv,
			Excel
		}

		/// <summary>
		/// Raised from LoadSalesInvoices with a running step counter and a translated status text;
		/// listeners are optional.
		/// </summary>
		public delegate void SaftExportationProgressEventHandler(int currentProgress, string progressStatus);
		public event SaftExportationProgressEventHandler SaftExportationProgress;

		public delegate void SaftExportationTotalDocumentsEventHandler(int totalDocuments, string progressStatus);
		public event SaftExportationTotalDocumentsEventHandler SaftExportationTotalDocuments;
		/// <summary>
		/// Filled by LoadSalesInvoices and read by MapToInvoiceBundle, which pairs lines with
		/// headers on Number, DocumentTypeId and SerieId.
		/// </summary>
		private List<DocumentHeaderBE> _invoiceBEList;
		private List<DocumentBodyBE> _invoicesBodysList;

		private int currentProgress;
		private string progressStatus;

		/// <summary>
		/// Built by SalesInvoices and the only input of each writer, so it stays null until that
		/// step has run.
		/// </summary>
		private InvoiceExportBundle _invoiceBundle { get; set; }

		public SaftMZExportationManager(DateTime initialDate, DateTime finalDate, string fullPath)
		{
			_initialDate = initialDate;
			_finalDate = finalDate;
			_fullPath = fullPath;

		}

		/// <summary>
		/// The checks run in this order, and the first one that fails throws a SaftException with a
		/// translated message, before any data is loaded.
		/// </summary>
		private void InitialValidation()
		{
			FileInfo fInfo = new FileInfo(_fullPath);

			// Only the containing folder must exist; the file itself is created or overwritten by
			// the writer.
			if(!fInfo.Directory.Exists)
				throw new SaftException(Language.Translate(47134));

			DocumentCounterProvider documentCounterProvider = new DocumentCounterProvider();

			if(!documentCounterProvider.CheckConsistency())
				throw new SaftException(Language.Translate(47135, "SAFT-MZ"));

			if(SolroMex.IsActiveProtectionExpired)
				throw new SaftException(SolroMex.GetActiveProtectionRestrictionMessage());

			// A range ending after the protection date is rejected even while protection has not
			// yet expired.
			if(_finalDate > SolroMex.XDActiveProtectionDate)
				throw new SaftException(SolroMex.GetActiveProtectionRestrictionMessage());

			if(GlobalVars.IsOffline)
				throw new SaftException(Language.Translate(38595));
		}

		private void LoadSalesInvoices()
		{
			SaftDocumentProvider provider = new SaftDocumentProvider();

			// The total is fixed at 1, and currentProgress++ then moves it from 0 to 1 on a first
			// run, so listeners see a single completed step.
			int totalDocuments = 1;
			SaftExportationTotalDocuments?.Invoke(totalDocuments, progressStatus);
			currentProgress++;
			progressStatus = Language.Translate(47136);
			SaftExportationProgress?.Invoke(currentProgress, progressStatus);

			// Each key carries its own single quotes, and the same array filters both queries, so
			// headers and lines cover the same types and dates.
			string[] keys = { "'FT'", "'FR'", "'NC'", "'ND'", "'VD'", "'TD'", "'TV'", "'FS'" };

			_invoiceBEList = provider.GetAODocumentsBetween(_initialDate, _finalDate, keys);
			_invoicesBodysList = provider.GetAOLinesDocumentsBetween(_initialDate, _finalDate, keys);
		}

		private void SalesInvoices()
		{
			_invoiceBundle = MapToInvoiceBundle(_invoiceBEList);
		}

		// Método principal para processar a exportação e salvar no formato correto
		public bool ExportSalesAuditFile()
		{
			// The order is required: loading fills the lists the mapping reads, and saving reads
			// the bundle the mapping builds.
			InitialValidation(); // faz todas as validações necessárias
			LoadSalesInvoices();
			SalesInvoices();
			return SaveSalesAuditFile(); // Usa a extensão do fullPath para decidir
		}

		public void ExportToXml(string filePath)
		{
			// The bundle is serialized as indented UTF-8 with an XML declaration, into _fullPath.
			var serializer = new XmlSerializer(typeof(InvoiceExportBundle));
			var settings = new XmlWriterSettings
			{
				Indent = true,
				Encoding = Encoding.UTF8,
				OmitXmlDeclaration = false
			};

			using (var writer = XmlWriter.Create(_fullPath, settings))
			{
				serializer.Serialize(writer, _invoiceBundle);
			}
		}

		public InvoiceExportBundle MapToInvoiceBundle(List<DocumentHeaderBE> invoiceBEList)
		{
			var documents = invoiceBEList.Select(record =>
			{
				// The average of the matching lines' TaxValue becomes the document's VAT: lines at
				// 16 and 16 give 16, and a header with no lines gives 0.
				var vatAvg = _invoicesBodysList
					.Where(l => l.Number == record.Number && l.DocumentTypeId == record.DocumentTypeId && l.SerieId == record.SerieId)
					.Select(l => l.TaxValue)
					.DefaultIfEmpty(0)
					.Average();

				return new InvoiceExportDocument
				{
					DocumentId = record.Id,
					InvoiceNo = $"{record.InvoiceType} {record.DocumentKeyId}{record.SerieId}/{record.Number}",
					InvoiceType = record.InvoiceType,
					Series = record.SerieId,
					Number = record.Number,
					DocReference = record.DocReference,
					CreationDate = record.CreationDate,
					DueDate = record.DueDate,
					EntityVat = record.EntityVat,
					Total = record.Total,
					TotalWithVAT = record.Total,
					EmissionReason = record.EmissionReason,
					TotalHoldingTaxes = record.TotalHoldingTaxes,
					TotalDiscounts = record.TotalDiscounts,
					PaidAmount = record.PaidAmount,
					VAT = vatAvg,
					TotalWithoutVAT = record.TotalNetAmount,
					VATAmount = record.TotalTaxes,
					TotalNetAmount = record.TotalNetAmount
				};
			}).ToList();

			// The totals are summed over the header list, not over the mapped documents; an empty
			// range gives an empty document list and zero totals.
			var totals = new InvoiceExportData
			{
				TotalAmountExcludingVAT = invoiceBEList.Sum(r => r.TotalNetAmount),
				TotalAmountIncludingVAT = invoiceBEList.Sum(r => r.Total),
				OverallTotalAmount = invoiceBEList.Sum(r => r.Total),
				TotalAmountReceived = invoiceBEList.Sum(r => r.PaidAmount),
				TotalVATAmount = invoiceBEList.Sum(r => r.TotalTaxAmount),
				TotalNetAmount = invoiceBEList.Sum(r => r.TotalNetAmount)
			};

			return new InvoiceExportBundle
			{
				Documents = documents,
				Totals = totals
			};
		}

		public void ExportToCsv(string filePath)
		{
			var sb = new System.Text.StringBuilder();

			// Cabeçalho do CSV com separador e colunas
			string[] headers = new string[]
			{
				"ID_Documento", "Identificador_Documento", "Tipo", "Serie", "Numero", "Numero/Serie", "Referencia",
				"Data_Emissao", "Data_Vencimento", "NUIT", "Total_Sem_IVA", "Total_Com_IVA", "Razao_Isencao_IVA",
				"Total_Retencao", "Total_Desconto", "Valor_Recebido", "IVA_Perc", "Valor_IVA", "Total_Liquido"
			};

			// Grava cabeçalho com separador "sep=,"
			sb.AppendLine("sep=,");
			// The 19 names must stay in the same order as the row array below, since columns are
			// matched by position only.
			sb.AppendLine(string.Join(",", headers));

			// Grava os documentos (linhas da invoice)
			foreach (var doc in _invoiceBundle.Documents)
			{
				// Dates use a fixed yyyy-MM-dd format, while numbers follow the current culture; a
				// decimal comma such as 12,50 makes EscapeCsv quote the value as "12,50".
				string[] row = new string[]
				{
					EscapeCsv(doc.DocumentId.ToString()),
					doc.InvoiceNo,
					doc.InvoiceType,
					EscapeCsv(doc.Series.ToString()),
					EscapeCsv(doc.Number.ToString()),
					EscapeCsv($"{doc.Series}/{doc.Number}"),
					EscapeCsv(doc.DocReference),
					doc.CreationDate.ToString("yyyy-MM-dd"),
					doc.DueDate.ToString("yyyy-MM-dd"),
					doc.EntityVat,
					EscapeCsv(doc.TotalNetAmount.ToString()),
					EscapeCsv(doc.TotalWithVAT.ToString()),
					EscapeCsv(doc.EmissionReason),
					EscapeCsv(doc.TotalHoldingTaxes.ToString()),
					EscapeCsv(doc.TotalDiscounts.ToString()),
					EscapeCsv(doc.PaidAmount.ToString()),
					EscapeCsv(doc.VAT.ToString()),
					EscapeCsv(doc.VATAmount.ToString()),
					EscapeCsv(doc.TotalNetAmount.ToString())
				};

				// Each document becomes one line, so the first data line comes right after the
				// header.
				sb.AppendLine(string.Join(",", row));
			}

			// Linha em branco para separar os totais do corpo
			sb.AppendLine();

			// Linhas com os totais
			sb.AppendLine("Totais:");
			// Each total is written as a label and a value in the first two columns, after the
			// blank line and the Totais: line.
			sb.AppendLine($"Total_Sem_IVA,{EscapeCsv(_invoiceBundle.Totals.TotalAmountExcludingVAT.ToString())}");
			sb.AppendLine($"Total_Com_IVA,{EscapeCsv(_invoiceBundle.Totals.TotalAmountIncludingVAT.ToString())}");
			sb.AppendLine($"Total_Geral,{EscapeCsv(_invoiceBundle.Totals.OverallTotalAmount.ToString())}");
			sb.AppendLine($"Valor_Recebido,{EscapeCsv(_invoiceBundle.Totals.TotalAmountReceived.ToString())}");
			sb.AppendLine($"Valor_IVA,{EscapeCsv(_invoiceBundle.Totals.TotalVATAmount.ToString())}");
			sb.AppendLine($"Total_Liquido,{EscapeCsv(_invoiceBundle.Totals.TotalNetAmount.ToString())}");

			// Escreve arquivo com UTF8
			File.WriteAllText(filePath, sb.ToString(), System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// It returns an empty string for null or empty input; otherwise it quotes only values that
		/// contain a comma, a double quote or a newline.
		/// </summary>
		private string EscapeCsv(string value)
		{
			if(string.IsNullOrEmpty(value))
			{
				return "";
			}
			// Se o valor contém vírgula, aspas ou quebra de linha, envolve com aspas duplas
			if(value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
			{
				// Escapa aspas duplicando
				value = value.Replace("\"", "\"\"");
				// For example, a,b"c becomes "a,b""c", with the inner quote doubled and the whole
				// value wrapped in quotes.
				return $"\"{value}\"";
			}
			return value;
		}

		public void ExportToExcel(string filePath)
		{
			using(var workbook = new XLWorkbook())
			{
				// A single worksheet holds the headers, the document rows and the totals.
				var worksheet = workbook.Worksheets.Add("SAFT-MZ");

				// Cabeçalho das colunas
				worksheet.Cell(1, 1).Value = "ID Documento";
				// There are 18 columns here, because unlike the CSV there is no NUIT column, so
				// positions differ between the two formats.
				worksheet.Cell(1, 2).Value = "Identificado Documento";
				worksheet.Cell(1, 3).Value = "Tipo";
				worksheet.Cell(1, 4).Value = "Série";
				worksheet.Cell(1, 5).Value = "Número";
				worksheet.Cell(1, 6).Value = "Número/Série";
				worksheet.Cell(1, 7).Value = "Referência";
				worksheet.Cell(1, 8).Value = "Data Emissão";
				worksheet.Cell(1, 9).Value = "Data Vencimento";
				worksheet.Cell(1, 10).Value = "Total Sem IVA";
				worksheet.Cell(1, 11).Value = "Total Com IVA";
				worksheet.Cell(1, 12).Value = "Razão Isenção IVA";
				worksheet.Cell(1, 13).Value = "Total Retenção";
				worksheet.Cell(1, 14).Value = "Total Desconto";
				worksheet.Cell(1, 15).Value = "Valor Recebido";
				worksheet.Cell(1, 16).Value = "IVA Perc";
				worksheet.Cell(1, 17).Value = "Valor IVA";
				worksheet.Cell(1, 18).Value = "Total Líquido";

				// Document rows start under the header row; with 3 documents they fill rows 2 to
				// 4, and row ends at 5.
				int row = 2;
				foreach(var doc in _invoiceBundle.Documents)
				{
					worksheet.Cell(row, 1).Value = doc.DocumentId;
					worksheet.Cell(row, 2).Value = doc.InvoiceNo;
					worksheet.Cell(row, 3).Value = doc.InvoiceType;
					worksheet.Cell(row, 4).Value = doc.Series;
					worksheet.Cell(row, 5).Value = doc.Number;
					worksheet.Cell(row, 6).Value = $"{doc.Series}/{doc.Number}";
					worksheet.Cell(row, 7).Value = doc.DocReference;
					worksheet.Cell(row, 8).Value = doc.CreationDate.ToString("yyyy-MM-dd");
					worksheet.Cell(row, 9).Value = doc.DueDate.ToString("yyyy-MM-dd");
					worksheet.Cell(row, 10).Value = doc.TotalNetAmount;
					worksheet.Cell(row, 11).Value = doc.TotalWithVAT;
					worksheet.Cell(row, 12).Value = doc.EmissionReason;
					worksheet.Cell(row, 13).Value = doc.TotalHoldingTaxes;
					worksheet.Cell(row, 14).Value = doc.TotalDiscounts;
					worksheet.Cell(row, 15).Value = doc.PaidAmount;
					worksheet.Cell(row, 16).Value = doc.VAT;
					worksheet.Cell(row, 17).Value = doc.VATAmount;
					worksheet.Cell(row, 18).Value = doc.TotalNetAmount;
					row++;
				}

				// Adiciona uma linha em branco para separar os totais do resto
				row++;

				// Cabeçalho e valores dos totais
				worksheet.Cell(row++, 1).Value = "Totais:";
				// row++ writes the label and then advances, so row - 1 points back at the label's
				// row. With 3 documents, row 5 stays blank, Totais: goes in row 6, and this label
				// and its value go in row 7.
				worksheet.Cell(row++, 1).Value = "Total Sem IVA";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.TotalAmountExcludingVAT;

				worksheet.Cell(row++, 1).Value = "Total Com IVA";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.TotalAmountIncludingVAT;

				worksheet.Cell(row++, 1).Value = "Total Geral";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.OverallTotalAmount;

				worksheet.Cell(row++, 1).Value = "Valor Recebido";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.TotalAmountReceived;

				worksheet.Cell(row++, 1).Value = "Valor IVA";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.TotalVATAmount;

				worksheet.Cell(row++, 1).Value = "Total Líquido";
				worksheet.Cell(row - 1, 2).Value = _invoiceBundle.Totals.TotalNetAmount;

				// Ajusta colunas automaticamente
				worksheet.Columns().AdjustToContents();

				// Salva o arquivo
				workbook.SaveAs(filePath);
			}
		}

		private bool SaveSalesAuditFile()
		{
			return ExportFileByFormat();
		}

		private ExportFormat GetExportFormatFromExtension(string path)
		{
			// Lowercasing makes the match case-insensitive, so .XLSX picks Excel.
			var ext = Path.GetExtension(path)?.ToLower();

			// A missing or unknown extension falls back to XML, so report.txt is written as XML
			// under that name.
			return ext switch
			{
				".xml" => ExportFormat.Xml,
				".csv" => ExportFormat.Csv,
				".xlsx" => ExportFormat.Excel,
				_ => ExportFormat.Xml // padrão XML
			};
		}

		/// <summary>
		/// It shares the sales export path and needs _invoiceBundle already built; otherwise the
		/// writer fails and the failure surfaces as the translated exception.
		/// </summary>
		public bool SavePurchaseAuditFile()
		{
			return ExportFileByFormat();
		}

		/// <summary>
		/// It returns true on success; failures never return false but arrive as an exception.
		/// </summary>
		private bool ExportFileByFormat()
		{
			try
			{
				ExportFormat format = GetExportFormatFromExtension(_fullPath);

				// Each writer is given _fullPath, the same path whose extension chose it.
				Action<string> exportAction = format switch
				{
					ExportFormat.Xml => ExportToXml,
					ExportFormat.Csv => ExportToCsv,
					ExportFormat.Excel => ExportToExcel,
					_ => ExportToXml
				};

				exportAction(_fullPath);

				return true;
			}
			catch(Exception e)
			{
				// The original exception is only logged, and a new one carrying a translated
				// message is thrown without it as an inner exception.
				Log.Write(e);
				// Converte a exceção em mensagem de erro amigável
				throw new Exception(Language.Translate(30658));
			}
		}
	}
}
