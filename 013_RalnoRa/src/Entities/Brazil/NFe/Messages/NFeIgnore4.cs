using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Invalidation of a range of unused NF-e (model 55) numbers (inutNFe).
	/// </summary>
	public class NFeIgnore4 : NFeElementContext<TInutNFe>
	{
		public static string VERSION = "4.00";
		public string Year;
		public string CNPJ;
		public string Serie;
		public string NFNumberStart;
		public string NFNumberEnd;
		public string Reason;
		public SignatureType Signature;

		public override string DestinationAddress
		{
			get { return NfeServicesUrl.GetServiceUrl(NfeService.Inutilizacao, (int)AmbientType, (int)UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.Inutilizacao; }
		}

		public override TInutNFe ToBasic()
		{
			var item = new TInutNFe();
			item.versao = VERSION;
			item.infInut = new TInutNFeInfInut();
			item.infInut.xServ = TInutNFeInfInutXServ.INUTILIZAR;
			item.infInut.mod = TMod.Item55;
			item.infInut.xJust = Reason;
			item.infInut.nNFIni = NFNumberStart;
			item.infInut.nNFFin = NFNumberEnd;
			// Only the last two digits of the year are sent, so "2024" gives "24".
			item.infInut.ano = Year.Substring(2, 2);
			item.infInut.CNPJ = CNPJ;
			item.infInut.cUF = UFCode;
			item.infInut.serie = Serie;
			item.infInut.tpAmb = AmbientType;
			item.infInut.Id = "ID" +
							  item.infInut.cUF.ToString().Replace("Item", "") +
							  item.infInut.ano +
							  item.infInut.CNPJ +
							  item.infInut.mod.ToString().Replace("Item", "") +
							  item.infInut.serie.PadLeft(3, '0') +
							  item.infInut.nNFIni.PadLeft(9, '0') +
							  item.infInut.nNFFin.PadLeft(9, '0');
			item.Signature = Signature;
			return item;
		}

		public void Sign()
		{
			Signature = Sign(ToBasic()?.infInut?.Id);
		}
	}
}
