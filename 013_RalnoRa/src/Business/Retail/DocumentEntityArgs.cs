/*
 * Bundles a document's entity, its address and several flags into one mutable object, which Clone
 * can copy.
 */
using RalnoRa.Entities;

namespace RalnoRa.Business.Retail
{
    public class DocumentEntityArgs
    {
        private Entity _entity;
		private Address _address;
		private bool _inReceipt;
		private bool _changeNIF;

        public DocumentEntityArgs() { }

        /// <summary>
        /// ChangeNIF and Handled are not set here and start false, and the type falls back to
        /// Customer when the caller omits it.
        /// </summary>
        public DocumentEntityArgs(Entity entity,  Address address, bool inReceipt, DocumentEntityType documentEntityType = DocumentEntityType.Customer)
        {
            _entity = entity;
            _address = address;
            _inReceipt = inReceipt;
            DocumentEntityType = documentEntityType;
        }

        public bool Handled { get; set; }
        public Entity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public Address Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public bool InReceipt
        {
            get { return _inReceipt; }
            set { _inReceipt = value; }
        }

        public bool ChangeNIF
        {
            get { return _changeNIF; }
            set { _changeNIF = value; }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same Entity and Address
        /// objects: changing their contents shows in both, but assigning a new value to a property
        /// on one does not.
        /// </summary>
        public DocumentEntityArgs Clone()
        {
            return (DocumentEntityArgs)MemberwiseClone();
        }

		public DocumentEntityType DocumentEntityType { get; set; }
    }
}
