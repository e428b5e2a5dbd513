using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFCe.Messages
{
	/// <summary>
	/// Cancellation event of an authorized NFC-e: a plain cancellation (110111), or a
	/// cancellation by substitution (110112) when ReplacingNFCe holds the access key of the NFC-e
	/// that replaces it.
	/// </summary>
	public class NFCeVoidDocument4 : NFeEventDocument
	{
		public string ReplacingNFCe;

		public NFCeVoidDocument4()
		{
			EventType = FiscalEventType.InvoiceCancellation;
		}

		private bool IsSubstitution => !string.IsNullOrEmpty(ReplacingNFCe);

		protected override string EventDescription => IsSubstitution ? "Cancelamento por substituicao" : "Cancelamento";

		protected override void FillDetail(TEventoInfEventoDetEvento detail)
		{
			if (Justification.Length < 15 || Justification.Length > 255)
			{
				throw new System.Exception("A justificação tem de ter mais de 15 e menos de 255 caracteres.");
			}
			if (IsSubstitution)
			{
				EventType = FiscalEventType.InvoiceCancellationBySubstitution;
				// The issuer itself is the author: its state, author type 1 and this application.
				detail.cOrgaoAutor = ((int)OrganCode).ToString();
				detail.tpAutor = "1";
				detail.verAplic = Constant.ApplicationVersion;
				detail.nProt = ReceiptNumber;
				detail.xJust = Justification;
				detail.chNFeRef = ReplacingNFCe.Replace("NFe", "");
			}
			else
			{
				EventType = FiscalEventType.InvoiceCancellation;
				detail.nProt = ReceiptNumber;
				detail.xJust = Justification;
			}
		}
	}
}
