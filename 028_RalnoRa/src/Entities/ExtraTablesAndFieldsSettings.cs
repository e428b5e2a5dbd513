/*
 * Holds one user's settings record for extra tables and fields. It detects edits by comparing a
 * hash of the stored fields against a baseline taken when the object is constructed. Callers
 * create it, fill it through the setters, and can later ask `HasChanges` whether any hashed value
 * now differs. `Clone` gives a shallow copy that carries the same baseline.
 */
using RalnoRa.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    public class ExtraTablesAndFieldsSettings
    {
        #region Variables
        /// <summary>
        /// Baseline hash taken once in the constructor. Nothing resets it, so later `HasChanges`
        /// calls always compare against the all-default state.
        /// </summary>
        private int _initialHashCode;
        #endregion
        #region Constructors
        public ExtraTablesAndFieldsSettings()
        {
            // The baseline is taken before any setter has run. An instance filled afterwards, for
            // example through an object initializer, reports `HasChanges` as true whenever the
            // filled values hash differently from the defaults.
            _initialHashCode = this.ComputeStateHash();
        }
        #endregion

        #region Properties
        private string _guid;
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        private int _userId;
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _data;
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private string _typeName;
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value;
            }
        }

        /// <summary>
        /// `Label` has no backing field in the hash and is left out of JSON by Newtonsoft, so
        /// editing it never makes `HasChanges` return true.
        /// </summary>
        [JsonIgnore]
        public string Label
        {
            get;
            set;
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        private int _permissionType;
        public int PermissionType
        {
            get
            {
                return _permissionType;
            }
            set
            {
                _permissionType = value;
            }
        }

        private AssetsType _assetsType;
        public AssetsType AssetsType
        {
            get
            {
                return _assetsType;
            }
            set
            {
                _assetsType = value;
            }
        }

        private bool _allowInDocuments;
        public bool AllowInDocuments
        {
            get
            {
                return _allowInDocuments;
            }
            set
            {
                _allowInDocuments = value;
            }
        }

        /// <summary>
        /// Hidden from property grids by `Browsable(false)`, but still part of the state hash.
        /// </summary>
        private Type _ownerType;
        [Browsable(false)]
        public Type OwnerType
        {
            get { return _ownerType; }
            set { _ownerType = value; }
        }
        
        #endregion

        #region Clone
        public ExtraTablesAndFieldsSettings Clone()
        {
            // `MemberwiseClone` also copies `_initialHashCode`, so the copy measures changes
            // against the original's construction-time baseline, not its own.
            return (ExtraTablesAndFieldsSettings)this.MemberwiseClone();
        }
        #endregion

        #region HasChanges
        /// <summary>
        /// Reports a change only when the hash of the stored property values differs from the
        /// value captured in the constructor.
        /// </summary>
        public bool HasChanges()
        {
            // Only the two hashes are compared, not the field values themselves.
            if (_initialHashCode != this.ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                // Value-type fields are boxed into the array, and nulls contribute 0. Each earlier
                // value is multiplied by 31 more times than later ones, so order matters: with
                // `_guid` null, the first step gives 17 * 31 + 0 = 527.
                foreach (object value in new object[] { _guid, _userId, _data, _typeName, _description, _permissionType, _assetsType, _allowInDocuments, _ownerType })
                    hash = hash * 31 + (value != null ? value.GetHashCode() : 0);
                return hash;
            }
        }
        #endregion

    }
}
