/*
 * Abstract base for simple records with a numeric Id, a KeyId and a Name. Its subclasses differ
 * only in the table name that TableId returns. CreateNew turns such a table name back into an
 * empty record of the matching subclass.
 */
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(31586)]
    [UniqueKeyId("KeyId")]
    [DescriptionField("Name")]
    public abstract class XDfreeBE : ExtendableObject
    {
        #region Attributes

        private int _id;
        private string _keyId;
        private string _name;

        #endregion Attributes 

        /// <summary>
        /// Each subclass returns a fixed table name that CreateNew recognizes.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public abstract string TableId { get;}

        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including null, returns null
        /// rather than throwing, so callers must check the result.
        /// </summary>
        public static XDfreeBE CreateNew(string tableId)
        {
            switch (tableId)
            {
                case "XDfree01":
                    return new XDfree01();
                case "XDfree02":
                    return new XDfree02();
                case "XDfree03":
                    return new XDfree03();
                default:
                    break;
            }
            return null;
        }

        #region Properties

        [DisplayNameLocalized(31638)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [DisplayNameLocalized(31587)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        [DisplayNameLocalized(31588)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        [ColumnWidth(200)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #endregion Properties 

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so cloning an XDfree02 returns an XDfree02 that
        /// can be cast back.
        /// </summary>
        public XDfreeBE Clone()
        {
            return (XDfreeBE)this.MemberwiseClone();
        }
    }
}
