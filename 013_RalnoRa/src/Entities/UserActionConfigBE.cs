/*
 * Links a group id and an action id with an action key. Edits are tracked through a hash of those
 * three values, taken in the constructor while all are still 0 or null. Id is not part of the
 * hash, so changing only Id never shows up in HasChanges.
 */
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class UserActionConfigBE
    {
        #region Internal Variables

        int _initialHashCode;

        int _id;
        int _groupId;
        int _actionId;
        string _actionKey;

        #endregion

        #region Class Constructors

        public UserActionConfigBE()
        {
            _initialHashCode = ComputeStateHash();
        }

        #endregion

        #region Setters and Getters

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public int ActionId
        {
            get { return _actionId; }
            set { _actionId = value; }
        }

        public string ActionKey
        {
            get { return _actionKey; }
            set { _actionKey = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// MemberwiseClone keeps the original's baseline, so a clone of an edited object still
        /// reports HasChanges as true.
        /// </summary>
        public UserActionConfigBE Clone()
        {
            return (UserActionConfigBE)this.MemberwiseClone();
        }

        /// <summary>
        /// True when the hash of GroupId, ActionId and ActionKey now differs from the one captured at construction.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash()) return true;
            else return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                // Example: groupId 2, actionId 5 and a null key give ((17 * 31 + 2) * 31 + 5) * 31
                // + 0 = 508524.
                hash = hash * 31 + _groupId;
                hash = hash * 31 + _actionId;
                hash = hash * 31 + (_actionKey == null ? 0 : _actionKey.GetHashCode());
                return hash;
            }
        }

        #endregion
    }
}
