/*
 * Holds the recipient (dest) block of an NFC-e, and ToBasic copies it field by field into a
 * TNFeInfNFeDest. Info.ToBasic calls this only when a Receiver is set, so an Info without one
 * produces no dest. Item holds the recipient's document number and ItemElementName tells its kind.
 * Unlike in Issuer, Item has no XML choice attributes here, so the pair takes effect only once it
 * is copied to the schema object.
 */
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    public class Receiver : NFCeElement<TNFeInfNFeDest>
    {
        private string itemField;

        private ItemChoiceType3 itemElementNameField;

        private string xNomeField;

        private TEndereco address;

        private TNFeInfNFeDestIndIEDest indIEDestField;

        private string ieField;

        private string iSUFField;

        private string imField;

        private string email;

        /// <summary>
        /// ToBasic copies Item and ItemElementName together, so set both to keep them consistent.
        /// </summary>
        public string Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        public ItemChoiceType3 ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }

        public string xNome
        {
            get
            {
                return this.xNomeField;
            }
            set
            {
                this.xNomeField = value;
            }
        }

        public TEndereco Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        public TNFeInfNFeDestIndIEDest indIEDest
        {
            get
            {
                return this.indIEDestField;
            }
            set
            {
                this.indIEDestField = value;
            }
        }

        public string IE
        {
            get
            {
                return this.ieField;
            }
            set
            {
                this.ieField = value;
            }
        }

        public string ISUF
        {
            get
            {
                return this.iSUFField;
            }
            set
            {
                this.iSUFField = value;
            }
        }

        public string IM
        {
            get
            {
                return this.imField;
            }
            set
            {
                this.imField = value;
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        /// <summary>
        /// No value is converted or checked. Email maps to the schema's lower-case email and
        /// Address to enderDest, and a null field stays null in the result.
        /// </summary>
        public override TNFeInfNFeDest ToBasic()
        {
            return new TNFeInfNFeDest()
            {
                email = Email,
                enderDest = this.Address,
                IE = IE,
                IM = IM,
                indIEDest = indIEDest,
                ISUF = ISUF,             
                Item = Item,
                ItemElementName = ItemElementName,
                xNome = xNome
            };
        }
    }
}
