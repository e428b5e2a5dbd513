/*
 * Holds the issuer (emit) block of an NFC-e, and ToBasic copies it field by field into a
 * TNFeInfNFeEmit without converting any value. Info.ToBasic calls this unconditionally, so every
 * Info passed through ToBasic needs an Issuer. The issuer's tax id is a single string whose kind
 * is given by ItemElementName.
 */
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    public class Issuer : NFCeElement<TNFeInfNFeEmit>
    {
        private string itemField;
        private ItemChoiceType2 itemElementNameField;
        private string xNomeField;
        private string xFantField;
        private TEnderEmi address;
        private string ieField;
        private string iESTField;
        private string imField;
        private string cNAEField;
        private TNFeInfNFeEmitCRT cRTField;

        /// <summary>
        /// Item holds either a CNPJ or a CPF. XmlChoiceIdentifier makes XmlSerializer write it
        /// under the element named by ItemElementName, so ItemElementName CPF gives a CPF element.
        /// Set the two together.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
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

        /// <summary>
        /// Tells which of CNPJ or CPF Item holds. ToBasic carries it along with Item so the schema
        /// object makes the same choice.
        /// </summary>
        public ItemChoiceType2 ItemElementName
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

        public string xFant
        {
            get
            {
                return this.xFantField;
            }
            set
            {
                this.xFantField = value;
            }
        }

        public TEnderEmi Address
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

        public string IEST
        {
            get
            {
                return this.iESTField;
            }
            set
            {
                this.iESTField = value;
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

        public string CNAE
        {
            get
            {
                return this.cNAEField;
            }
            set
            {
                this.cNAEField = value;
            }
        }

        /// <summary>
        /// Tax regime code, copied to the schema unchanged.
        /// </summary>
        public TNFeInfNFeEmitCRT CRT
        {
            get
            {
                return this.cRTField;
            }
            set
            {
                this.cRTField = value;
            }
        }

        /// <summary>
        /// Address is assigned as is rather than converted, like every other member here.
        /// </summary>
        public override TNFeInfNFeEmit ToBasic()
        {
            return new TNFeInfNFeEmit
            {
                CNAE = CNAE,
                CRT = CRT,
                enderEmit = Address,
                IE = IE,
                IEST = IEST,
                IM = IM,
                Item = Item,
                ItemElementName = ItemElementName,
                xFant = xFant,
                xNome = xNome
            };
        }
    }
}
