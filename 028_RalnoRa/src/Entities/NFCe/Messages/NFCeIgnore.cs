/*
 * Holds a request to void a range of model 65 invoice numbers, which ToBasic maps onto the
 * TInutNFe schema object. GetService builds an NfeInutilizacao2 client from DestinationAddress,
 * the certificate and the UF code, so ServerVersion and AmbientType must be set before it is
 * called.
 */
using RalnoRa.Entities.NFCe.Messages;
using RalnoRa.Entities.NFCe.SchemaClasses;
using RalnoRa.Entities.NFCe.Services;

namespace RalnoRa.Entities.NFCe.Messages
{
	public class NFCeIgnore : NFCeElementContext<TInutNFe>
	{
		public static string VERSION = "3.10";
		public TInutNFeInfInutXServ xServField;
		public string Year;
		public string CNPJ;
		public string Serie;
		public string NFNumberStart;
		public string NFNumberEnd;
		public string Reason;
		public SignatureType Signature;
		public int ServerVersion;

		public override string DestinationAddress
		{
			get
			{
				if (ServerVersion == 2)
				{
					if (AmbientType == TAmb.Item2)
					{
						return "https://homologacao.nfce.fazenda.sp.gov.br/ws/nfeinutilizacao2.asmx";
					}
					else
					{
						return "https://nfce.fazenda.sp.gov.br/ws/nfeinutilizacao2.asmx";
					}
				}
				// Any ServerVersion other than 2, including the default 0, throws here, so
				// GetService throws too.
				throw new System.FormatException();
			}
			set { throw new System.NotImplementedException(); }
		}

		public override TInutNFe ToBasic()
		{
			var rep = new TInutNFe();
			rep.versao = VERSION;
			rep.Signature = Signature;

			rep.infInut = new TInutNFeInfInut();
			rep.infInut.xServ = TInutNFeInfInutXServ.INUTILIZAR;
			rep.infInut.mod = TMod.Item65;
			rep.infInut.xJust = Reason;
			rep.infInut.nNFIni = NFNumberStart;
			rep.infInut.nNFFin = NFNumberEnd;
			rep.infInut.ano = Year;
			rep.infInut.CNPJ = CNPJ;
			rep.infInut.cUF = UFCode;
			rep.infInut.serie = Serie;
			// The Id joins the UF digits (Item prefix removed), Year's third and fourth
			// characters, CNPJ, the model digits, Serie padded to 3 and both numbers padded to 9.
			// For example, Serie "1" becomes "001". A null or short Year, Serie or number string
			// throws.
			rep.infInut.Id = rep.infInut.cUF.ToString().Replace("Item", "") + rep.infInut.ano.Substring(2, 2) + rep.infInut.CNPJ + rep.infInut.mod.ToString().Replace("Item", "") + rep.infInut.serie.PadLeft(3, '0') + rep.infInut.nNFIni.PadLeft(9, '0') + rep.infInut.nNFFin.PadLeft(9, '0');

			return rep;
		}

		public override INFCeService GetService ()
		{
			var service = new NfeInutilizacao2(DestinationAddress, Certificate, 5000);
			service.nfeCabecMsg = new nfeCabecMsg ();
			service.nfeCabecMsg.cUF = UFCode;
			service.nfeCabecMsg.versaoDados = "3.10";
			return service;
		}
	}
}
