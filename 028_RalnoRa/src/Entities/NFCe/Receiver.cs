/*
 * Gathers the receiver data of an NFC-e, its name, address, IE, ISUF, IM, indIEDest and email, and
 * ToBasic copies each into a new TNFeInfNFeDest for the base class to serialize or validate.
 */
using RalnoRa.Entities.NFCe.SchemaClasses;

namespace RalnoRa.Entities.NFCe
{
    public class Receiver : NFCeElement<TNFeInfNFeDest>
    {
        private string itemField;

        /// <summary>
        /// Set together with Item: ToBasic copies both as a pair onto the schema object.
        /// </summary>
        private ItemChoiceType3 itemElementNameField;

        private string xNomeField;

        /// <summary>
        /// This is the only property whose target has a different name apart from case: ToBasic
        /// writes it to enderDest.
        /// </summary>
        private TEndereco address;

        /// <summary>
        /// A value-type enum, so if it is never set it holds its zero value, and ToBasic writes
        /// that value as is.
        /// </summary>
        private TNFeInfNFeDestIndIEDest indIEDestField;

        private string ieField;

        private string iSUFField;

        private string imField;

        private string email;
        
        public string Item
        {
            get
            {
                return itemField;
            }

            set
            {
                itemField = value;
            }
        }

        public ItemChoiceType3 ItemElementName
        {
            get
            {
                return itemElementNameField;
            }

            set
            {
                itemElementNameField = value;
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
        /// Returns a new object on each call and does no checks; properties never set are copied as
        /// their defaults, null for the strings.
        /// </summary>
        public override TNFeInfNFeDest ToBasic()
        {
            var obj = new TNFeInfNFeDest();
            obj.email = Email;
            obj.enderDest = this.Address;
            obj.IE = IE;
            obj.IM = IM;
            obj.indIEDest = indIEDest;
            obj.ISUF = ISUF;
            // Item and ItemElementName are assigned in the same call, so the pair on the result
            // matches this object's.
            obj.Item = Item;
            obj.ItemElementName = ItemElementName;
            obj.xNome = xNome;

            return obj;
        }
    }
}
