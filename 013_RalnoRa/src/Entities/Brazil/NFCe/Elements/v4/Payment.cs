/*
 * Holds one payment entry (detPag) of an NFC-e and converts it to and from TNFeInfNFePagDetPag.
 * Info.ToBasic and Info.FromBasic call these once per payment. The Specified flags follow the
 * XmlSerializer convention, in which an optional element is written only when its flag is true.
 */
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    public class Payment : NFCeElement<TNFeInfNFePagDetPag>
    {
        private TNFeInfNFePagDetPagIndPag indPagField;
        private bool indPagFieldSpecified;
        private TNFeInfNFePagDetPagTPag tPagField;
        private string vPagField;
        private bool xPagFieldSpecified;
        private string xPagField;
        private TNFeInfNFePagDetPagCard cardField;

        public TNFeInfNFePagDetPagIndPag indPag
        {
            get
            {
                return indPagField;
            }
            set
            {
                indPagField = value;
            }
        }

        public string xPag
        {
            get
            {
                return xPagField;
            }
            set
            {
                xPagField = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML. ToBasic passes it on, so while it is
        /// false the schema object omits xPag even when xPag has text.
        /// </summary>
        [XmlIgnore]
        public bool xPagSpecified
        {
            get
            {
                return xPagFieldSpecified;
            }
            set
            {
                xPagFieldSpecified = value;
            }
        }

        [XmlIgnore]
        public bool indPagSpecified
        {
            get
            {
                return indPagFieldSpecified;
            }
            set
            {
                indPagFieldSpecified = value;
            }
        }

        public TNFeInfNFePagDetPagTPag tPag
        {
            get
            {
                return tPagField;
            }
            set
            {
                tPagField = value;
            }
        }

        /// <summary>
        /// Payment amount as text, copied without parsing or formatting.
        /// </summary>
        public string vPag
        {
            get
            {
                return vPagField;
            }
            set
            {
                vPagField = value;
            }
        }

        public TNFeInfNFePagDetPagCard card
        {
            get
            {
                return cardField;
            }
            set
            {
                cardField = value;
            }
        }

        public override TNFeInfNFePagDetPag ToBasic()
        {
            return new TNFeInfNFePagDetPag()
            {
                indPag = indPag,
                indPagSpecified = indPagSpecified,
                xPag = xPag,
                xPagSpecified = xPagSpecified,
                tPag = tPag,
                vPag = vPag,
                card = card
            };
        }

        /// <summary>
        /// Copies only indPag, tPag, vPag and card. xPag stays null and both Specified flags stay
        /// false, so indPag and xPag are not written if this payment goes back through ToBasic
        /// unless the flags are set again.
        /// </summary>
        public static Payment FromBasic(TNFeInfNFePagDetPag pag)
        {
            return new Payment()
            {
                indPag = pag.indPag,                
                tPag = pag.tPag,
                vPag = pag.vPag,
                card = pag.card
            };
        }
    }
}
