/*
 * Stores one user's saved filter-and-view settings as a serialized string. It detects edits by
 * hashing eight fields and comparing the result with a hash taken in the constructor. `HasChanges`
 * returns true once the current hash differs from that baseline. `Clone` makes a shallow copy that
 * keeps the baseline, so the copy answers `HasChanges` relative to the original's construction.
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class FilterAndViewSettings
    {
        #region Variables
        private int _initialHashCode;
        #endregion

        #region Constructors
        public FilterAndViewSettings()
        {
            // At this point every field is at its default, so the baseline is the hash of an empty
            // object.
            _initialHashCode = ComputeStateHash();
        }
        #endregion

        #region Properties
        private string _guid;
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        
        private string _description;
        public string Description 
        {
            get { return _description; }
            set { _description = value; }
        }

        private int _userId;
        public int UserId 
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _typeName;
        public string TypeName 
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        private int _permissionType;
        public int PermissionType
        {
            get { return _permissionType; }
            set { _permissionType = value; }
        }

        private string _filterAndViewData;
        public string FilterAndViewData 
        {
            get { return _filterAndViewData; }
            set { _filterAndViewData = value; }
        }

        private AssetsType _assetsType;
        public AssetsType AssetsType

        {
            get { return _assetsType; }

            set { _assetsType = value; }

        }

        private string _saveId;
        public string SaveId
        {
            get { return _saveId; }
            set { _saveId = value; }
        }
        #endregion


        #region Clone

        public FilterAndViewSettings Clone()
        {
            // The shallow copy shares string references and inherits `_initialHashCode` unchanged.
            return (FilterAndViewSettings)this.MemberwiseClone();
        }
        #endregion

        #region HasChanges

        /// <summary>
        /// True only when the current state hash no longer equals the constructor-time value.
        /// </summary>
        public bool HasChanges()
        {
            // True whenever any hashed field now hashes differently from its default, including
            // values assigned right after construction.
            if (_initialHashCode != ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                // With all fields at their defaults the sequence runs 17, 527, 16337 and so on,
                // multiplying by 31 at each step. `unchecked` lets it wrap silently on overflow.
                int hash = 17;
                hash = hash * 31 + (_guid == null ? 0 : _guid.GetHashCode());
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                // Ints are added directly rather than through `GetHashCode`, which gives the same
                // value for `int`.
                hash = hash * 31 + _userId;
                hash = hash * 31 + (_typeName == null ? 0 : _typeName.GetHashCode());
                hash = hash * 31 + _permissionType;
                hash = hash * 31 + (_filterAndViewData == null ? 0 : _filterAndViewData.GetHashCode());
                // An enum field cannot be null, so it needs no null check.
                hash = hash * 31 + _assetsType.GetHashCode();
                // `SaveId` is the last term, so a change to it alters only the final addition.
                hash = hash * 31 + (_saveId == null ? 0 : _saveId.GetHashCode());
                return hash;
            }
        }
        #endregion

    }
}
