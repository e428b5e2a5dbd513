/*
 * Abstract base for three interchangeable free tables. It shares `Id`, `KeyId` and `Name`, with
 * `KeyId` marked as the unique key and `Name` as the description field. Each subclass differs only
 * in the constant its `TableId` returns. `CreateNew` maps such a constant back to a new instance
 * of the matching subclass.
 */
using System.ComponentModel;
using RalnoRa.Structures;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Base Entity for the family of free tables
    /// </summary>
    [DescriptionField("Name"), ClassTranslation(31586), UniqueKeyId("KeyId")]
    public abstract class XDfreeBE : ExtendableObject
    {
        #region Properties

        [Browsable(false)]
        public abstract string TableId { get; }



        /// <summary>
        /// Protected, so instances come only from the subclasses or from `CreateNew`.
        /// </summary>
        protected XDfreeBE() 
        { }
        /// <summary>
        /// returns new DB object given table Id
        /// </summary>
        public static XDfreeBE CreateNew(string tableId)
        {
            // The `==` string comparison is exact and case-sensitive, so "xdfree01" does not
            // match. Each literal here must equal the `TableId` of the class it creates.
            if (tableId == "XDfree01") return new XDfree01();
            if (tableId == "XDfree02") return new XDfree02();
            if (tableId == "XDfree03") return new XDfree03();

            // Any id other than the three listed, including null, yields null, which callers must
            // check.
            return null;

        }

        private int _id;
        [DisplayNameLocalized(31638), BrowsableFlags(BrowsableFlagTypes.Default)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _keyId;
        [DisplayNameLocalized(31587), BrowsableFlags(BrowsableFlagTypes.Default)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        private string _name;
        [ColumnWidth(200), DisplayNameLocalized(31588), BrowsableFlags(BrowsableFlagTypes.Default)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Shallow copy of the entity
        /// </summary>
        public XDfreeBE Clone()
        {
            // `MemberwiseClone` keeps the runtime type, so cloning an `XDfree02` returns an
            // `XDfree02` typed as the base.
            return (XDfreeBE)this.MemberwiseClone();
        }
        #endregion
    }

    #region Custom classes
    #region XDfree
    /// <summary>
    /// Adding another table needs both a subclass like this one and a matching branch in
    /// `CreateNew`.
    /// </summary>
    [ClassTranslation(-1, 31586)]
    public class XDfree01 : XDfreeBE
    {
        [Browsable(false)]
        public override string TableId
        {
            get { return "XDfree01"; }
        }
    }

    [ClassTranslation(-2, 31586)]
    public class XDfree02 : XDfreeBE
    {
        [Browsable(false)]
        public override string TableId
        {
            get { return "XDfree02"; }
        }
    }

    [ClassTranslation(-3, 31586)]
    public class XDfree03 : XDfreeBE
    {
        [Browsable(false)]
        public override string TableId
        {
            get { return "XDfree03"; }
        }
    }
    #endregion

    #endregion Custom classes
}
