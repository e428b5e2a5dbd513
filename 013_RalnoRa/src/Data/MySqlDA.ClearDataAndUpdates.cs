using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data.UpdateScript;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// How many transactions are open on this object (nested starts count one each).
        /// </summary>
        public int TransactionCount
        {
            get { return _transactionCounter; }
        }

        /// <summary>
        /// Optimizes every table of the schema (the MySQL side of the database check).
        /// </summary>
        public void VerifyDatabase()
        {
            DataTable tables = GetDataTable("select TABLE_NAME from information_schema.TABLES where TABLE_SCHEMA = @p_schema and TABLE_TYPE = 'BASE TABLE';",
                new IDbDataParameter[] { CreateParameter("@p_schema", _database) });
            foreach (DataRow row in tables.Rows)
            {
                GetDataTable("optimize table `" + row[0].ToString().Replace("`", "``") + "`;");
            }
        }

        public void ClearAllData()
        {
            ClearAllData(false, false);
        }

        /// <summary>
        /// Wipes the documents, movements, balances and stock; master data such as items and
        /// entities stays. The document counters and the XConfig numbering stay when keepCounters
        /// or keepATSeries is set (series communicated to the tax authority must go on from their
        /// last number).
        /// </summary>
        public void ClearAllData(bool keepCounters, bool keepATSeries)
        {
            bool keepNumbering = keepCounters || keepATSeries;
            ExecuteCommand(@"
                        delete from ReceiptsHeaders;
                        delete from ReceiptsBodys;
                        delete from ReceiptsPaymentdetails;
                        delete from ReceiptsTaxdetails;
                        delete from DocumentsBodys;
                        delete from DocumentsHeaders;
                        delete from TmpDocumentsTables;
                        delete from XconfigSaleZonesAreaObjects;
                        delete from XConfigSaleZonesAreaObjectsHistory;
                        delete from DocumentsBodysDeleted;
                        delete from DocumentsBodysSub;
                        delete from DocumentsHeadersSub;
                        delete from DocHeadersCanceled;
                        delete from DocBodysCanceled;
                        delete from DocHeadersManual;
                        delete from DocBodysManual;
                        delete from DocumentsBodysOpen;
                        delete from documentsrelations;
                        delete from CheckingAccountCustomers;
                        delete from CXMov;
                        delete from TransactionHistory;
                        delete from InvoicePaymentDetails;
                        delete from delivery;
                        delete from DeliveryBlackList;
                        delete from DeliveryItem;
                        delete from DeliveryStatus;
                        delete from paymentBankDetails;
                        delete from documentsreferences;
                        delete from itemstock;
                        delete from itemstockorders;
                        delete from itemcostchanges;
                        delete from documentextrafieldreference;
                        delete from businessaccountledger;
                        delete from xconfigsalepoints;
                        update Entities SET Balance = 0;
                        update items set averagecostprice=0,currentstock=0;
                        update itemsupplier set NetPrice = 0, retailprice = 0, costpricedate = '0001-01-01 00:00:00', discount1 = 0, discount2 = 0, discount3 = 0, lastDocSeries = 0, lastDocType = '', lastDocNumber = 0, lastnetamount = 0, lastquantity=0;
                        delete from Voucher;
                        delete from PointsDiscountsHeaders;
                        delete from EntityPointsLedger;
                        delete from voucherpaymentdetail;
                        delete from suspendeddocumentsheaders;
                        delete from suspendeddocumentsbodys;");

            foreach (string table in GetDataTable("select TABLE_NAME from information_schema.TABLES where TABLE_SCHEMA = @p_schema and TABLE_NAME like 'tmpdocumentsbodys%';",
                new IDbDataParameter[] { CreateParameter("@p_schema", _database) }).Rows.Cast<DataRow>().Select(r => r[0].ToString()))
            {
                ExecuteCommand("delete from `" + table.Replace("`", "``") + "`;");
            }

            if (!keepNumbering)
            {
                ExecuteCommand("delete from XConfigDocumentsCounters;");
                var configProvider = new XConfigProvider(new DbUniversal(this));
                XConfigBE configBE = configProvider.Get(IniFile.ConfigID);
                if (configBE != null)
                {
                    configBE.Session = 0;
                    configBE.SessionDate = DateTime.Now;
                    configBE.InvoiceCounter = 0;
                    configBE.SubTotalCounter = 0;
                    configBE.OrderCounter = 0;
                    configBE.OrderCounterDelivery = 0;
                    configBE.SignatureHashPT = "";
                    configBE.SignatureHashSubPT = "";
                    configBE.Shift = 1;
                    configBE.SignatureHashManualPT = "";
                    configBE.ManualInvoiceCounter = 0;
                    configProvider.Save(configBE, false);
                }
            }
        }

        /// <summary>
        /// The countries the program knows; rows that exist are kept.
        /// </summary>
        public void InitializeCountries()
        {
            new TaxGroupProvider(new DbUniversal(this)).InitializeCountries();
        }

        /// <summary>
        /// Runs, in version order, the update scripts (IUpdateScript) newer than the last one
        /// recorded, and records the newest in XConfig and in dbversionDetail. The first pass runs
        /// before the default and demo data are written, the final pass after them; a script runs
        /// once (411, for one, rebuilds a table and cannot run twice), so the final pass runs only
        /// what the first did not.
        /// </summary>
        public void RunUpdateScripts(ref int dbversionDetail, bool finalPass, XDProg program, CountryCode countryCode, string clientVat)
        {
            int lastVersion = dbversionDetail;
            foreach (IUpdateScript script in GetUpdateScripts().Where(s => s.Version > lastVersion))
            {
                script.ExecuteMySQL(this);
                dbversionDetail = script.Version;
            }
            if (dbversionDetail > lastVersion)
            {
                new XConfigProvider(new DbUniversal(this)).UpdateVersionDetail(IniFile.ConfigID, dbversionDetail);
            }
        }

        /// <summary>
        /// The update scripts from the given version on, as the first start flow calls them.
        /// </summary>
        public void RunUpdateScripts(int dbversionDetail)
        {
            RunUpdateScripts(ref dbversionDetail, true, SolroMex.XDProgram, (CountryCode)SolroMex.ClientCountryCode, SolroMex.ClientVat);
        }

        /// <summary>
        /// Every update script of the program, ordered by version.
        /// </summary>
        internal static List<IUpdateScript> GetUpdateScripts()
        {
            return typeof(IUpdateScript).Assembly.GetTypes()
                .Where(t => typeof(IUpdateScript).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IUpdateScript)Activator.CreateInstance(t))
                .OrderBy(s => s.Version)
                .ToList();
        }
    }
}
