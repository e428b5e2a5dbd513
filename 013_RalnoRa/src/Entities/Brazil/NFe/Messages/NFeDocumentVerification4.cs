using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Query of the result of an NF-e batch by its receipt number (consReciNFe).
	/// </summary>
	public class NFeDocumentVerification4 : NFeElementContext<TConsReciNFe>
	{
		public string ResponseKey;

		public override string DestinationAddress
		{
			get { return NfeServicesUrl.GetServiceUrl(NfeService.RetAutorizacao, (int)AmbientType, (int)UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.RetAutorizacao; }
		}

		public override TConsReciNFe ToBasic()
		{
			return new TConsReciNFe
			{
				tpAmb = AmbientType,
				versao = NFCeElement<TConsReciNFe>.GetVersionName(Version),
				nRec = ResponseKey
			};
		}
	}
}
