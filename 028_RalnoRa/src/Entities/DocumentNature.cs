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
        /// Keeps the default reference hash code; HasChanges compares against it.
        /// </summary>
        public DocumentNature(){
           _initialHashCode = this.GetHashCode();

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
            // An empty short description falls back to the full description and stores it, so
            // later reads return that value even if Description changes.
            get {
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
        /// GetHashCode is not overridden here, so the hash stays the same when properties change
        /// and this returns false after any edit.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode() )
                return true;
            else
                return false;
        }
    }
}
