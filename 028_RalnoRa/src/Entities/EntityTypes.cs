/*
 * Describes one entity type as stored in the entitytypes table: its Id, its description, its
 * numbering settings (prefix, starting number and zero padding) and a sensitivity level. Change
 * tracking needs no work in the setters. The constructor records a hash of all seven fields, and
 * HasChanges computes it again and compares. Two ids are reserved as constants, and
 * EntityTypesSpecial names built-in values.
 */
namespace RalnoRa.Entities
{
    using System.ComponentModel;
    using RalnoRa.Utils;

    [UniqueKeyId(new string[] { "Id" })]
    [ClassTranslation(32153)]
    public class EntityTypes
    {
        private int _initialHashCode;
        private int _id;
        private string _description;
        private bool _useConfig;
        private string _prefix;
        private int _startingNumber;
        private int _padding;
        private int _sensitiveLevel;

        /// <summary>Id of the customer type (entities that buy).</summary>
        public const int CUSTOMER = 0;

        /// <summary>Id of the supplier type (entities that sell to the company).</summary>
        public const int SUPPLIER = 1;

        // The snapshot is taken before any property is assigned, whether by an object initializer
        // or by a provider that fills the object afterwards. It therefore reflects the default
        // state: Id 0, UseConfig false, zero numbers and null strings.
        public EntityTypes()
        {
            // Stores the hash of the fields at construction. HasChanges compares the current hash
            // of the fields against it.
            _initialHashCode = ComputeStateHash();
        }

        #region public properties

        [DisplayNameLocalized(32154)]
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [ColumnWidth(350)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        [DisplayNameLocalized(32155)]//Nome da Entidade//Descrição
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DisplayNameLocalized(32156)]
        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        public bool UseConfig
        {
            get { return _useConfig; }
            set { _useConfig = value; }
        }
        
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(32157)]
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        [DisplayNameLocalized(32158)]
        public int StartingNumber
        {
            get { return _startingNumber; }
            set { _startingNumber = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(32159)]//Preenchimento com zeros a esquerda
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInEdit | BrowsableFlagTypes.IgnoreInFilter)]
        [DisplayNameLocalized(39910)]
        [ColumnWidth(50)]
        public Bitwise SensitiveLevel
        {
            // The backing field is an int and the property a Bitwise, so reads and writes convert
            // between the two.
            get { return _sensitiveLevel; }
            set { _sensitiveLevel = value; }

        }
        #endregion
        #region Methods

        /// <summary>
        /// The customer type as a new entity carries it before it is saved.
        /// </summary>
        public static EntityTypes NewCustomerEntityType()
        {
            // The initializer sets Description after the constructor has taken its snapshot.
            // HasChanges can therefore report true for this object as soon as it is built,
            // whenever the translated text hashes differently from null.
            return new EntityTypes { Id = CUSTOMER, Description = Localization.Language.Translate(4235) };
        }

        public EntityTypes Clone()
        {
            // The snapshot hash is copied as well. The clone's HasChanges compares against the
            // original's construction state, not against the moment of cloning.
            return (EntityTypes)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            // Compares hashes, not fields. A change that happens to give the same hash counts as
            // no change, and putting a field back to its old value makes the object unchanged
            // again.
            if (_initialHashCode != ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        private int ComputeStateHash()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing. Each step
            // multiplies by 31 and then adds one field, so position matters: swapping the values
            // of StartingNumber and Padding changes the hash.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + _useConfig.GetHashCode();
                hash = hash * 31 + (_prefix == null ? 0 : _prefix.GetHashCode());
                hash = hash * 31 + _startingNumber;
                hash = hash * 31 + _padding;
                hash = hash * 31 + _sensitiveLevel;
                return hash;
            }
        }
        #endregion
    }

    /// <summary>The built-in entity types, which are never deleted: the common one (customers) and the unknown one.</summary>
    public enum EntityTypesSpecial
    {
        /// <summary>
        /// None shares the value 0 with CUSTOMER, so casting the customer id to this enum gives
        /// None.
        /// </summary>
        None = EntityTypes.CUSTOMER,
        Unkown = -1
    }
}
