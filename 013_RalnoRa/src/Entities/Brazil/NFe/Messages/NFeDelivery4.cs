using System.Collections.Generic;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Batch of NF-e documents (enviNFe) sent to the state's authorization service.
	/// </summary>
	public class NFeDelivery4 : NFeElementContext<TEnviNFe>
	{
		public string LotId;
		public TEnviNFeIndSinc SyncInd;
		public List<NFeDocument4> Documents = new List<NFeDocument4>();

		public override string DestinationAddress
		{
			get { return NfeServicesUrl.GetServiceUrl(NfeService.Autorizacao, (int)AmbientType, (int)UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.Autorizacao; }
		}

		public override TEnviNFe ToBasic()
		{
			var delivery = new TEnviNFe();
			delivery.versao = NFCeElement<TEnviNFe>.GetVersionName(Version);
			delivery.idLote = LotId;
			delivery.indSinc = SyncInd;
			delivery.NFe = new TNFe[Documents.Count];
			for (var i = 0; i < Documents.Count; i++)
			{
				delivery.NFe[i] = Documents[i].ToBasic();
			}
			return delivery;
		}
	}
}
