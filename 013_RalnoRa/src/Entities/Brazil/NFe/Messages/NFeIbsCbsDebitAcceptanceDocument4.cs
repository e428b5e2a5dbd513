using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Acceptance (or refusal) by the buyer of the IBS/CBS debit of a credit note (211128).
	/// </summary>
	public class NFeIbsCbsDebitAcceptanceDocument4 : NFeEventDocument
	{
		public bool AcceptedIndication;

		public NFeIbsCbsDebitAcceptanceDocument4()
		{
			EventType = FiscalEventType.IbsCbsDebitAcceptance;
		}

		protected override string EventDescription => "Aceite de debito na apuracao por emissao de nota de credito";

		protected override void FillDetail(TEventoInfEventoDetEvento detail)
		{
			detail.cOrgaoAutor = ((int)OrganCode).ToString();
			// The author is the buyer (type 2) answering the issuer's note.
			detail.tpAutor = "2";
			detail.verAplic = Constant.ApplicationVersion;
			detail.indAceitacao = AcceptedIndication ? "1" : "0";
		}
	}
}
