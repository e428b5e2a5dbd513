/*
 * Builds the Maxima message that binds a PLU to a key. GetMessage puts "S" first, then Section,
 * Key and Plu, each run through GetStringWithPadding, and finally KeyType exactly as stored.
 * Description has no padding attribute and never appears in the message.
 */
using System;
using RalnoRa.Utils;
 
namespace RalnoRa.Entities
{
	/// <summary>
	/// Class responsible for generating MaximaPLU protocol messages
	/// </summary>
	public class MaximaPLUKey
	{
        private String _description;
        private String _section = "00";
        private String _keyType = "0";
        private String _key = "0000";
        /// <summary>
        /// The eight-zero default marks a key with no PLU assigned, and the Plu getter tests for
        /// it.
        /// </summary>
        private String _plu = "00000000";

		#region Constructor
		public MaximaPLUKey()
		{
            
		}
		#endregion

		#region Properties
        [StringPadding('0', 2, true)]
        public String Section
        {
            get { return _section; }
            set { _section = value; }
        }

        [StringPadding('0', 4, true)]
        public String Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [StringPadding('0', 8, true)]
        public String Plu
        {
            get 
            {
                // Only the exact string "00000000" becomes empty, so "0" or "0000000" is returned
                // unchanged.
                if(_plu == "00000000")
                    return "";

                return _plu;
            }
            set { _plu = value; }
        }

        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// KeyType has no padding attribute and is written raw, so a caller must give it the
        /// intended width, which is one character by default.
        /// </summary>
        public String KeyType
        {
            get { return _keyType; }
            set { _keyType = value; }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Gets the string associated to this object
		/// </summary>
		/// <returns>A string with this object data</returns>
        public String GetMessage()
		{
            String message;

            // With the defaults, Section "00", Key "0000", Plu "" and KeyType "0" are the values
            // fed in, and the Plu value is still passed through the padding step.
            message = String.Format("S {0} {1} {2} {3}", this.GetStringWithPadding("Section"), 
                                                         this.GetStringWithPadding("Key"), 
                                                         this.GetStringWithPadding("Plu"),
                                                         KeyType);
			return message;
        }

		#endregion
	}
}
