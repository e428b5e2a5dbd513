using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Cancellation of an earlier event (110001): EventToCancel names it and ReceiptNumber is its
	/// protocol number.
	/// </summary>
	public class NFeEventCancellationDocument4 : NFeEventDocument
	{
		public FiscalEventType EventToCancel;

		public NFeEventCancellationDocument4()
		{
			EventType = FiscalEventType.EventCancellation;
		}

		protected override string EventDescription => "Cancelamento de Evento";

		protected override void FillDetail(TEventoInfEventoDetEvento detail)
		{
			detail.cOrgaoAutor = ((int)OrganCode).ToString();
			detail.tpAutor = "1";
			detail.verAplic = Constant.ApplicationVersion;
			detail.tpEventoAut = ((int)EventToCancel).ToString();
			detail.nProtEvento = ReceiptNumber;
		}
	}
}
