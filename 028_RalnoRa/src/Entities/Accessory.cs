/*
 * Describes an accessory in the accessories table, keyed by its description, and exposes it
 * through ISimpleObject: a table name, field and key lists, a row reader and a lookup of values by
 * field name. Only Description and IsCommon are listed, read and returned, so SerialNumber and
 * Layout never reach rows or lookups. Implicit conversions let an accessory and its description
 * string stand in for each other.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class Accessory : ISimpleObject
    {
        #region Attributes

        private string _description;
        private Boolean _isCommon;
        private string _serialNumber;
        private object _layout;

        #endregion

        #region CTOR

        public Accessory() { }
        #endregion

        #region Properties

        [DisplayNameLocalized(37416), ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters)]
        public string Description { get { return _description; } set { _description = value; } }

        [DisplayNameLocalized(37416), ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public Boolean IsCommon { get { return _isCommon; } set { _isCommon = value; } }

        [DisplayNameLocalized(37416), ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        public string SerialNumber { get { return _serialNumber; } set { _serialNumber = value; } }

        [Browsable(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreNotBrowsable)]
        public object Layout { get { return _layout; } set { _layout = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same Layout object.
        /// </summary>
        public Accessory Clone()
        {
            Accessory cl = new Accessory();
            cl = (Accessory)this.MemberwiseClone();
            return cl;
        }


        #endregion

        #region Interface members

        [Browsable(false)]
        public string TableName
        {
            get { return "accessories"; }
        }

        [Browsable(false)]
        public string[] FieldList
        {
            get { return new string[] { "Description", "IsCommon" }; }
        }

        [Browsable(false)]
        public string[] PrimaryKeys
        {
            get { return new string[] { "Description" }; }
        }

        /// <summary>
        /// A null row changes nothing, and a DBNull column keeps the field's current value.
        /// </summary>
        public void Fill(DataRow dr)
        {
            if (dr != null)
            {
                if (!dr.IsNull("Description"))
                    _description = dr["Description"].ToString();
                if (!dr.IsNull("IsCommon"))
                    _isCommon = Convert.ToBoolean(dr["IsCommon"]);
            }
        }

        /// <summary>
        /// Field names match without regard to case through ToUpper; any unlisted name,
        /// SerialNumber included, returns null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field.ToUpper())
            {
                case "DESCRIPTION":
                    return _description;
                case "ISCOMMON":
                    return _isCommon;
                default:
                    return null;
            }
        }
        #endregion

        #region Operators

        /// <summary>
        /// A null accessory converts to null; the reverse conversion builds a new accessory that
        /// carries only the description.
        /// </summary>
        public static implicit operator string(Accessory acc)
        {
            return acc == null ? null : acc.Description;
        }

        public static implicit operator Accessory(string description)
        {
            var acc = new Accessory();
            acc.Description = description;
            return acc;
        }
        #endregion

    }
}
