/*
 * Holds a document nature's key, description, short description and report type, and detects edits
 * by hashing these values. The constructor stores the hash of the starting state, and HasChanges
 * recomputes it and compares. Clone makes a shallow copy that keeps the same starting hash.
 */
using System;

namespace RalnoRa.Entities
{
    public partial class DocumentNature
    {
        private int _initialHashCode;
        private string _keyId;
        private string _description;
        private string _shortDescription;
        private Type _reportType;

        /// <summary>
        /// Keeps a hash of the initial property values; HasChanges compares against it.
        /// </summary>
        public DocumentNature(){
           _initialHashCode = ComputeStateHash();

        }
        #region Propiedades

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string ShortDescription
        {
            get {
                // An empty short description falls back to the description and stores it, so that
                // value is returned from then on.
                if (_shortDescription == null || _shortDescription == "")
                {
                    _shortDescription = _description;
                }
                return _shortDescription;
            }
            set { _shortDescription = value; }
        }
        public Type ReportType
        {
            get { return _reportType; }
            set { _reportType = value; }
        }
        public DocumentNature Clone()
        {
            return (DocumentNature)this.MemberwiseClone();
        }

        #endregion Propiedades
        /// <summary>
        /// Compares a hash of the current property values with the initial one,
        /// so this returns true after an edit.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash() )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Combines the four values with the 17 and 31 scheme. With all values null, as at
        /// construction, the result is 17 times 31 to the fourth, 15699857. The short description
        /// uses the same fallback as its getter, so reading ShortDescription does not count as a
        /// change. Different states can share a hash, and then HasChanges returns false.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                string shortDescription = string.IsNullOrEmpty(_shortDescription) ? _description : _shortDescription;
                int hash = 17;
                hash = hash * 31 + (_keyId == null ? 0 : _keyId.GetHashCode());
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + (shortDescription == null ? 0 : shortDescription.GetHashCode());
                hash = hash * 31 + (_reportType == null ? 0 : _reportType.GetHashCode());
                return hash;
            }
        }
    }
}
