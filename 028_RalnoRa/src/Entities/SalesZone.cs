/*
 * Sales zone entity built on `ExtendableObject`, with its key named by `UniqueKeyId("Id")`. `Id`,
 * `Name` and `Description` are marked sortable and filterable and carry localized display-name
 * ids. It defines no change tracking or cloning of its own.
 */
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(32448), UniqueKeyId("Id")]
    public class SalesZone : ExtendableObject
    {
        #region Properties
        private int _id;
        [BrowsableFlags(BrowsableFlagTypes.Sortable | BrowsableFlagTypes.Filterable)]
        [DisplayNameLocalized(31638)]
        public int Id
        {
            get{return _id;}
            set{_id = value;}
        }

        private string _name;
        [BrowsableFlags(BrowsableFlagTypes.Sortable | BrowsableFlagTypes.Filterable)]
        [DisplayNameLocalized(31254)]
        public string Name
        {
            get{return _name;}
            set{_name = value;}
        }

        private string _description;
        [BrowsableFlags(BrowsableFlagTypes.Sortable | BrowsableFlagTypes.Filterable)]
        [DisplayNameLocalized(31092)]
        public string Description
        {
            get{return _description;}
            set{_description = value;}
        }
        
        private int _defaultSalesmanId;
        /// <summary>
        /// Unlike the other properties, this one has no localized display name and is flagged
        /// `DefaultNotVisible`.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int DefaultSalesmanId
        {
            get { return _defaultSalesmanId; }
            set { _defaultSalesmanId = value; }
        }
        #endregion
    }
}
