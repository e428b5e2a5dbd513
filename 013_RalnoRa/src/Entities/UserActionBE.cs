/*
 * A tree of user actions, each with an id, a description and a list of child actions. HasChanges
 * compares a hash of Id and Description with a baseline taken in the constructor or in Clone, and
 * child actions never count. Clone copies the whole child tree recursively and gives the copy a
 * baseline of its own current content, so a fresh clone reports no changes.
 */
using System.Collections.Generic;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class UserActionBE
    {
        #region Internal Variables

        int _initialHashCode;

        string _id;
        string _description;

        #endregion

        #region Class Constructors

        public UserActionBE()
        {
            // Taken while Id and Description are still null, so assigning either one afterwards
            // normally counts as a change.
            _initialHashCode = ComputeContentHash();

            ChildActions = new List<UserActionBE>();
        }

        #endregion

        #region Setters and Getters

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public List<UserActionBE> ChildActions { get; set; }

        #endregion

        #region Methods

        public UserActionBE Clone()
        {
            UserActionBE clone = (UserActionBE)this.MemberwiseClone();
            // A new list, so adding to or removing from the clone's children leaves the original's
            // list alone.
            clone.ChildActions = new List<UserActionBE>();
            if (this.ChildActions != null && this.ChildActions.Count > 0)
            {
                for (int i = 0; i < this.ChildActions.Count; i++)
                {
                    clone.ChildActions.Add(this.ChildActions[i].Clone());
                }
            }
            clone._initialHashCode = clone.ComputeContentHash();
            return clone;
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeContentHash()) return true;
            else return false;
        }

        private int ComputeContentHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (_id != null ? _id.GetHashCode() : 0);
                hash = hash * 31 + (_description != null ? _description.GetHashCode() : 0);
                return hash;
            }
        }

        #endregion
    }
}
