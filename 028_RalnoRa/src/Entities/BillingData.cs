/*
 * Carries the billing contact for a licence, namely its number, phone, e-mail and address, with a
 * copy method and a field-by-field comparison.
 */
namespace RalnoRa.Entities
{
	public class BillingData
	{
        private string _licNumber;
        public string LicNumber
        {
            get { return _licNumber; }
            set { _licNumber = value; }
        }
        
        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }
        
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        
        private string _address;
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        
		public BillingData()
		{
		}

		public BillingData Clone()
		{
			// MemberwiseClone is shallow, which is enough here because all four fields are
			// immutable strings.
			return (BillingData)MemberwiseClone();
		}

		/// <summary>The same licence, phone, e-mail and address.</summary>
		public bool IsEquals(BillingData other)
		{
			// Strings compare by ordinal value, and two null fields count as equal; a null other
			// gives false.
			return other != null && LicNumber == other.LicNumber && PhoneNumber == other.PhoneNumber && Email == other.Email && Address == other.Address;
		}
	}

}
