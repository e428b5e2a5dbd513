using System;
using System.ComponentModel;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Discount rule entity; unset fields keep CLR defaults except Active, which starts true.
    /// </summary>
    [ClassTranslation(39646, 32558)]
    [UniqueKeyId(new string[] { "Id" })]
    public class AdvancedDiscount
    {

        // Stores the settings for JSON serialization and deserialization
        static JsonSerializerSettings jSonSettings;

        // Stores the discount Id
        Guid _id;

        // Boolean value that indicates if the Advanced Discount is active or not
        bool _active = true;

        // Discount Description
        string _description;

        // All of the terminals that this Discount can be associated with
        int[] _includedTerminals;

        // Order of the Discount indicating its execution order within the total of the available Advanced Discounts
        int _order;

        // Boolean value that indicates if the Advanced Discount is cumulative or not
        bool _cumulative;

        // Start date of the Advanced Discount
        System.DateTime _startDate;

        // End date of the Advanced Discount
        System.DateTime _endDate;

        // Entity name of the object where the discount is to be applied
        string _target;

        /// <summary>
        /// Object created with a visual list that will indicate the object(s) 
        /// where the discount is going to be applied, by filtering its value using 
        /// properties and cross properties of the Target entity
        /// </summary>
        FilterCriteriaGroup _targetObject;

        // Defines if this entity has an Object already created, this is used on entities of type IDiscountObjectTemplate (that implement a common interface on every 
        // object where the discount can be done)
        bool _hasPreCompiledObject;

        // The type (From the Assembly) where this discount object is defined (and it will execute the discount application)
        string _preCompiledObjectType;

        /// <summary>
        /// IDiscountObjectTemplate that defines a common interface, it holds the object
        /// with all of the properties and values needed to do a Discount, the entity can implement this interface and be usable on the discount application
        /// </summary>
        IDiscountObjectTemplate _object;

        /// <summary>
        /// Defines where the discount is going to be applied on. (Can be a Document or a Document Line)
        /// </summary>
        AppliesTo _appliedto;

        /// <summary>
        /// WeekDays of the week where this discount is valid
        /// </summary>
        WeekDay _weekDaysAvailability;

        // Stored as its integer value, so reordering these members changes the meaning of saved
        // rows.
        public enum AppliesTo
        {
            [EnumDisplayName("Linha")]
            Line,
            [EnumDisplayName("Documento")]
            Document
        }

        public AdvancedDiscount()
        {
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [DisplayNameLocalized(31072)]
        [ColumnWidth(120)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [DisplayNameLocalized(36922)]
        [ColumnWidth(45)]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public int[] IncludedTerminals
        {
            get { return _includedTerminals; }
            set { _includedTerminals = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [DisplayNameLocalized(36918)]
        [ColumnWidth(45)]
        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [DisplayName("Acumulativo")]
        [ColumnWidth(45)]
        public bool Cumulative
        {
            get { return _cumulative; }
            set { _cumulative = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [DisplayNameLocalized(36920)]
        [ColumnWidth(100)]
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        [DisplayNameLocalized(36921)]
        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [ColumnWidth(100)]
        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public string Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public FilterCriteriaGroup TargetObject
        {
            get { return _targetObject; }
            set { _targetObject = value; }
        }

        public bool HasPreCompiledObject
        {
            get { return _hasPreCompiledObject; }
            set { _hasPreCompiledObject = value; }
        }

        public string PreCompiledObjectType
        {
            get { return _preCompiledObjectType; }
            set { _preCompiledObjectType = value; }
        }

        // Shows the display name of the precompiled type when the type name resolves, otherwise
        // the raw stored name.
        [BrowsableFlags(BrowsableFlagTypes.InAll)]
        [ColumnWidth(100)]
        [DisplayName("Tipo")]
        public string PreCompiledObjectTypeDescription
        {
            get
            {
                Type t = _preCompiledObjectType == null ? null : Type.GetType(_preCompiledObjectType);
                if (t != null)
                {
                    return t.GetClassDisplayName(false);
                }
                else
                    return _preCompiledObjectType;
            }
        }

        public IDiscountObjectTemplate Object
        {
            get { return _object; }
            set { _object = value; }
        }

        public AppliesTo AppliedTo
        {
            get { return _appliedto; }
            set { _appliedto = value; }
        }

        public WeekDay WeekDaysAvailability
        {
            get { return _weekDaysAvailability; }
            set { _weekDaysAvailability = value; }
        }

        // Deep copy through a JSON round trip; TypeNameHandling.Auto keeps the concrete type of
        // Object. Any serialization failure yields null, so callers must check the result.
        public AdvancedDiscount Clone()
        {
            try
            {
                // The settings are created lazily and shared; concurrent first calls may each
                // build them, which is harmless since they are identical.
                if (jSonSettings == null)
                {
                    jSonSettings = new JsonSerializerSettings
                    {
                        // Saves the type name on the string when it differs from the declared type (deserializing will use it to restore that type)
                        TypeNameHandling = TypeNameHandling.Auto
                    };
                }

                var val = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, jSonSettings);
                return JsonConvert.DeserializeObject<AdvancedDiscount>(val, jSonSettings);
            }
            catch
            {
                return null;
            }
        }

    }
}
