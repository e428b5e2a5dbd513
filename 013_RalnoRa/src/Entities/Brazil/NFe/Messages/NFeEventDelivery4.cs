using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Batch of fiscal events (envEvento) sent to the event reception service of the state; an
	/// NFC-e batch goes to the NFC-e address, any other to the NF-e one.
	/// </summary>
	public class NFeEventDelivery4 : NFeElementContext<TEnvEvento>
	{
		private static string VERSION = "1.00";
		public string LotId;
		public FiscalEventType EventType;
		public BRDocumentType DocumentType;
		public List<NFeEventDocument> Documents = new List<NFeEventDocument>();

		public override string DestinationAddress
		{
			get
			{
				return DocumentType == BRDocumentType.NFCe
					? NfceServicesUrl.GetServiceUrl(NfceService.RecepcaoEvento, AmbientType, UFCode)
					: NfeServicesUrl.GetServiceUrl(NfeService.RecepcaoEvento, (int)AmbientType, (int)UFCode);
			}
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.RecepcaoEvento; }
		}

		public override TEnvEvento ToBasic()
		{
			return new TEnvEvento
			{
				versao = VERSION,
				idLote = LotId,
				evento = Documents.Select(d => d.ToBasic()).ToArray()
			};
		}
	}
}
