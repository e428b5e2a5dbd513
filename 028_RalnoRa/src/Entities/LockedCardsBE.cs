/*
 * Records a locked card with its key, description and lock date, and tracks edits by hashing its
 * fields at construction and again whenever HasChanges is called. LockedDateHolder exposes the
 * date as text for editing.
 */
using System;

namespace RalnoRa.Entities
{
    public class LockedCardsBE
    {
        #region Fields

        private int _initialHashCode;
        private int _id;
        private string _keyId;
        private string _description;
        private DateTime _lockedDate;
        private string _lockedDateHolder;

        #endregion

        #region Constructors

        public LockedCardsBE()
        {
            // The baseline covers the default field values, so an object filled through its
            // setters afterwards reports HasChanges true.
            _initialHashCode = ComputeStateHash();
        }

        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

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

        public DateTime LockedDate
        {
            get { return _lockedDate; }
            set { _lockedDate = value; }
        }
        public string LockedDateHolder
        {
            // Formats as day-month-year with dashes and drops the time of day.
            get { return _lockedDate.ToString("dd-MM-yyyy"); }
            set
            {
                DateTime newDate;
                // Parses with the current culture's rules; text that fails to parse leaves the
                // date unchanged and raises no error.
                if (DateTime.TryParse(value, out newDate))
                {
                    _lockedDate = newDate;
                }
            }
        }

        #endregion

        #region Public Methods
        public LockedCardsBE Clone()
        {
            return (LockedCardsBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Folds Id, KeyId, Description and LockedDate with 17 and 31; unchecked lets overflow wrap
        /// instead of throwing, and null strings count as 0.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_keyId == null ? 0 : _keyId.GetHashCode());
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + _lockedDate.GetHashCode();
                return hash;
            }
        }

        #endregion
    }
}
