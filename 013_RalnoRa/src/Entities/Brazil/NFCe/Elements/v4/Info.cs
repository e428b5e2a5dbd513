/*
 * Holds the infNFe block of an NFC-e and converts it to and from the TNFeInfNFe schema class.
 * ToBasic builds the schema object, handing Description, Issuer, Receiver, each Payment and each
 * Detail to their own ToBasic and passing schema-typed parts such as totals and transport through
 * unchanged. It can also add the technical responsible from GlobalVars and an authorized-XML entry
 * built from Responsible. FromBasic reads a schema object back, rebuilding the description,
 * payments and details through their FromBasic methods.
 */
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    public class Info : NFCeElement<TNFeInfNFe>
    {
        private Description description;
        private Issuer issuer;
        private TNFeInfNFeAvulsa spare;
        private Receiver receiver;
        private TLocal withdrawal;
        private TLocal delivery;
        private TNFeInfNFeAutXML[] xmlAut;
        private List<Detail> details;
        private TNFeInfNFeTotal total;
        private TNFeInfNFeTransp transportation;
        private TNFeInfNFeCobr charge;
        private List<Payment> payments;
        private TNFeInfNFeInfAdic additionalInfo;
        private TNFeInfNFeExporta export;
        private TNFeInfNFeCompra purchase;
        private TNFeInfNFeCana cana;
        /// <summary>
        /// Change amount as text, which ToBasic writes to pag.vTroco.
        /// </summary>
        private string changeValue;
        private string version;
        private string id;
        /// <summary>
        /// CPF or CNPJ text, with or without punctuation. When it is non-empty, ToBasic turns it
        /// into the only autXML entry.
        /// </summary>
        private string responsible;
        /// <summary>
        /// When true, ToBasic fills infRespTec from the global fiscal config and throws if that
        /// config is absent.
        /// </summary>
        private bool includeTechResp;

        public Description Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public Issuer Issuer
        {
            get
            {
                return issuer;
            }
            set
            {
                issuer = value;
            }
        }

        public TNFeInfNFeAvulsa Spare
        {
            get
            {
                return spare;
            }
            set
            {
                spare = value;
            }
        }

        public Receiver Receiver
        {
            get
            {
                return receiver;
            }
            set
            {
                receiver = value;
            }
        }

        public TLocal Withdrawal
        {
            get
            {
                return withdrawal;
            }
            set
            {
                withdrawal = value;
            }
        }

        public TLocal Delivery
        {
            get
            {
                return delivery;
            }
            set
            {
                delivery = value;
            }
        }

        public TNFeInfNFeAutXML[] XMLAut
        {
            get
            {
                return xmlAut;
            }
            set
            {
                xmlAut = value;
            }
        }

        public List<Detail> Details
        {
            get
            {
                return details;
            }
            set
            {
                details = value;
            }
        }

        public TNFeInfNFeTotal Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }

        public TNFeInfNFeTransp Transportation
        {
            get
            {
                return transportation;
            }
            set
            {
                transportation = value;
            }
        }

        public TNFeInfNFeCobr Charge
        {
            get
            {
                return charge;
            }
            set
            {
                charge = value;
            }
        }

        public List<Payment> Payments
        {
            get
            {
                return payments;
            }
            set
            {
                payments = value;
            }
        }

        public TNFeInfNFeInfAdic AdditionalInfo
        {
            get
            {
                return additionalInfo;
            }
            set
            {
                additionalInfo = value;
            }
        }

        public TNFeInfNFeExporta Export
        {
            get
            {
                return export;
            }
            set
            {
                export = value;
            }
        }

        public TNFeInfNFeCompra Purchase
        {
            get
            {
                return purchase;
            }
            set
            {
                purchase = value;
            }
        }

        public TNFeInfNFeCana Cana
        {
            get
            {
                return cana;
            }
            set
            {
                cana = value;
            }
        }
        
        public string ChangeValue
        {
            get
            {
                return changeValue;
            }
            set
            {
                changeValue = value;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Responsible
        {
            get
            {
                return responsible;
            }
            set
            {
                responsible = value;
            }
        }

        public bool IncludeTechResp
        {
            get
            {
                return includeTechResp;
            }
            set
            {
                includeTechResp = value;
            }
        }

        /// <summary>
        /// Description, Issuer, Payments and Details must be set, because they are dereferenced
        /// without checks and a null one throws NullReferenceException. Receiver is the only
        /// optional one and maps to a null dest.
        /// </summary>
        public override TNFeInfNFe ToBasic()
        {
            var item = new TNFeInfNFe();
            item.ide = Description.ToBasic();
            item.emit = Issuer.ToBasic();
            item.avulsa = Spare;
            item.dest = Receiver != null ? Receiver.ToBasic() : null;
            item.retirada = Withdrawal;
            item.entrega = Delivery;
            // This value stands only while Responsible is empty, because a non-empty Responsible
            // replaces it further down.
            item.autXML = XMLAut;
            item.total = Total;
            item.transp = Transportation;
            item.cobr = Charge;            
            item.infAdic = AdditionalInfo;
            item.exporta = Export;
            item.compra = Purchase;
            item.cana = Cana;
            item.versao = Version;
            item.Id = Id;
            // pag is always created, so an empty Payments list still yields a pag with an empty
            // detPag array.
            item.pag = new TNFeInfNFePag();
            item.pag.detPag = new TNFeInfNFePagDetPag[Payments.Count];
            for (var i = 0; i < Payments.Count; i++)
            {
                item.pag.detPag[i] = Payments[i].ToBasic();
            }

            item.pag.vTroco = changeValue;

            // Details convert in list order, so the det entries keep the order of the Details
            // list.
            item.det = new TNFeInfNFeDet[Details.Count];
            for (var i = 0; i < Details.Count; i++)
            {
                item.det[i] = Details[i].ToBasic();
            }

            // GetTInfRespTec throws when no technical responsible is configured, so setting
            // IncludeTechResp without that config aborts the whole conversion.
            if (includeTechResp)
            {
                item.infRespTec = GetTInfRespTec();
            }

            // Punctuation is stripped before the length test. "111.222.333-44" becomes
            // "11122233344", which has 11 characters and is tagged CPF. "11.222.333/0001-44"
            // becomes 14 characters and is tagged CNPJ.
            if (!string.IsNullOrEmpty(responsible))
            {
                item.autXML = new TNFeInfNFeAutXML[] { new TNFeInfNFeAutXML() };
                item.autXML[0].ItemElementName = ItemChoiceType5.CNPJ;
                item.autXML[0].Item = responsible.Trim().Replace(".", "").Replace("/", "").Replace("-", "").Replace("\\", "");

                // Only a length of exactly 11 selects CPF. Any other length, including a malformed
                // value, is tagged CNPJ.
                if (item.autXML[0].Item.Length == 11)
                {
                    item.autXML[0].ItemElementName = ItemChoiceType5.CPF;
                }
                else
                {
                    item.autXML[0].ItemElementName = ItemChoiceType5.CNPJ;
                }
            }

            return item;
        }

        /// <summary>
        /// A null pag leaves Payments and ChangeValue unset, and a null det leaves Details null. A
        /// pag whose detPag is null makes the foreach throw NullReferenceException.
        /// </summary>
        public static Info FromBasic(TNFeInfNFe info)
        {
            var item = new Info();
            item.Description = Description.FromBasic(info.ide);
            item.Spare = info.avulsa;
            item.Withdrawal = info.retirada;
            item.Delivery = info.entrega;
            item.XMLAut = info.autXML;
            item.Total = info.total;
            item.Transportation = info.transp;
            item.Charge = info.cobr;
            item.AdditionalInfo = info.infAdic;
            item.Export = info.exporta;
            item.Purchase = info.compra;
            item.Cana = info.cana;
            item.Version = info.versao;
            item.Id = info.Id;

            if (info.pag != null)
            {
                item.Payments = new List<Payment>();
                item.ChangeValue = info.pag.vTroco;

                foreach (var pag in info.pag.detPag)
                {
		             item.Payments.Add(Payment.FromBasic(pag));
                }
            }

            if (info.det != null)
            {
                item.Details = new List<Detail>();

                foreach(var det in info.det)
                {
                    item.Details.Add(Detail.FromBasic(det));
                }
            }
            

            return item;
        }

        /// <summary>
        /// Reads the TechResponsible entry of the global fiscal config. If the config or that entry
        /// is null, it throws ArgumentNullException with a Portuguese message saying the technical
        /// responsible's data could not be obtained.
        /// </summary>
        private TInfRespTec GetTInfRespTec()
        {
            var config = GlobalVars.GlobalBrazilFiscalConfig?.TechResponsible;

            if (config != null)
            {
                return new TInfRespTec
                {
                    CNPJ = config.CNPJ,
                    xContato = config.ContactName,
                    fone = config.Phone,
                    email = config.Email
                };
            }

            throw new System.ArgumentNullException("Não foi possível obter as informações do responsável técnico");
        }
    }
}
