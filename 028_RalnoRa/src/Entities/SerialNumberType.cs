/*
 * Holds one serial number type: an Id, a description, a movement type and up to three identifiers,
 * each with a global flag, where the second and third are turned on by UseIdentifier2 and
 * UseIdentifier3. The properties only wrap private fields and do no checks. Attributes on the
 * class and on each property mark Id as the unique key and set display names, grid and record
 * visibility, and column widths. The properties match the columns of the SerialNumberType table
 * created in MySqlInit201757.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [UniqueKeyId("Id")]
    [ClassTranslation(39554)]
    public class SerialNumberType
    {
        int _id;
        string _description;
        string _identifier1;
        bool _identifier1IsGlobal;
        bool _useIdentifier2;
        string _identifier2;
        bool _identifier2IsGlobal;
        bool _useIdentifier3;
        string _identifier3;
        bool _identifier3IsGlobal;
        /// <summary>
        /// MovementType is the only field with an explicit starting value, Entry; string fields
        /// start as null and flags start as false.
        /// </summary>
        ItemMovementType _movementType = ItemMovementType.Entry;

        /// <summary>
        /// Leaves every field at its initial value, so Identifier1 stays null until it is set.
        /// </summary>
        public SerialNumberType()
        {

        }

        [DisplayNameLocalized(39555)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(50.0)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(39556)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// The cell template is built from the ItemMovementType enum.
        /// </summary>
        [DisplayNameLocalized(39524)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(100.0)]
        [EnumCellTemplate(typeof(ItemMovementType), false, false)]
        public ItemMovementType MovementType
        {
            get { return _movementType; }
            set { _movementType = value; }
        }

        /// <summary>
        /// Identifier1 has no Use flag, and the table column behind it is NOT NULL.
        /// </summary>
        [DisplayNameLocalized(39557)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public string Identifier1
        {
            get { return _identifier1; }
            set { _identifier1 = value; }
        }

        [DisplayNameLocalized(39558)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public bool Identifier1IsGlobal
        {
            get { return _identifier1IsGlobal; }
            set { _identifier1IsGlobal = value; }
        }

        /// <summary>
        /// This flag and Identifier2 are independent here; setting the flag to false does not clear
        /// Identifier2.
        /// </summary>
        [DisplayNameLocalized(39559)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public bool UseIdentifier2
        {
            get { return _useIdentifier2; }
            set { _useIdentifier2 = value; }
        }

        [DisplayNameLocalized(39560)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public string Identifier2
        {
            get { return _identifier2; }
            set { _identifier2 = value; }
        }

        [DisplayNameLocalized(39561)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public bool Identifier2IsGlobal
        {
            get { return _identifier2IsGlobal; }
            set { _identifier2IsGlobal = value; }
        }

        /// <summary>
        /// Same pattern as the second identifier: the flag does not clear Identifier3, whose column
        /// may be null.
        /// </summary>
        [DisplayNameLocalized(39562)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public bool UseIdentifier3
        {
            get { return _useIdentifier3; }
            set { _useIdentifier3 = value; }
        }

        [DisplayNameLocalized(39563)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public string Identifier3
        {
            get { return _identifier3; }
            set { _identifier3 = value; }
        }

        /// <summary>
        /// The third identifier's global flag, stored like the other two with no link to
        /// UseIdentifier3.
        /// </summary>
        [DisplayNameLocalized(39564)]
        [BrowsableFlags(BrowsableFlagTypes.ShowOnGridView | BrowsableFlagTypes.ShowOnRecord)]
        [ColumnWidth(150.0)]
        public bool Identifier3IsGlobal
        {
            get { return _identifier3IsGlobal; }
            set { _identifier3IsGlobal = value; }
        }




    }
}
