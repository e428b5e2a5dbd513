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
            _initialHashCode = ComputeStateHash();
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
        /// True only when the hash of the current field values differs from the value taken at construction.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id.GetHashCode();
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                return hash;
            }
        }
        #endregion
	}
}
