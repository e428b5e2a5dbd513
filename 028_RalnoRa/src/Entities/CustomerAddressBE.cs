/*
 * Plain data holder for one address row: an integer Id, a string customer key, the address text
 * parts, an integer house number and an integer delivery-region id. It has no logic or validation.
 * The empty constructor leaves strings null and integers 0 until each property is set.
 */
namespace RalnoRa.Entities
{
    public class CustomerAddressBE
    {
        #region Constructors
        public CustomerAddressBE()
        {
        }
        #endregion Constructors

        #region Fields
        private int _id;
        private string _customerKeyId;
        private string _address;
        /// <summary>
        /// Stored as an int, so only whole numbers fit, and an unset number reads as 0.
        /// </summary>
        private int _number;
        private string _complement;
        private string _neighborhood;
        private string _city;
        /// <summary>
        /// Kept as text, so leading zeros and separators are stored exactly as given.
        /// </summary>
        private string _zipCode;
        private string _reference;
        /// <summary>
        /// An unset region reads as 0, the same as an unset Id.
        /// </summary>
        private int _deliveryRegionId;
        #endregion Fields

        #region Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string CustomerKeyId
        {
            get { return _customerKeyId; }
            set { _customerKeyId = value; }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }
        public string Complement
        {
            get { return _complement; }
            set { _complement = value; }
        }
        public string Neighborhood
        {
            get { return _neighborhood; }
            set { _neighborhood = value; }
        }
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }
        public string Reference
        {
            get { return _reference; }
            set { _reference = value; }
        }
        public int DeliveryRegionId
        {
            get { return _deliveryRegionId; }
            set { _deliveryRegionId = value; }
        }
        #endregion Properties
    }
}
