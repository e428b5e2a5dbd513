using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201744: adds the columns that the program reads and writes and no
    /// other step adds. The tax codes and tax groups move to numeric ids (the key of a code, its
    /// tax type and the group's code key stay as plain columns): the providers, the items' tax and
    /// the country data read and write codes by Id and groups by Id and TaxCodeId.
    /// </summary>
    public class MySqlInit201744 : DatabaseInitializerBase
    {
        public MySqlInit201744(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201744) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            if (!Database.ColumnExists("XConfigTaxesCodes", "Id"))
            {
                AddDatabaseTableInstruction("XConfigTaxesCodes", "DROP PRIMARY KEY, MODIFY KeyId VARCHAR(5) NULL, MODIFY TypeKeyId VARCHAR(5) NULL, " +
                    "MODIFY Description VARCHAR(20) NOT NULL DEFAULT '', MODIFY TaxCode VARCHAR(5) NOT NULL DEFAULT '', ADD COLUMN Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY FIRST");
            }
            if (!Database.ColumnExists("XConfigTaxesGroups", "Id"))
            {
                AddDatabaseTableInstruction("XConfigTaxesGroups", "DROP PRIMARY KEY, MODIFY TaxCodeKeyId VARCHAR(5) NULL, ADD COLUMN Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY FIRST");
            }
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
            // Groups written with the code key get the id of their code.
            return "UPDATE XConfigTaxesGroups g INNER JOIN XConfigTaxesCodes c ON c.KeyId = g.TaxCodeKeyId AND c.TypeKeyId = g.TaxTypeKeyId " +
                   "SET g.TaxCodeId = c.Id WHERE g.TaxCodeId IS NULL;";
        }
    }
}
