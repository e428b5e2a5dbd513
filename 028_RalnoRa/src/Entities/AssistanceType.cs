/*
 * Maps an assistance type, made of a key and a description, onto the assistancetypes table. It
 * implements ISimpleObject explicitly, so the table name, field list, keys, Fill and GetValue can
 * be reached only through an ISimpleObject reference.
 */
using System.Data;

namespace RalnoRa.Entities
{

    [Utils.ClassTranslation(37495)]
    public class AssistanceType : ISimpleObject
    {
        #region CTOR
        public AssistanceType()
        { }
        #endregion

        string ISimpleObject.TableName
        {
            get { return "assistancetypes"; }
        }

        string[] ISimpleObject.FieldList
        {
            get { return new string[] { "KeyId", "Description" }; }
        }

        /// <summary>
        /// Field names match without regard to case; any other name returns null.
        /// </summary>
        object ISimpleObject.GetValue(string field)
        {
            switch (field.ToUpper())
            {
                case "KEYID":
                    return this._keyId;
                case "DESCRIPTION":
                    return this._description;
                default:
                    return null;
            }
        }

        string[] ISimpleObject.PrimaryKeys
        {
            get { return new string[] { "KeyId" }; }
        }

        /// <summary>
        /// A DBNull value becomes an empty string through ToString, and a row that lacks either
        /// column makes the indexer throw.
        /// </summary>
        void ISimpleObject.Fill(DataRow dr)
        {
            this._keyId = dr["KeyId"].ToString();
            this._description = dr["Description"].ToString();
        }

        #region Attributes
        private string _keyId;
        private string _description;
        #endregion


        [Utils.DisplayNameLocalized(37415),
            Utils.BrowsableFlags(Utils.BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters),
            Utils.ColumnWidth(75)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }
        [Utils.DisplayNameLocalized(37416),
            Utils.BrowsableFlags(Utils.BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters),
            Utils.ColumnWidth(200)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
