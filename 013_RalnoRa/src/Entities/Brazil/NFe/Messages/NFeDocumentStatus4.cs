using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Status query of one NF-e by its access key (consSitNFe).
	/// </summary>
	public class NFeDocumentStatus4 : NFeElementContext<TConsSitNFe>
	{
		public string NFCeKey;
		public int ServerVersion;

		public override string DestinationAddress
		{
			get { return NfeServicesUrl.GetServiceUrl(NfeService.ConsultaProtocolo, (int)AmbientType, (int)UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.ConsultaProtocolo; }
		}

		public override TConsSitNFe ToBasic()
		{
			return new TConsSitNFe
			{
				tpAmb = AmbientType,
				xServ = TConsSitNFeXServ.CONSULTAR,
				chNFe = NFCeKey,
				versao = TVerConsSitNFe.Item400
			};
		}
	}
}
