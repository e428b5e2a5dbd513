/*
 * Builds the text record for one PLU item in the Maxima protocol. Each value is held as a string
 * with a zero-filled default, and each public property carries a StringPadding attribute giving a
 * pad character, a width and a flag. GetMaximaString reflects over the public instance properties
 * and appends each value, run through the GetStringWithPadding extension, after a leading "S" with
 * a space before every field. The field order in the record is therefore the order in which
 * reflection returns the properties, and adding any public property adds a field to the record.
 */
using System;
using System.Reflection;
using RalnoRa.Utils;
 
namespace RalnoRa.Entities
{
	/// <summary>
    /// Class responsible for generating MaximaPLU protocol messages
	/// </summary>
	public class MaximaPLU
	{
        /// <summary>
        /// _name has no initializer, so Name is null until set, unlike every other field here.
        /// </summary>
        private String _name;
        private String _sectionDest = "00";
        /// <summary>
        /// The default holds seven digits against the declared width of 8 on Number.
        /// </summary>
        private String _number = "0000000";
        private String _price = "000000";
        private String _offerMode = "0";
        private String _offer1 = "000000";
        private String _offer2 = "000000";
        private String _tareWeight = "000000";
        private String _barCode = "000000"; 
        private String _section = "00";
        private String _family = "00";
        private String _tax = "0";
        private String _mode = "0";
        private String _packageUnits ="00";
        private String _blockingMode ="0";
        private String _traceabilityType ="0";
        private String _traceabilityLot = "00";
        private String _tagFormat = "00";
        private String _expirationDate = "000000";
        private String _consumptionDate = "000000";
        private String _expirationHour = "00";
        private String _EAN_Mode = "00";
        private String _EAN = "00000000000000";
        private String _loss = "00";
        private String _isModified = "0";

		#region Constructor
		public MaximaPLU()
		{
            
		}
		#endregion

		#region Properties
        /// <summary>
        /// The third attribute argument is true on every zero-padded property and false only on
        /// Name.
        /// </summary>
        [StringPadding('0', 2, true)]
        public String SectionDest
        {
            get { return _sectionDest; }
            set { _sectionDest = value; }
        }

        /// <summary>
        /// Number is eight characters wide, the second field after SectionDest.
        /// </summary>
        [StringPadding('0', 8, true)]
        public String Number
        {
            get { return _number; }
            set { _number = value; }
        }

        /// <summary>
        /// Name is the only field padded with spaces, and at 24 characters it is the widest.
        /// </summary>
        [StringPadding(' ', 24, false)]
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Price is plain text, and this class does no numeric formatting, so callers supply the
        /// digits.
        /// </summary>
        [StringPadding('0', 6, true)]
        public String Price
        {
            get { return _price; }
            set { _price = value; }
        }

        /// <summary>
        /// OfferMode is one character and is followed in the record by the two six-character offer
        /// values.
        /// </summary>
        [StringPadding('0', 1, true)]
        public String OfferMode
        {
            get { return _offerMode; }
            set { _offerMode = value; }
        }
        
        [StringPadding('0', 6, true)]
        public String Offer1
        {
            get { return _offer1; }
            set { _offer1 = value; }
        }

        [StringPadding('0', 6, true)]
        public String Offer2
        {
            get { return _offer2; }
            set { _offer2 = value; }
        }

        [StringPadding('0', 6, true)]
        public String TareWeight
        {
            get { return _tareWeight; }
            set { _tareWeight = value; }
        }

        [StringPadding('0', 6, true)]
        public String BarCode
        {
            get { return _barCode; }
            set { _barCode = value; }
        }

        [StringPadding('0', 2, true)]
        public String Section
        {
            get { return _section; }
            set { _section = value; }
        }

        [StringPadding('0', 2, true)]
        public String Family
        {
            get { return _family; }
            set { _family = value; }
        }

        [StringPadding('0', 1, true)]
        public String Tax
        {
            get { return _tax; }
            set { _tax = value; }
        }

        [StringPadding('0', 1, true)]
        public String Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        [StringPadding('0', 2, true)]
        public String PackageUnits
        {
            get { return _packageUnits; }
            set { _packageUnits = value; }
        }

        [StringPadding('0', 1, true)]
        public String BlockingMode
        {
            get { return _blockingMode; }
            set { _blockingMode = value; }
        }

        [StringPadding('0', 1, true)]
        public String TraceabilityType
        {
            get { return _traceabilityType; }
            set { _traceabilityType = value; }
        }

        [StringPadding('0', 2, true)]
        public String TraceabilityLot
        {
            get { return _traceabilityLot; }
            set { _traceabilityLot = value; }
        }

        [StringPadding('0', 2, true)]
        public String TagFormat
        {
            get { return _tagFormat; }
            set { _tagFormat = value; }
        }

        /// <summary>
        /// Both dates are six-character fields defaulting to all zeros, and ExpirationHour adds two
        /// more characters.
        /// </summary>
        [StringPadding('0', 6, true)]
        public String ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; }
        }

        [StringPadding('0', 6, true)]
        public String ConsumptionDate
        {
            get { return _consumptionDate; }
            set { _consumptionDate = value; }
        }

        [StringPadding('0', 2, true)]
        public String ExpirationHour
        {
            get { return _expirationHour; }
            set { _expirationHour = value; }
        }

        [StringPadding('0', 2, true)]
        public String EAN_Mode
        {
            get { return _EAN_Mode; }
            set { _EAN_Mode = value; }
        }

        /// <summary>
        /// At 14 characters EAN is the widest numeric field, and its default already fills that
        /// width.
        /// </summary>
        [StringPadding('0', 14, true)]
        public String EAN
        {
            get { return _EAN; }
            set { _EAN = value; }
        }

        [StringPadding('0', 2, true)]
        public String Loss
        {
            get { return _loss; }
            set { _loss = value; }
        }

        /// <summary>
        /// IsModified is public, so it is emitted in the record like any other field.
        /// </summary>
        [StringPadding('0', 1, true)]
        public String IsModified
        {
            get { return _isModified; }
            set { _isModified = value; }
        }
		#endregion

		#region Methods

		/// <summary>
		/// Gets the string associated to this object
		/// </summary>
		/// <returns>A string with this object data</returns>
		public String GetMaximaString()
		{
			// The record begins with "S", and every field that follows is preceded by one space.
			String message = "S";

            //Get all object properties and append it to the message string.
            PropertyInfo[] properties = typeof(MaximaPLU).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // typeof(MaximaPLU) is used rather than GetType(), so properties added by a subclass
            // are not emitted. The 25 properties have widths that sum to 112, so if each comes out
            // at its declared width the record is 1 + 25 spaces + 112 = 138 characters long.
            foreach (PropertyInfo prop in properties)
            {
                // Only the property name is passed, and the extension works from that name on this
                // instance.
                message += " " + this.GetStringWithPadding(prop.Name);
            }

			return message;
        }

		#endregion
	}
}
