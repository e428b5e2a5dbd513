/*
 * Holds the identifying data, status and total of one fiscal document, plus two read-only
 * properties that turn Status and Total into display text on each read, so they always follow the
 * current values.
 */
using System;

namespace RalnoRa.Entities.Brazil
{
	public class BRExtractBE
	{
		public Guid Guid { get; set; }
		public string DocumentId { get; set; }
		public string AccessKey { get; set; }
		public string CpfCnpj { get; set; }
		public BRFiscalDocumentStatus Status { get; set; }
		public decimal Total { get; set; }
		public int DocumentTypeId { get; set; }
		public int SerieId { get; set; }
		public int Number { get; set; }
		public DateTime DocumentCreationDate { get; set; }
		public DateTime DocumentOSDate { get; set; }

		/// <summary>
		/// Each listed status maps to a fixed label, and any other enum value falls to the default
		/// label, including an integer cast to the enum that matches none of these cases.
		/// </summary>
		public string StatusHolder
		{
			get
			{
				switch (Status)
				{
					case BRFiscalDocumentStatus.None:
						return "Não gerada";
					case BRFiscalDocumentStatus.Pending:
						return "Pendente";
					case BRFiscalDocumentStatus.ProcessedInContingency:
						return "Contingência";
					case BRFiscalDocumentStatus.Sent:
						return "Autorizado";
					case BRFiscalDocumentStatus.Canceled:
						return "Anulado";
					case BRFiscalDocumentStatus.Archived:
						return "Arquivado";
					case BRFiscalDocumentStatus.ArchivedError:
						return "Arquivado (Erro)";
					default:
						return "Desconhecido";
				}
			}
		}

		/// <summary>
		/// The "0.00" format always gives two decimal places, so a Total of 12.5 reads "12.50", and
		/// the decimal separator comes from the current culture.
		/// </summary>
		public string TotalHolder
		{
			get { return Total.ToString("0.00"); }
		}
	}
}
