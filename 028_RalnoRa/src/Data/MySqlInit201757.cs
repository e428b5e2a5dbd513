/*
 * Declares one schema migration step tied to DbScriptRunFromVersion.Version201757 through the base
 * initializer. It adds five columns by registering definitions with AddDatabaseColumn and
 * returning the dictionary those calls fill. It also creates the BatchType and SerialNumberType
 * tables from one concatenated SQL string and has no post-execute work. BatchTypeProvider reads
 * and writes the BatchType columns, and the SerialNumberType entity has a property for each
 * SerialNumberType column.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit201757 : DatabaseInitializerBase
    {
        /// <summary>
        /// Hands the MySqlDA connection and the version marker to the base class; this class adds
        /// no state of its own.
        /// </summary>
        public MySqlInit201757(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201757)
        {

        }

        /// <summary>
        /// Each call registers one column definition, and the method returns
        /// ColumnCreationDictionary, the dictionary those registrations fill.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("CovenantAgreementItems", "ItemAttributeCode", 100, true, ""));
            AddDatabaseColumn(new DbInt("Items", "ItemAttributePriceMode", true, "0"));
            // BatchTypeId on items is one of the three references that BatchTypeProvider.CanDelete
            // counts before a batch type may be removed.
            AddDatabaseColumn(new DbInt("items", "BatchTypeId", true, ""));
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "SerialNumbersRequest", false, "0"));
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "BatchesRequest", false, "0"));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            // Both CREATE statements go into one string, each ending in a semicolon, so they are
            // returned as a single batch.
            string strExecuteCommands = string.Empty;
            // IF NOT EXISTS lets this step run against a database that already has the table
            // without failing. The column MovementSugestion keeps this spelling, and the
            // provider's SQL refers to it by the same name.
            strExecuteCommands += @"CREATE TABLE IF NOT EXISTS BatchType
                        (
                            Id                      INTEGER         NOT NULL PRIMARY KEY,
                            Description             VARCHAR(200)    NOT NULL,
                            HasExpirationDate       BOOLEAN         NOT NULL DEFAULT 0,
                            HasProductionDate       BOOLEAN         NOT NULL DEFAULT 0,
                            MinimumExpirationDays   INTEGER         ,
                            MovementType            INTEGER         ,
                            MovementSugestion       INTEGER         
                        ); ";
            // Identifier1 is NOT NULL while Identifier2 and Identifier3 may be null, matching the
            // optional second and third identifiers that the Use flags switch on.
            strExecuteCommands += @"CREATE TABLE IF NOT EXISTS SerialNumberType
                        (
                            Id                      INTEGER         NOT NULL PRIMARY KEY,
                            Description             VARCHAR(200)    NOT NULL,
                            MovementType            INTEGER,
                            Identifier1             VARCHAR(200)    NOT NULL,
                            Identifier1IsGlobal     BOOLEAN         NOT NULL DEFAULT 0,
                            UseIdentifier2          BOOLEAN         NOT NULL DEFAULT 0,
                            Identifier2             VARCHAR(200),
                            Identifier2IsGlobal     BOOLEAN         NOT NULL DEFAULT 0,
                            UseIdentifier3          BOOLEAN         NOT NULL DEFAULT 0,
                            Identifier3             VARCHAR(200),
                            Identifier3IsGlobal     BOOLEAN         NOT NULL DEFAULT 0
                        ); ";

            return strExecuteCommands;
        }

        /// <summary>
        /// This step has no commands to run after the main scripts.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }



    }
}
