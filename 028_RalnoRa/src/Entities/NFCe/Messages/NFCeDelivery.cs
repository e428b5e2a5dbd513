/*
 * Builds a batch submission message from a lot identifier, a sync indicator and a list of
 * documents. DestinationAddress picks the web service address from the UFCode and AmbientType
 * declared outside this class. ToBasic turns the message into the schema type TEnviNFe by calling
 * ToBasic on each document in turn. The address is only computed and is never stored.
 */
namespace RalnoRa.Entities.NFCe.Messages
{
    using System.Collections.Generic;
    using RalnoRa.Entities.NFCe.SchemaClasses;
    using RalnoRa.Entities.NFCe.Services;

    public class NFCeDelivery : NFCeElementContext<TEnviNFe>
    {
        public string LotId;

        public TEnviNFeIndSinc SyncInd;

        public List<NFCeDocument> Documents;

        public NFCeDelivery()
        {
            // The list starts empty so ToBasic can run before any document is added; in that case
            // it produces an NFe array of length zero.
            this.Documents = new List<NFCeDocument>();
        }

        /// <summary>
        /// Lookup tests UFCode first and AmbientType second, and returns at the first match. The
        /// setter throws NotSupportedException, so the address can only be derived, never assigned.
        /// </summary>
        public override string DestinationAddress
        {
            get
            {
                // AM
                if (this.UFCode == TCodUfIBGE.Item13)
                {
                    // For this code and the next two, any AmbientType other than Item2 takes the
                    // else branch, so a value outside Item1 and Item2 still gets the second
                    // address.
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeAutorizacao";
                    }
                    else
                    {
                        return "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeAutorizacao";
                    }
                }

                // Item26 and Item33 resolve to the same pair of endpoints.
                if (this.UFCode == TCodUfIBGE.Item26)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
                    }
                    else
                    {
                        return "https://nfce.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
                    }
                }

                // SVRS
                if (this.UFCode == TCodUfIBGE.Item33)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
                    }
                    else
                    {
                        return "https://nfce.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
                    }
                }

                // SP
                if (this.UFCode == TCodUfIBGE.Item35)
                {
                    // From here on, Item1 and Item2 are each tested on their own. Any other
                    // ambient value skips the block and reaches the exception at the end.
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.sp.gov.br/ws/nfeautorizacao.asmx";
                    }
                    else if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.sp.gov.br/ws/nfeautorizacao.asmx";
                    }
                }

                // PR
                if (this.UFCode == TCodUfIBGE.Item41)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.pr.gov.br/nfce/NFeAutorizacao3";
                    }
                    else if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.pr.gov.br/nfce/NFeAutorizacao3";
                    }
                }

                // MS
                if (this.UFCode == TCodUfIBGE.Item50)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.nfce.fazenda.ms.gov.br/homologacao/services2/NfeAutorizacao";
                    }
                    else if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.fazenda.ms.gov.br/producao/services2/NfeAutorizacao";
                    }
                }

                // MT
                if (this.UFCode == TCodUfIBGE.Item51)
                {
                    if (this.AmbientType == TAmb.Item2)
                    {
                        return "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao?wsdl";
                    }
                    else if (this.AmbientType == TAmb.Item1)
                    {
                        return "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao?wsdl";
                    }
                }

                // An unlisted UFCode ends here, and so does an unmatched ambient for the last four
                // codes. The result is a FormatException rather than an empty address.
                throw new System.FormatException();
            }
            set { throw new System.NotSupportedException(); }
        }

        public override TEnviNFe ToBasic()
        {
            TEnviNFe item = new TEnviNFe();

            item.versao = this.Version;
            item.idLote = this.LotId;
            item.indSinc = this.SyncInd;
            // The array is sized to Documents.Count and filled in list order, so document i
            // becomes NFe[i]. A null entry in the list throws NullReferenceException at the
            // ToBasic call.
            item.NFe = new TNFe[this.Documents.Count];

            for (var i = 0; i < Documents.Count; ++i)
            {
                item.NFe[i] = this.Documents[i].ToBasic();
            }

            return item;
        }


        public override INFCeService GetService()
        {
            return null;
        }
    }
}
