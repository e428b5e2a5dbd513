using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 202003: creates Itemstaxesbrasil, MBReferences,
    /// MobileInventoryItemBatches, ProductionOrderDetail, and adds the columns, that the program
    /// reads and writes and no other step makes.
    /// </summary>
    public class MySqlInit202003 : DatabaseInitializerBase
    {
        public MySqlInit202003(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202003) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("salesnfce", "IssueType", true));
            // The generic scales' tickets (ScaleTicketProvider): scale, shop, terminal, date and total.
            AddDatabaseColumn(new DbVarchar("ScaleTicketHeader", "ScaleGuid", 50, true));
            AddDatabaseColumn(new DbInt("ScaleTicketHeader", "IdShop", false, "0"));
            AddDatabaseColumn(new DbInt("ScaleTicketHeader", "Terminal", false, "0"));
            AddDatabaseColumn(new DbDateTime("ScaleTicketHeader", "IssueDate", true));
            AddDatabaseColumn(new DbDecimal("ScaleTicketHeader", "Total", 18, 6, false, "0"));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves a table that is already there as it is.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            commands += @"CREATE TABLE IF NOT EXISTS Itemstaxesbrasil (
                    CestCode      VARCHAR(255) NULL,
                    CofinsInCode  INT(11) NULL,
                    CofinsOutCode INT(11) NULL,
                    IcmsCode      INT(11) NULL,
                    IpiCode       INT(11) NULL,
                    ItemKeyId     VARCHAR(25) NULL,
                    NcmCode       INT(11) NULL,
                    NcmRegion     INT(11) NULL,
                    PisInCode     INT(11) NULL,
                    PisOutCode    INT(11) NULL,
                    BenefCode     VARCHAR(8) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS MBReferences (
                    Guid             VARCHAR(50) NULL,
                    RelatedGuid      VARCHAR(50) NULL,
                    RelationType     INT(11) NULL,
                    Entity           INT(11) NULL,
                    SubEntity        INT(11) NULL,
                    Reference        INT(11) NULL,
                    Amount           DECIMAL(18,6) NULL,
                    ReceiptGuid      VARCHAR(50) NULL,
                    CreateDate       DATETIME NULL,
                    ExpirationDate   DATETIME NULL,
                    PaymentDate      DATETIME NULL,
                    ValidationError  VARCHAR(255) NULL,
                    ValidationMotive VARCHAR(255) NULL,
                    HashCode         VARCHAR(50) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS MobileInventoryItemBatches (
                    MobileInventoryGuid VARCHAR(50) NOT NULL,
                    KeyId               VARCHAR(25) NOT NULL,
                    ItemKeyId           VARCHAR(25) NOT NULL,
                    AttributeCode       VARCHAR(255) NOT NULL DEFAULT '',
                    PRIMARY KEY (MobileInventoryGuid, KeyId, ItemKeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ProductionOrderDetail (
                    Guid                VARCHAR(50) NOT NULL PRIMARY KEY,
                    ProductionOrderGuid VARCHAR(50) NULL,
                    ItemKeyId           VARCHAR(25) NULL,
                    Quantity            DECIMAL(18,6) NULL,
                    DetailState         INT(11) NULL,
                    StockFlow           INT(11) NULL,
                    StockBehaviour      INT(11) NULL,
                    IsWastedProduct     TINYINT(1) NULL,
                    AttributesKey       VARCHAR(255) NULL,
                    AverageCostPrice    DECIMAL(18,6) NULL,
                    ItemUnitPrice       DECIMAL(18,6) NULL,
                    TotalQuantity       DECIMAL(18,6) NULL
                );";

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
