/*
 * Describes a query for the situation of one document, identified by NFCeKey. ToBasic fills a
 * TConsSitNFe request. GetService builds an NfeConsulta2 client aimed at DestinationAddress, with
 * a header that carries the UF code and VERSION. Only UFCode Item35 with ambient Item1 or Item2
 * resolves an address; anything else makes DestinationAddress throw FormatException, and
 * GetService with it.
 */
namespace RalnoRa.Entities.NFCe.Messages
{
    using RalnoRa.Entities.NFCe.SchemaClasses;
    using RalnoRa.Entities.NFCe.Services;

    public class NFCeDocumentStatus : NFCeElementContext<RalnoRa.Entities.NFCe.SchemaClasses.TConsSitNFe>
    {
        public TAmb AmbientType;

        public TCodUfIBGE UFCode;

        public string NFCeKey;

        public int ServerVersion;

        public static string VERSION = "3.10";

        public NFCeDocumentStatus()
        {
        }

        public override string DestinationAddress
        {
            get
            {
                // SP
                if (this.UFCode == TCodUfIBGE.Item35)
                {
                    if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.sp.gov.br/ws/nfeconsulta2.asmx";
                    }
                    else if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.sp.gov.br/ws/nfeconsulta2.asmx";
                    }
                }

                throw new System.FormatException();
            }
            set { throw new System.NotSupportedException(); }
        }
        public override TConsSitNFe ToBasic()
        {
            TConsSitNFe item = new TConsSitNFe();

            item.tpAmb = this.AmbientType;
            // xServ is always CONSULTAR and versao is the enum Item310. The header in GetService
            // uses the string VERSION instead, and the two are set independently.
            item.xServ = TConsSitNFeXServ.CONSULTAR;
            item.chNFe = this.NFCeKey;
            item.versao = TVerConsSitNFe.Item310;

            return item;
        }

        public override INFCeService GetService()
        {
            // DestinationAddress is read before the client exists. An unsupported UF or ambient
            // therefore fails here with FormatException, and no service is created.
            INFCeService nfceService = new NfeConsulta2(
                this.DestinationAddress,
                this.Certificate,
                10000);

            nfceService.nfeCabecMsg =
                new nfeCabecMsg
                {
                    cUF = this.UFCode,
                    versaoDados = VERSION
                };

            return nfceService;
        }
    }
}
