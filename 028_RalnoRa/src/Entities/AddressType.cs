using System;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{ 
	/// <summary>
	/// This class represents the Data Transfer Object for : AddressType
	/// </summary>
    public class AddressType
    {
        /// <summary>
        /// Set once in the constructor, before any property is assigned, and later compared by
        /// HasChanges.
        /// </summary>
        private int _initialHashCode;

		public AddressType()
	    {
            _initialHashCode = GetHashCode();
	    }

		#region Properties
		int _id;
		public int Id
		{ 
			get{return _id;}
			set{_id = value;}
		}

		string _description;
		public string Description
		{ 
			get{return _description;}
			set{_description = value;}
		}

		#endregion

        #region Clone
        /// <summary>
        /// Shallow copy; the clone also copies _initialHashCode, so it keeps this instance's
        /// snapshot.
        /// </summary>
        public AddressType Clone()
        {
            return (AddressType)this.MemberwiseClone();
        }
        #endregion

        #region HasChanges
        /// <summary>
        /// True only when GetHashCode now differs from the value taken at construction.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
        #endregion
	}
}
