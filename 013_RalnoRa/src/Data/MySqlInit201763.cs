using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201763: creates PriceTableItems, PriceTables, ProductionOrder, and
    /// adds the columns, that the program reads and writes and no other step makes.
    /// </summary>
    public class MySqlInit201763 : DatabaseInitializerBase
    {
        public MySqlInit201763(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201763) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("AdvancedDiscount", "AppliedTo", 255, true, null));
            AddDatabaseColumn(new DbVarchar("AdvancedDiscount", "WeekDaysAvailability", 255, true, null));
            AddDatabaseColumn(new DbVarchar("AdvancedDiscount", "TargetObject", 255, true, null));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves a table that is already there as it is.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            commands += @"CREATE TABLE IF NOT EXISTS PriceTableItems (
                    DiscountPercentage1 DECIMAL(18,6) NULL,
                    DiscountPercentage2 DECIMAL(18,6) NULL,
                    DiscountPercentage3 DECIMAL(18,6) NULL,
                    ItemAttributeCode   VARCHAR(100) NULL,
                    ItemKeyId           VARCHAR(25) NULL,
                    ItemType            INT(11) NULL,
                    NetPrice            DECIMAL(18,6) NULL,
                    PercentageReference DECIMAL(18,6) NULL,
                    PriceLineId         DECIMAL(18,6) NULL,
                    TaxIncludedPrice    DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS PriceTables (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    AbsolutePriceLineId DECIMAL(18,6) NULL,
                    Description         VARCHAR(255) NULL,
                    DiscountPercentage1 DECIMAL(18,6) NULL,
                    DiscountPercentage2 DECIMAL(18,6) NULL,
                    DiscountPercentage3 DECIMAL(18,6) NULL,
                    EndDate             DATETIME NULL,
                    PercentageReference DECIMAL(18,6) NULL,
                    PriceTableType      DECIMAL(18,6) NULL,
                    StartDate           DATETIME NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ProductionOrder (
                    Guid                  VARCHAR(50) NOT NULL PRIMARY KEY,
                    SerieId               INT(11) NULL,
                    Number                INT(11) NULL,
                    CompositeType         INT(11) NULL,
                    ProductionState       INT(11) NULL,
                    CreationDate          DATETIME NULL,
                    Observations          VARCHAR(5000) NULL,
                    ItemKeyId             VARCHAR(25) NULL,
                    MaterialsWarehouseId  INT(11) NULL,
                    ProductionWarehouseId INT(11) NULL,
                    ProductionQuantity    DECIMAL(18,6) NULL,
                    FinalWarehouseId      INT(11) NULL,
                    AttributeKey          VARCHAR(255) NULL,
                    UserId                INT(11) NULL,
                    ProductionDate        DATETIME NULL,
                    FinalDate             DATETIME NULL,
                    IsDeleted             TINYINT(1) NULL
                );";

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
