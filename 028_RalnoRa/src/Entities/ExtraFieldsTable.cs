/*
 * Describes one table of extra fields: its name, type name, order, permission type, whether it may
 * be used in documents or hold several records, and a list of allowed value keys. The physical
 * table name is built from the name and the type name. Copies are shallow.
 */
namespace RalnoRa.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using RalnoRa.Utils;

    public class ExtraFieldsTable
    {
        private string _guid;
        private int _order;
        private string _name;
        private string _typeName;
        private int _permissionType;
        private string _description;
        private bool _allowInDocuments;
        private bool _allowMultipleRegistries;
        /// <summary>
        /// The keys are typed as object, so entries of different types can sit together. The list
        /// starts null until a caller sets it.
        /// </summary>
        private List<object> _allowedValuesKeys;
        #region public properties

        [Browsable(false)]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(31603)]
        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(35168)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Browsable(false)]
        public int PermissionType
        {
            get { return _permissionType; }
            set { _permissionType = value; }
        }

        [Browsable(false)]
        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(31072)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        public bool AllowInDocuments
        {
            get { return _allowInDocuments; }
            set { _allowInDocuments = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(31072)]
        public bool AllowMultipleRegistries
        {
            get { return _allowMultipleRegistries; }
            set { _allowMultipleRegistries = value; }
        }

        [Browsable(false)]
        public List<object> AllowedValuesKeys
        {
            get { return _allowedValuesKeys; }
            set { _allowedValuesKeys = value; }
        }
        #endregion
        #region methods
        /// <summary>
        /// Joins the two parts with underscores and a fixed suffix. Name "clients" and TypeName
        /// "person" give "clients_person_extrafields", and a null TypeName gives
        /// "clients__extrafields".
        /// </summary>
        public string GetFullTableName()
        {
            return _name + "_" + _typeName + "_extrafields";
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the clone and the original share one
        /// AllowedValuesKeys list. Changing its contents through one object shows in the other.
        /// </summary>
        public ExtraFieldsTable Clone()
        {
            return (ExtraFieldsTable)this.MemberwiseClone();
        }
        #endregion
    }
}
