using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Cancellation event (110111) of an authorized NF-e.
	/// </summary>
	public class NFeVoidDocument4 : NFeEventDocument
	{
		public NFeVoidDocument4()
		{
			EventType = FiscalEventType.InvoiceCancellation;
		}

		protected override string EventDescription => "Cancelamento";

		protected override void FillDetail(TEventoInfEventoDetEvento detail)
		{
			// The length is checked while the message is built. A null Justification throws
			// NullReferenceException.
			if (Justification.Length < 15 || Justification.Length > 255)
			{
				throw new System.Exception("A justificação tem de ter mais de 15 e menos de 255 caracteres.");
			}
			detail.nProt = ReceiptNumber;
			detail.xJust = Justification;
		}
	}
}
