using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201744: adds the columns that the program reads and writes and no
    /// other step adds.
    /// </summary>
    public class MySqlInit201744 : DatabaseInitializerBase
    {
        public MySqlInit201744(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201744) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("XConfigTaxesGroups", "TaxCodeId", true));
            AddDatabaseColumn(new DbVarchar("EmailConfiguration", "SenderName", 255, true, null));
            AddDatabaseColumn(new DbVarchar("BankAccounts", "Holder", 255, true, null));
            AddDatabaseColumn(new DbVarchar("LoadUnloadPlace", "Latitude", 20, true, null));
            AddDatabaseColumn(new DbVarchar("LoadUnloadPlace", "Longitude", 20, true, null));
            AddDatabaseColumn(new DbText("MobileInventory", "AdditionalInfo", true, null));
            AddDatabaseColumn(new DbVarchar("MobileInventory", "EntityKeyId", 25, true, null));
            AddDatabaseColumn(new DbVarchar("MobileInventoryItem", "AttributeCode", 255, true, null));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
