using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Status query of the state's NF-e services (consStatServ).
	/// </summary>
	public class NFeServiceStatus : NFeElementContext<TConsStatServ>
	{
		public override string DestinationAddress
		{
			get { return NfeServicesUrl.GetServiceUrl(NfeService.StatusServico, (int)AmbientType, (int)UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.StatusServico; }
		}

		public override TConsStatServ ToBasic()
		{
			return new TConsStatServ
			{
				tpAmb = AmbientType,
				cUF = UFCode,
				xServ = TConsStatServXServ.STATUS,
				versao = NFCeElement<TConsStatServ>.GetVersionName(Version)
			};
		}
	}
}
