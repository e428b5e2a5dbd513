/*
 * Holds one payment's type, amount text and card data, and ToBasic copies them into a
 * TNFeInfNFePag, which the base class serializes and validates.
 */
using RalnoRa.Entities.NFCe.SchemaClasses;

namespace RalnoRa.Entities.NFCe
{
    public class Payment : NFCeElement<TNFeInfNFePag>
    {
        private TNFeInfNFePagTPag type;
        /// <summary>
        /// The amount is kept as text and copied unchanged into vPag, so its format is the caller's
        /// responsibility.
        /// </summary>
        private string value;
        private TNFeInfNFePagCard card;
        
        public TNFeInfNFePagTPag Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                // The this. prefix is needed because the field shares the name of the setter's
                // implicit value parameter.
                this.value = value;
            }
        }

        public TNFeInfNFePagCard Card
        {
            get
            {
                return card;
            }

            set
            {
                card = value;
            }
        }

        public override TNFeInfNFePag ToBasic()
        {
            var obj = new TNFeInfNFePag();
            obj.card = Card;
            obj.tPag = Type;
            obj.vPag = Value;

            return obj;
        }
    }
}
