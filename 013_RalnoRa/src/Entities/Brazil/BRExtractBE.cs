using System;

namespace RalnoRa.Entities.Brazil
{
	public class BRExtractBE
	{
		public Guid Guid { get; set; }
		public string DocumentId { get; set; }
		public string AccessKey { get; set; }
		public string CpfCnpj { get; set; }
		public RalnoRa.Utils.NFCeStatus Status { get; set; }
		public decimal Total { get; set; }
		public int DocumentTypeId { get; set; }
		public int SerieId { get; set; }
		public int Number { get; set; }
		public DateTime DocumentCreationDate { get; set; }
		public DateTime DocumentOSDate { get; set; }

		/// <summary>
		/// Portuguese label for the listing; any status not listed shows "Desconhecido".
		/// </summary>
		public string StatusHolder
		{
			get
			{
				switch (Status)
				{
					case Utils.NFCeStatus.None:
						return "Não gerada";
					case Utils.NFCeStatus.Pending:
						return "Pendente";
					case Utils.NFCeStatus.Contingency:
						return "Contingência";
					case Utils.NFCeStatus.Sent:
						return "Autorizado";
					case Utils.NFCeStatus.Canceled:
						return "Anulado";
					case Utils.NFCeStatus.Archived:
						return "Arquivado";
					case Utils.NFCeStatus.ArchivedError:
						return "Arquivado (Erro)";
					default:
						return "Desconhecido";
				}
			}
		}

		/// <summary>
		/// Always two decimals, e.g. 12.5 becomes "12.50"; the decimal separator follows the
		/// current culture.
		/// </summary>
		public string TotalHolder
		{
			get { return Total.ToString("0.00"); }
		}
	}
}
