/*
 * Describes a service status query. DestinationAddress picks the status endpoint from UFCode and
 * AmbientType. ToBasic fills a TConsStatServ with the ambient, the UF, the STATUS service name and
 * VERSION. GetService creates the matching client and attaches a header with the same UF and
 * VERSION. The address lookup and the client choice both key on UFCode, so adding a UF means
 * updating DestinationAddress, and GetService too if the new endpoint needs the other client type.
 */
namespace RalnoRa.Entities.NFCe.Messages
{
    using RalnoRa.Entities.NFCe.SchemaClasses;
    using RalnoRa.Entities.NFCe.Services;

    public class NFCeServiceStatus : NFCeElementContext<TConsStatServ>
    {
        /// <summary>
        /// Shared by the request body and the message header, so both report the same version
        /// string. Changing it affects every instance.
        /// </summary>
        public static string VERSION = "3.10";

        public string Version;

        public int ServerVersion;

        public NFCeServiceStatus()
        {
        }

        /// <summary>
        /// Lookup runs top to bottom on UFCode, and the first matching UF returns. The setter
        /// throws NotSupportedException, so the value cannot be overridden.
        /// </summary>
        public override string DestinationAddress
        {
            get
            {
                // AM
                if (this.UFCode == TCodUfIBGE.Item13)
                {
                    // For Item13, Item26 and Item33, every AmbientType other than Item2 takes the
                    // else branch. Only Item2 selects the first address.
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeStatusServico2";
                    }
                    else
                    {
                        return "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeStatusServico2";
                    }
                }

                // Item26 and Item33 share one pair of endpoints.
                if (this.UFCode == TCodUfIBGE.Item26)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
                    }
                    else
                    {
                        return "https://nfce.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
                    }
                }

                // SVRS
                if (this.UFCode == TCodUfIBGE.Item33)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
                    }
                    else
                    {
                        return "https://nfce.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
                    }
                }

                // SP
                if (this.UFCode == TCodUfIBGE.Item35)
                {
                    // For the remaining four codes, Item1 and Item2 are tested one by one. Any
                    // other ambient value leaves the block and ends at the FormatException below.
                    if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.sp.gov.br/ws/nfestatusservico2.asmx";
                    }
                    else if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.sp.gov.br/ws/nfestatusservico2.asmx";
                    }
                }

                // PR
                if (this.UFCode == TCodUfIBGE.Item41)
                {
                    if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.pr.gov.br/nfce/NFeStatusServico3";
                    }
                    else if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.pr.gov.br/nfce/NFeStatusServico3";
                    }
                }

                // MS
                if (this.UFCode == TCodUfIBGE.Item50)
                {
                    if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.ms.gov.br/producao/services2/NfeStatusServico2";
                    }
                    else if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.ms.gov.br/homologacao/services2/NfeStatusServico2";
                    }
                }

                // MT
                if (this.UFCode == TCodUfIBGE.Item51)
                {
                    if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeStatusServico2?wsdl";
                    }
                    else if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeStatusServico2?wsdl";
                    }
                }

                // Reached for an unlisted UFCode or an unmatched ambient. GetService reads this
                // property, so it throws there too, before any client is built.
                throw new System.FormatException();
            }
            set { throw new System.NotSupportedException(); }
        }

        public override TConsStatServ ToBasic()
        {
            TConsStatServ item = new TConsStatServ();

            item.tpAmb = this.AmbientType;
            item.cUF = this.UFCode;
            item.xServ = TConsStatServXServ.STATUS;
            item.versao = VERSION;

            return item;
        }

        public override INFCeService GetService()
        {
            INFCeService nfceService;

            // Item41 is the one code whose endpoints end in NFeStatusServico3, so it gets
            // NfeStatusServico3. Every other code takes NfeStatusServico2. Codes that
            // DestinationAddress rejects throw while the constructor arguments are being
            // evaluated.
            if (this.UFCode != TCodUfIBGE.Item41)
            {
                nfceService = new NfeStatusServico2(
                    this.DestinationAddress,
                    this.Certificate,
                    10000);
            }
            else
            {
                nfceService = new NfeStatusServico3(
                    this.DestinationAddress,
                    this.Certificate,
                    10000);
            }

            // The header is assigned after construction through the INFCeService interface, so
            // either client type receives the same cUF and versaoDados.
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
