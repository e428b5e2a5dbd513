/*
 * Holds the definition of one extra field attached to a table: how it is named, typed, sized,
 * validated and formatted, where its values come from, and an optional int-keyed dictionary of
 * allowed values. Most members store a value with no logic. A few, such as the qualified field
 * name and the list of value texts, are computed from the stored fields. Clone gives the copy its
 * own values dictionary. Change notification happens only when a caller invokes
 * RaisePropertyChanged. A second class holds one Id and text pair of a value list.
 */
namespace RalnoRa.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Newtonsoft.Json;
    using RalnoRa.Utils;

    /// <summary>
    /// Classe que define a estrutura de um campo extra numa tabela
    /// </summary>
    public class EntityExtraField : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// No code here creates this identifier, so it stays null until a caller sets it.
        /// </summary>
        private string guid;

        private int _order;
        private int _length;
        private int _groupId;
        private string _name;
        private bool _isRegex;
        private bool _required;
        private bool _inactive;
        private Type _fieldType;
        private Type _entityType;
        private Type _ownerType;
        private string _tableName;
        private string _formatting;
        private string _description;
        private Dictionary<int, string> _values;
        /// <summary>
        /// Starts true, so a new field lets its values be edited unless a caller turns this off.
        /// </summary>
        private bool _canEditValues = true;
        private ExtraFieldsDataSource _dataSource = ExtraFieldsDataSource.Default;
        private string _selectedDynamicReportGuid;

        #region PropertyChanged

        /// <summary>
        /// Raised only through RaisePropertyChanged. None of the setters below call it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public EntityExtraField() { }

        #region public properties

        [Browsable(false)]
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(31603)]
        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [ColumnWidth(100)]
        [DisplayNameLocalized(35168)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [ColumnWidth(100)]
        [DisplayNameLocalized(31072)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(31575)]
        [ColumnWidth(100)]
        public Type FieldType
        {
            get { return _fieldType; }
            set { _fieldType = value; }
        }

        [DisplayNameLocalized(2039)]
        [ColumnWidth(80)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        [DisplayNameLocalized(14317)]
        [ColumnWidth(80)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.IgnoreInEdit)]
        [DisplayNameLocalized(30975)]
        [ColumnWidth(50)]
        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }

        /// <summary>How the field's text is shown (plain, e-mail, web address).</summary>
        [Browsable(false)]
        public RalnoRa.Utils.ExtraFieldFormatType FormatType { get; set; }

        [Browsable(false)]
        public string Formatting
        {
            get { return _formatting; }
            set { _formatting = value; }
        }

        [Browsable(false)]
        public bool IsRegex
        {
            get { return _isRegex; }
            set { _isRegex = value; }
        }

        [Browsable(false)]
        public ExtraFieldsDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        [Browsable(false)]
        public string SelectedDynamicReportGuid
        {
            get { return _selectedDynamicReportGuid; }
            set { _selectedDynamicReportGuid = value; }
        }

        [Browsable(false)]
        public Dictionary<int, string> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        [JsonIgnore]
        public List<string> BindingValues
        {
            // Copies the texts of Values into a new list in the dictionary's enumeration order and
            // drops the keys. Each read builds a fresh list, and Values must be non-null.
            // JsonIgnore keeps this derived list out of the JSON, which carries Values instead.
            get { return new List<string>(_values.Select(x => x.Value)); }
        }

        public bool HasFormatting
        {
            // True for any non-empty Formatting text; null and "" both count as no formatting.
            get { return !string.IsNullOrEmpty(_formatting); }
        }

        public bool IsDynamicReportLookup
        {
            // True as soon as a report identifier is stored. Null or "" means the field is not a
            // report lookup.
            get { return !string.IsNullOrEmpty(_selectedDynamicReportGuid); }
        }

        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        [Browsable(false)]
        [DisplayNameLocalized(30017)]
        public Type EntityType
        {
            get { return _entityType; }
            set { _entityType = value; }
        }

        [Browsable(false)]
        public Type OwnerType
        {
            get { return _ownerType; }
            set { _ownerType = value; }
        }

        [Browsable(false)]
        public string FieldName
        {
            // Qualified name: TableName "orders" and Name "notes" give "orders.notes". A null part
            // becomes empty, so a missing table gives ".notes".
            get { return _tableName + "." + _name; }
        }

        [Browsable(false)]
        public bool CanEditValues
        {
            get { return _canEditValues; }
            set { _canEditValues = value; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// MemberwiseClone copies every field, and then Values is replaced by a new dictionary with
        /// the same capacity and key comparer. Adding or removing entries on the copy therefore
        /// leaves the original alone. Type fields and the other strings stay shared. Values must be
        /// non-null, because its Count is read first. The event's delegate field is copied too, so
        /// the clone starts with the same PropertyChanged subscribers.
        /// </summary>
        public object Clone()
        {
            var newField = (EntityExtraField)this.MemberwiseClone();
            var newValues = new Dictionary<int, string>(_values.Count, _values.Comparer);

            foreach (KeyValuePair<int, string> kvp in _values)
            {
                newValues.Add(kvp.Key, kvp.Value != null ? (string)kvp.Value.Clone() : null);
            }
            newField.Values = newValues;
            return newField;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    /// <summary>
    /// One entry of a list of allowed values: an integer Id with its text.
    /// </summary>
    [GenericCrudProperty("Value")]
    [ClassTranslation(37821)]
    public class ExtraFieldsListValue
    {
        private int _id;
        private string _value;

        public ExtraFieldsListValue() { }

        #region public properties

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(37820)]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
    }
}
