/*
 * Supplies the MySQL schema step tied to DbScriptRunFromVersion.Version201752: one command batch
 * that drops a mapping table and creates another, and an empty post step.
 */
namespace RalnoRa.Data
{
    public class MySqlInit201752 : DatabaseInitializerBase
    {
        public MySqlInit201752(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201752) { }

        public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// The dropped and created tables have different names; IF NOT EXISTS keeps an existing
        /// DetailItemAttributesMapping as is, so rerunning the batch does not fail.
        /// </summary>
        public override string GetExecuteCommands()
        {
            var executeCmds = string.Empty;
            executeCmds += " DROP TABLE IF EXISTS DetailItemAttributeMapping; ";
            // The primary key allows one row per detail and attribute; a second value for the same
            // pair is rejected.
            executeCmds += @"CREATE TABLE IF NOT EXISTS DetailItemAttributesMapping
                        (
                            DocumentGuid        VARCHAR(50)     NOT NULL,
                            DetailGuid          VARCHAR(50)     NOT NULL,
                            ItemKeyId           VARCHAR(25)     NOT NULL,
                            AttributeId         INTEGER         NOT NULL,
                            AttributeValueId    INTEGER         NOT NULL,
                            ValueOrder          INTEGER         NOT NULL DEFAULT 0,
                            PRIMARY KEY (DetailGuid, AttributeId),
                            INDEX `ItemKeyIdX` (`ItemKeyId`,`AttributeId`,`AttributeValueId` ASC)
                        ); ";
            return executeCmds;
        }

        public override string GetPostExecuteCommands()
        {
            var postExecuteCmds = string.Empty;
            return postExecuteCmds;
        }
    }
}
