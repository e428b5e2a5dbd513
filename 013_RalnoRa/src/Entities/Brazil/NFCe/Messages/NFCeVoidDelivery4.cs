using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Messages
{
	/// <summary>
	/// Batch of NFC-e cancellation events (envEvento) sent to the state's NFC-e event service.
	/// </summary>
	public class NFCeVoidDelivery4 : NFeElementContext<TEnvEvento>
	{
		private static string VERSION = "1.00";
		public string LotId;
		public List<NFCeVoidDocument4> Documents = new List<NFCeVoidDocument4>();

		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.RecepcaoEvento, AmbientType, UFCode); }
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
