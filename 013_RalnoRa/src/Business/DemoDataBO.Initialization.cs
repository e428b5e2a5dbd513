using System;
using System.Collections.Generic;
using System.Globalization;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The data a new MySQL database is given after its tables: the rows every installation needs
    /// (standard initialization), the choices of the business model, and the demo's last commands.
    /// Rows that are already there are kept (INSERT IGNORE), so the lists can run again.
    /// </summary>
    public partial class DemoDataBO
    {
        private static DemoDataBO _instance;

        public static DemoDataBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DemoDataBO();
            }
            return _instance;
        }

        /// <summary>
        /// The configuration IniFile.ConfigID (on MySQL its row and currency already come with the
        /// tables) with its session date and database identifier, the euro, the terminal
        /// IniFile.Terminal on warehouse 1 (the warehouse the documents' lines default to), cash
        /// payment, series A with the sales documents (invoice FT, simplified invoice FS,
        /// invoice-receipt FR, credit note NC), their purchase counterparts (FTF, FSF, FRF, NCF, as
        /// B2BDocumentMappingSettings maps them; the purchases screen opens on the first) and their
        /// counters, the VAT rates of mainland Portugal with their tax codes and groups (region 1),
        /// the customer and supplier entity types, the final consumer (KeyId 0, a customer), the
        /// administrator (user 1 of group 1), the delivery configuration (row 1, which the screens
        /// read) and the business accounts' types (cashier, bank: on MySQL they come with the
        /// tables). MySQL syntax.
        /// </summary>
        public List<string> GetStandardInitialization()
        {
            string configId = IniFile.ConfigID.ToString(CultureInfo.InvariantCulture);
            string terminal = IniFile.Terminal.ToString(CultureInfo.InvariantCulture);
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            var commands = new List<string>
            {
                "INSERT IGNORE INTO XConfig (Id, DefaultCurrency, DefaultPaymentType, DefaultSerie, InvoiceCounter, OrderCounter, SubTotalCounter, Session) VALUES (" + configId + ", 1, 1, 1, 0, 0, 0, 1);",
                "UPDATE XConfig SET SessionDate = IFNULL(SessionDate, '" + now + "'), OsDate = IFNULL(OsDate, '" + now + "') WHERE Id = " + configId + ";",
                "UPDATE XConfig SET DatabaseIdentifier = '" + Guid.NewGuid() + "' WHERE Id = " + configId + " AND (DatabaseIdentifier IS NULL OR DatabaseIdentifier = '');",
                "INSERT IGNORE INTO XConfigCurrency (Id, Description, EuroConvertionRate, Symbol, SymbolPosition) VALUES (1, 'Euro', 1, '€', 1);",
                "INSERT IGNORE INTO XConfigWarehouses (Id, Description) VALUES (1, 'Armazém');",
                "INSERT IGNORE INTO XConfigTerminals (Id, Description, Shift, DefaultUserId, DocumentSerie, NumDocCX, DefaultWarehouseId) VALUES (" + terminal + ", 'Terminal " + terminal + "', 1, 1, 1, 1, 1);",
                "INSERT IGNORE INTO XConfigPaymentTypes (Id, Description, RequiresExchange, PaymentMechanism) VALUES (1, 'Numerário', 1, 'NU');",
                "INSERT IGNORE INTO XConfigPaymentMode (Id, PaymentKey, Description, IncrementDays) VALUES (1, 1, 'Pronto pagamento', 0);",
                "INSERT IGNORE INTO XConfigDocumentsSeries (Id, Description, Manual, Inactive, Rectifying, EACCode, CashRegime, SourceBilling, CertificationNumber, Offline) VALUES (1, 'A', 0, 0, 0, '', 0, 0, 0, 0);",
                "INSERT IGNORE INTO XConfigTaxes (Id, Description, DocumentDescription, Tax, TaxCode) VALUES " +
                "(1, 'IVA Normal', 'IVA 23%', '23', 'NOR'), (2, 'IVA Intermédio', 'IVA 13%', '13', 'INT'), (3, 'IVA Reduzido', 'IVA 6%', '6', 'RED'), (4, 'Isento', 'Isento', '0', 'ISE');",
                "INSERT IGNORE INTO XConfigTaxesTypes (KeyId, Description) VALUES ('IVA', 'Imposto sobre o Valor Acrescentado');",
                "INSERT IGNORE INTO XConfigRegions (Id, KeyId, CountryId, Description) VALUES (1, 'PT', 351, 'Portugal Continental');",
                "INSERT IGNORE INTO XConfigTaxesCodes (Id, KeyId, TypeKeyId, Description, TaxCode) VALUES " +
                "(1, 'NOR', 'IVA', 'Normal', 'NOR'), (2, 'INT', 'IVA', 'Intermédio', 'INT'), (3, 'RED', 'IVA', 'Reduzido', 'RED'), (4, 'ISE', 'IVA', 'Isento', 'ISE');",
                "INSERT INTO XConfigTaxesGroups (TaxCodeId, TaxCodeKeyId, TaxTypeKeyId, RegionId, TaxId) SELECT c.Id, c.KeyId, 'IVA', 1, c.Id FROM XConfigTaxesCodes c " +
                "WHERE c.Id <= 4 AND NOT EXISTS (SELECT 1 FROM XConfigTaxesGroups g WHERE g.TaxCodeId = c.Id AND g.RegionId = 1);",
                "INSERT IGNORE INTO UsersGroups (Id, Description) VALUES (1, 'Administradores');",
                "INSERT IGNORE INTO Users (Id, Name, GroupId, Supervisor, IsAdmin, Password, MaxDiscount) VALUES (1, 'Administrador', 1, 1, 1, '', 100);",
                "INSERT IGNORE INTO DeliveryConfig (Id) VALUES (1);",
                "INSERT IGNORE INTO AccountType (Id, Description) VALUES (1, 'Caixa'), (2, 'Banco');",
                "INSERT IGNORE INTO EntityTypes (Id, Description, UseConfig, SensitiveLevel) VALUES (" + EntityTypes.CUSTOMER + ", 'Clientes', 0, 0), (" + EntityTypes.SUPPLIER + ", 'Fornecedores', 0, 0);",
                "INSERT IGNORE INTO Entities (KeyId, Name, Vat, EntityType, Inactive) VALUES ('0', 'Consumidor Final', '999999990', 0, 0);",
                "INSERT IGNORE INTO EntitiesTypes (EntityKeyId, EntityTypeId) SELECT '0', " + EntityTypes.CUSTOMER + " FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM EntitiesTypes WHERE EntityKeyId = '0');"
            };

            // Id, key and nature, description, account, stock and cashier flows, and kind (sales 0 or
            // purchases 1: the suppliers' documents, whose default entities are suppliers,
            // EntityTypes.SUPPLIER, and which are not signed here, so carry no signature or ATCUD).
            string[,] documentTypes =
            {
                { "1", "FT", "Fatura", "1", "2", "1", "0" },
                { "2", "FS", "Fatura Simplificada", "1", "2", "1", "0" },
                { "3", "FR", "Fatura-Recibo", "1", "2", "1", "0" },
                { "4", "NC", "Nota de Crédito", "2", "0", "2", "0" },
                { "5", "FTF", "Fatura de Fornecedor", "2", "1", "2", "1" },
                { "6", "FSF", "Fatura Simplificada de Fornecedor", "2", "1", "2", "1" },
                { "7", "FRF", "Fatura-Recibo de Fornecedor", "2", "1", "2", "1" },
                { "8", "NCF", "Nota de Crédito de Fornecedor", "1", "0", "1", "1" }
            };
            for (int i = 0; i < documentTypes.GetLength(0); i++)
            {
                // The value limits of a new type, as the configuration screens give it: 9999999.
                commands.Add("INSERT IGNORE INTO XConfigDocumentsTypes (Id, KeyId, InvoiceType, Description, DocumentType, CheckingAccountFlow, StockFlow, CashierFlow, EntityType, DefaultEntityType, CertificationPT, LimitValue, NifLimit, FullInfoLimit) VALUES (" +
                             documentTypes[i, 0] + ", '" + documentTypes[i, 1] + "', '" + documentTypes[i, 1] + "', '" + documentTypes[i, 2] + "', " + documentTypes[i, 6] + ", " +
                             documentTypes[i, 3] + ", " + documentTypes[i, 4] + ", " + documentTypes[i, 5] + ", 0, " + documentTypes[i, 6] + ", " + (documentTypes[i, 6] == "0" ? 1 : 0) + ", 9999999, 9999999, 9999999);");
                commands.Add("INSERT INTO XConfigDocumentsCounters (DocumentId, SerieId, Counter) SELECT " + documentTypes[i, 0] + ", 1, 0 FROM DUAL " +
                             "WHERE NOT EXISTS (SELECT 1 FROM XConfigDocumentsCounters WHERE DocumentId = " + documentTypes[i, 0] + " AND SerieId = 1);");
            }
            return commands;
        }

        /// <summary>
        /// The 2018 name of GetStandardInitialization.
        /// </summary>
        public List<string> GetStandardInitializationMYSQL()
        {
            return GetStandardInitialization();
        }

        /// <summary>
        /// Records the business model and tax region of the demo (or of the installation) in the
        /// configuration.
        /// </summary>
        public List<string> GetBusinessInitializationMYSQL(DemoDataBE demoData)
        {
            return new List<string>
            {
                "UPDATE XConfig SET BusinessModel = " + ((int)demoData.BusinessModelDemo).ToString(CultureInfo.InvariantCulture) +
                ", TaxCountryRegion = '" + EnumDisplayNameOf(demoData.TaxCountryRegion) + "' WHERE Id = " + IniFile.ConfigID.ToString(CultureInfo.InvariantCulture) + ";"
            };
        }

        /// <summary>
        /// The commands of the demo's final script (the "mysql.final" file of its folder), run
        /// once the demo and the update scripts are in; none when the demo has no such file.
        /// </summary>
        public List<string> GetNewDatabaseFinalCommandsMYSQL(DemoDataBE demoData)
        {
            var result = new List<string>();
            string path = System.IO.Path.Combine(Constant.PathDemos, StringUtils.GetClearString(demoData.DemoName ?? string.Empty), "mysql.final");
            if (!System.IO.File.Exists(path))
            {
                return result;
            }
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    result.Add(line);
                }
            }
            return result;
        }

        private static string EnumDisplayNameOf(TaxCountryRegion region)
        {
            switch (region)
            {
                case TaxCountryRegion.PTAC:
                    return "PT-AC";
                case TaxCountryRegion.PTMA:
                    return "PT-MA";
                default:
                    return "PT";
            }
        }
    }
}
