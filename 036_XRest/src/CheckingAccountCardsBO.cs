/*
 * Keeps the accounts of the POS's prepaid cards, simplified prepaid cards and VIP cards: it reads
 * balances, loads cards, takes consumption out of earlier loads, and closes or transfers what is
 * left. A card is a sale zone area object id. The discount series that
 * TableManager.GetSeriesDiscountForTable finds for that id decides which path runs. A load becomes
 * an FCR sales document: one line is written to the temporary body table and then closed through
 * ItemsSelectionWT.FECHA_CONTA_N. Consumption lowers FCR due values in id order and issues an NCC
 * for each FCR it touches; day close and minimum consumption pair each NCC with an FCN and lower
 * the due value through ResetDocumentDueValue. VIP cards also keep a ledger in
 * CheckingAccountCustomers and in the entity's Balance. All shared state lives in GlobalVars and
 * IniFile caches, and lookups of the FCR, FCN and NCC types in GlobalListXConfigDocumentsTypes
 * depend on CreateDocumentType having put them there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.TorleDor.DataTypes;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest
{

    /// <summary>
    /// Holds only the database context; all other state is read from and written to GlobalVars and
    /// IniFile. Two instances over the same context therefore see and change the same cached
    /// entities, document types and selected document type.
    /// </summary>
    public class CheckingAccountCardsBO
    {
        /// <summary>
        /// The payment type the card documents' lines take (Id 1, cash) and how the card document
        /// types print (0: as text on the terminal's printer, not through a report).
        /// </summary>
        private static class PaymentType
        {
            public const int Cash = 1;
        }

        private static class PrintSystemType
        {
            public const int Test = 0;
        }

        /// <summary>
        /// Every provider, raw query and command in this class runs on this context.
        /// CreateDocumentType alone hands a clone of it to its provider.
        /// </summary>
        readonly DbUniversal _currentDb;

        /// <summary>
        /// Filled on the first GetInstance call with the parameterless constructor, so it stays
        /// bound to whatever Db.CurrentDatabase was at that moment; the field is readonly and is
        /// not rebound later.
        /// </summary>
        static CheckingAccountCardsBO _instance;
        public static CheckingAccountCardsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CheckingAccountCardsBO();
            }
            return _instance;
        }

        /// <summary>
        /// Binds the instance to the process-wide current database, so code that builds the class
        /// with no argument shares that connection.
        /// </summary>
        public CheckingAccountCardsBO()
            : this(Db.CurrentDatabase)
        {
        }

        /// <summary>
        /// Stores the given context as it is. Passing another DbUniversal lets the same logic run
        /// against a different database.
        /// </summary>
        public CheckingAccountCardsBO(DbUniversal context)
        {
            this._currentDb = context;
        }

        /// <summary>
        /// Loads the terminal's configuration row (IniFile.ConfigID) through XConfigMemoryHelper
        /// and hands it to the two-argument overload.
        /// </summary>
        public decimal GetBalance(int cardNumber)
        {
            var xConfigHelper = new XConfigMemoryHelper(this._currentDb);
            var xconf = xConfigHelper.Get(IniFile.ConfigID);
            return this.GetBalance(xconf, cardNumber);
        }

        /// <summary>
        /// Dispatches on the card's series type, and each branch reads a different store: VIP cards
        /// read the CheckingAccountCustomers ledger, prepaid cards read the due values of open FCR
        /// headers, and simplified cards read lines in tmpdocumentstables. A card with no series,
        /// or with any other type, answers 0, so 0 does not tell an empty card from a card that is
        /// not a card.
        /// </summary>
        public decimal GetBalance(XConfigBE xconf, int cardNumber)
        {
            var tableBo = new TableManager(this._currentDb);
            var serie = tableBo.GetSeriesDiscountForTable(cardNumber);
            if (serie == null)
            {
                return 0;
            }
            if (serie.SerieType == SeriesDiscountType.VIPCard)
            {
                return this.GetVIPBalance(cardNumber);
            }

            if (serie.SerieType == SeriesDiscountType.PrePaidCard)
            {
                return this.GetPrepaidBalance(cardNumber);
            }

            if (serie.SerieType == SeriesDiscountType.PrepaidSimplifiedCard)
            {
                return this.GetPrepaidSimplifiedBalance(cardNumber);
            }

            return 0;
        }

        /// <summary>
        /// Adds up the due values of the card's FCR headers that still have something due; ifnull
        /// turns the empty case into 0. For example, two FCRs with 10 and 5.5 still due give 15.5.
        /// A database or parse error is logged and answered with 0, so callers see a failure as an
        /// empty card.
        /// </summary>
        private decimal GetPrepaidBalance(int cardNumber)
        {
            var commandText = @"
                select
                    ifnull(sum(duevalue),0) as balance
                    from documentsheaders
                    where
                        duevalue > 0 and
                        documentkeyid = 'FCR' and
                        salezoneareaobjectid = <<CARDNUMBER>>
            ";
            try
            {
                // The placeholder takes the integer's text, so only digits and an optional minus
                // sign reach the SQL.
                commandText = commandText.Replace("<<CARDNUMBER>>", cardNumber.ToString());
                var row = this._currentDb.GetDataRow(commandText);
                return StringUtils.StringToDecimal(row["balance"].ToString());
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return 0;
            }
        }

        /// <summary>
        /// Totals the card's rows in tmpdocumentstables. Rows with item key 9017 count as positive
        /// and every other row as negative, so a 9017 row of 20 and a sale row of 7 give 13. With
        /// no rows the SQL sum is NULL: the conversion then either yields 0 or throws, and a throw
        /// is logged and answered with 0, so the result is 0 either way.
        /// </summary>
        private decimal GetPrepaidSimplifiedBalance(int cardNumber)
        {
            var query = $@"    
            select
                sum(total)
                from 
                (
                    select
                        case when itemkeyid = '9017' then
                            total
                        else
                            -1 * total
                        end as total
                        from tmpdocumentstables
                        where
                            SaleZoneAreaObjectId = {cardNumber} 
                ) tabx
            ";
            try
            {
                return Convert.ToDecimal(this._currentDb.ExecuteScalarCommand(query));
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return 0;
            }
        }

        /// <summary>
        /// Finds the entity linked to the card, then sums its ledger rows: type C adds, type D
        /// subtracts, and each row is rounded to 2 decimals first. Any other type counts as 0. For
        /// example, C 50.00 and D 12.30 give 37.70. A card with no linked entity answers 0.
        /// </summary>
        private decimal GetVIPBalance(int cardNumber)
        {
            string query = @"
                SELECT ifnull(sum( CASE
                    WHEN Type = 'C' THEN( (Round((Total + 0.000000),2) )) 
                    WHEN Type = 'D' THEN( ( -1 ) * ( Round((Total + 0.000000),2) )  )  
                    ELSE 0.000000 
                    END ),0)  AS Balance
                    FROM CheckingAccountCustomers
                    WHERE CustomerKeyId = '<<KEYID>>';";

            // SingleOrDefault throws when two entities share the card number. This lookup sits
            // outside the try, so that exception reaches the caller instead of becoming 0.
            var entity = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.CustomerCardNumber == cardNumber);
            if (entity == null)
            {
                return 0;
            }

            // Single quotes in the key are doubled so the key stays inside the quoted SQL literal.
            // A null KeyId makes Replace insert an empty key.
            query = query.Replace("<<KEYID>>", entity.KeyId?.Replace("'", "''"));

            try
            {
                return StringUtils.StringToDecimal(this._currentDb.GetDataRow(query)["Balance"].ToString());
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return 0;
            }
        }

        /// <summary>
        /// Sums Total over this terminal's own temporary body table, whose name ends in the
        /// terminal number (terminal 3 reads TmpDocumentsBodys3). It shows lines still open on this
        /// POS for the card. The query runs before the try, so database errors propagate; only
        /// conversion errors are logged and turned into 0.
        /// </summary>
        public decimal GetPreBalance(int cardNumber)
        {
            string query = "select ifnull(sum(Total),0) as Total from TmpDocumentsBodys" + IniFile.Terminal.ToString() + " where SaleZoneAreaObjectId=" + cardNumber.ToString() + ";";
            var row = this._currentDb.GetDataRow(query);
            try
            {
                if (row != null)
                {
                    return StringUtils.StringToDecimal(row[0]);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
            return 0;
        }

        /// <summary>
        /// Returns item 9015, the one-line item used for card loads and NCCs. If the item does not
        /// exist, it is created as a reserved item with a translated description, price 0 and the
        /// highest tax code of the configured region, typed as a series item, and given a blank
        /// extra-fields row. Callers then overwrite its retail prices in memory for each document.
        /// The method throws when the region has no tax code.
        /// </summary>
        public ItemBE GetAdvancedItem()
        {
            var itemBo = new ItemProvider(this._currentDb);

            var item = itemBo.Get("9015");
            if (item == null)
            {
                // The tax comes from the global configuration's region, not from any customer's
                // region. Customer regions are applied later, when a document line picks its tax.
                var higherTax = new TaxCodeProvider(this._currentDb).GetHigherTaxCodeFromRegion(GlobalVars.GlobalXConfigBE.RegionId);
                if (higherTax == null)
                {
                    throw new Exception("No Tax.");
                }

                item = ItemProvider.CreateOrUpdateReservedItem(this._currentDb, "9015", Language.Translate(14136), 0, higherTax.Id);
                // The type is set after CreateOrUpdateReservedItem has returned, so the item is
                // saved a second time to keep ItemType.Serie.
                item.ItemType = (int)ItemType.Serie;
                itemBo.Save(item, false);

                // Every extra property name and value is an empty string. The row is deleted
                // before it is saved so that key 9015 ends up with exactly one extra-fields row.
                var eiBe = new ItemsExtraFieldsBE();
                eiBe.ItemKeyId = "9015";
                eiBe.PropertyName1 = "";
                eiBe.PropertyName2 = "";
                eiBe.PropertyName3 = "";
                eiBe.PropertyName4 = "";
                eiBe.PropertyName5 = "";
                eiBe.PropertyName6 = "";
                eiBe.PropertyName7 = "";
                eiBe.PropertyName8 = "";
                eiBe.PropertyName9 = "";
                eiBe.PropertyName10 = "";
                eiBe.PropertyValue1 = "";
                eiBe.PropertyValue2 = "";
                eiBe.PropertyValue3 = "";
                eiBe.PropertyValue4 = "";
                eiBe.PropertyValue5 = "";
                eiBe.PropertyValue6 = "";
                eiBe.PropertyValue7 = "";
                eiBe.PropertyValue8 = "";
                eiBe.PropertyValue9 = "";
                eiBe.PropertyValue10 = "";
                var provider = new ItemsExtraFieldsProvider(this._currentDb);
                provider.Delete("9015");
                provider.Save(eiBe, true);
                // Reloads the global item list so that lookups against GlobalListItemBE, such as
                // the one in GenerateNCCForDocumentClosure, can find the new item.
                GlobalVars.LoadListItemBE();
            }
            return item;
        }

        /// <summary>
        /// Makes sure the FCR, FCN and NCC document types exist. Each is looked up first in the
        /// global cache, then in the database, and is created only when both lookups miss. It
        /// returns the FCN id when documentOut is true and the FCR id otherwise. It throws when any
        /// of the three types is still missing after the creation attempts.
        /// </summary>
        public int CreateDocumentType(bool documentOut)
        {
            var documentTypeProvider = new DocumentTypeProvider(this._currentDb.Clone());
            // An empty or null cache is filled from the database first; otherwise the cached list
            // is searched as it is.
            if (GlobalVars.GlobalListXConfigDocumentsTypes == null || GlobalVars.GlobalListXConfigDocumentsTypes.Count <= 0)
            {
                GlobalVars.GlobalListXConfigDocumentsTypes = documentTypeProvider.GetAll();
            }
            // Keys are matched ignoring case. A type that exists in the database but not in the
            // cache is appended to the cache, so the cache grows without a full reload.
            var xDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => string.Equals(o.KeyId, "FCR", StringComparison.InvariantCultureIgnoreCase));
            if (xDocType == null)
            {
                xDocType = documentTypeProvider.Get("FCR");
                if (xDocType != null)
                    GlobalVars.GlobalListXConfigDocumentsTypes.Add(xDocType);
            }

            var xDocType2 = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => string.Equals(o.KeyId, "FCN", StringComparison.InvariantCultureIgnoreCase));
            if (xDocType2 == null)
            {
                xDocType2 = documentTypeProvider.Get("FCN");
                if (xDocType2 != null)
                    GlobalVars.GlobalListXConfigDocumentsTypes.Add(xDocType2);
            }

            var xDocType3 = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => string.Equals(o.KeyId, "NCC", StringComparison.InvariantCultureIgnoreCase));
            if (xDocType3 == null)
            {
                xDocType3 = documentTypeProvider.Get("NCC");
                if (xDocType3 != null)
                    GlobalVars.GlobalListXConfigDocumentsTypes.Add(xDocType3);
            }

            // The limit is 1000 when ClientCountryCode is 351 and 9999999 otherwise. It becomes
            // both NifLimit and FullInfoLimit of every type created here.
            // RegisterPrePaymentVIPAndPrepaid compares the net load with FullInfoLimit, so with
            // the 1000 limit a load of 1500 needs a customer with full fiscal data.
            var NifLimit = (decimal)(SolroMex.ClientCountryCode != 351 ? 9999999 : 1000);
            // Set when any of the three types is created; it decides whether the cache is reloaded
            // at the end.
            var load = false;
            // FCR is the card load document: checking account flow 2, cashier debit, no stock
            // movement. The extract queries count flow 2 as positive and flow 1 as negative.
            if (xDocType == null)
            {
                xDocType = new XConfigDocumentsTypesBE();
                xDocType.KeyId = "FCR";
                xDocType.EntityType = (int)EntityType.VD;
                xDocType.Description = Language.Translate(14463);
                xDocType.CheckingAccountFlow = 2;
                xDocType.DocumentType = (int)EDocumentType.Sales;
                xDocType.CashierFlow = (int)CashierFlow.Debit;
                xDocType.StockFlow = (int)StockFlow.none;
                // Only ClientCountryCode 55 gets invoice type DI; every other country gets FT.
                if (SolroMex.ClientCountryCode == 55)
                {
                    xDocType.InvoiceType = "DI"; // Falta Não Tributado
                }
                else
                {
                    xDocType.InvoiceType = "FT";
                }

                xDocType.PrintSystemType = (int)PrintSystemType.Test;
                xDocType.CertificationPT = true;
                xDocType.LimitValue = 9999999;
                xDocType.NifLimit = NifLimit;
                xDocType.FullInfoLimit = NifLimit;
                xDocType.IsTaxIncluded = true;
                // If the FCR save fails, xDocType is set back to null so that the final check
                // throws. For FCN and NCC, a failure is only logged.
                try
                {
                    documentTypeProvider.Save(xDocType, true);
                    DataOperationsManager.OnCreate(xDocType);
                    load = true;
                }
                catch (Exception exception)
                {
                    xDocType = null;
                    Log.Write(exception);
                }
            }

            // FCN is returned for documentOut = true and is selected before consumption is closed:
            // checking account flow 1, cashier debit, ingoing stock, invoice type FT in every
            // country.
            if (xDocType2 == null)
            {
                xDocType2 = new XConfigDocumentsTypesBE();
                xDocType2.KeyId = "FCN";
                xDocType2.EntityType = (int)EntityType.VD;
                xDocType2.Description = Language.Translate(14464);
                xDocType2.CheckingAccountFlow = 1;
                xDocType2.CashierFlow = (int)CashierFlow.Debit;
                xDocType2.StockFlow = (int)StockFlow.ingoing;
                xDocType2.DocumentType = (int)EDocumentType.Sales;

                xDocType2.InvoiceType = "FT";
                xDocType2.PrintSystemType = (int)PrintSystemType.Test;
                xDocType2.CertificationPT = true;
                xDocType2.LimitValue = 9999999;
                xDocType2.NifLimit = NifLimit;
                xDocType2.FullInfoLimit = NifLimit;
                xDocType2.IsTaxIncluded = true;

                try
                {
                    documentTypeProvider.Save(xDocType2, true);
                    DataOperationsManager.OnCreate(xDocType2);
                    load = true;
                }
                catch (Exception exception)
                {
                    Log.Write(exception);
                }
            }

            // NCC is issued for each FCR that consumption drains: checking account flow 2, cashier
            // credit. Its invoice type is NC, or DI for ClientCountryCode 55.
            if (xDocType3 == null)
            {
                xDocType3 = new XConfigDocumentsTypesBE();
                xDocType3.KeyId = "NCC";
                xDocType3.EntityType = (int)EntityType.VD;
                xDocType3.Description = Language.Translate(14465);
                xDocType3.CheckingAccountFlow = 2;
                xDocType3.CashierFlow = (int)CashierFlow.Credit;
                xDocType3.StockFlow = (int)StockFlow.none;
                xDocType3.DocumentType = (int)EDocumentType.Sales;
                if (SolroMex.ClientCountryCode == 55)
                {
                    xDocType3.InvoiceType = "DI"; // Falta Não Tributado
                }
                else
                {
                    xDocType3.InvoiceType = "NC";
                }
                xDocType3.PrintSystemType = (int)PrintSystemType.Test;
                xDocType3.CertificationPT = true;
                xDocType3.LimitValue = 9999999;
                xDocType3.NifLimit = NifLimit;
                xDocType3.FullInfoLimit = NifLimit;
                xDocType3.IsTaxIncluded = true;
                try
                {
                    documentTypeProvider.Save(xDocType3, true);
                    DataOperationsManager.OnCreate(xDocType3);
                    load = true;
                }
                catch (Exception exception)
                {
                    Log.Write(exception);
                }
            }

            // The check runs only after all three creation attempts, so one missing type does not
            // stop the other two from being created.
            if (xDocType == null || xDocType2 == null || xDocType3 == null)
            {
                throw new Exception(Language.Translate(43313));
            }
            // After any creation the whole list is reloaded from the database, so that lookups by
            // Id, such as the SingleOrDefault in RegisterPrePaymentVIPAndPrepaid, find the saved
            // rows.
            if (load)
            {
                GlobalVars.GlobalListXConfigDocumentsTypes = documentTypeProvider.GetAll();
            }
            // Callers use the returned id as GlobalVars.GlobalSelectedDocumentTypeId.
            return documentOut ? xDocType2.Id : xDocType.Id;
        }

        /// <summary>
        /// Loads money onto a card. The card must belong to a series, because the lookup result is
        /// used without a null check. Simplified cards take the non-fiscal path and return null.
        /// VIP and prepaid cards return the header of the FCR that was issued, which can itself be
        /// null when the close produced no header.
        /// </summary>
        public DocumentHeaderBE RegisterPrePayment(PrePaymentInfo prePaymentParams, bool printDocument = true)
        {
            var tableBo = new TableManager(this._currentDb);
            var serie = tableBo.GetSeriesDiscountForTable(prePaymentParams.CardNumber);
            if (serie.SerieType == SeriesDiscountType.PrepaidSimplifiedCard)
            {
                this.RegisterPrePaymentSimplified(prePaymentParams, printDocument);
                return null;
            }

            return this.RegisterPrePaymentVIPAndPrepaid(prePaymentParams, serie.SerieType);
        }

        /// <summary>
        /// Issues the FCR for a VIP or prepaid card load. It selects FCR as the global document
        /// type, splits any fees out of the amount, checks the customer's fiscal data against the
        /// type's limit, and clears the card's temporary lines. It then writes an item-9015 line
        /// for the net amount, plus an optional fee line, and closes them through FECHA_CONTA_N.
        /// Finally it books bonus and fees on the VIP ledger, or credits the bonus for other cards.
        /// </summary>
        private DocumentHeaderBE RegisterPrePaymentVIPAndPrepaid(PrePaymentInfo prePaymentParams, SeriesDiscountType cardSerieType)
        {
            var targetDocType = this.CreateDocumentType(false);
            // The FCR id stays in GlobalSelectedDocumentTypeId after this method returns, so
            // anything that reads it later sees FCR until it is set again.
            GlobalVars.GlobalSelectedDocumentTypeId = targetDocType;
            var targetDocTypeBe = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == targetDocType);
            if (targetDocTypeBe == null)
            {
                throw new Exception(Language.Translate(5014));
            }

            var amountToRegister = prePaymentParams.Amount;

            // ProcessFees may lower amountToRegister and return a separate fee line. For example,
            // Amount 100 with fees 3 and 2, when FeesAmount.Total is 100, leaves 95 for the FCR
            // line and 5 on the fee line.
            var feesBody = this.ProcessFees(prePaymentParams, ref amountToRegister);

            // The limit is checked against the net amount after fees. When the limit is crossed
            // and the customer lacks full fiscal data, the method stops before anything is
            // written.
            if (amountToRegister > targetDocTypeBe.FullInfoLimit && !EntityValidator.CustomerMeetsFullFiscalDataRequirements(prePaymentParams.Customer))
            {
                throw new Exception(Language.Translate(43314));
            }

            var tableProvider = new SaleZoneAreaObjectProvider(this._currentDb);
            // The table is touched and the card's rows in TmpDocumentsTables are deleted, so the
            // close below works only with the lines built here.
            tableProvider.TouchTable(prePaymentParams.CardNumber);
            this._currentDb.ExecuteCommand("delete from TmpDocumentsTables where SaleZoneAreaObjectId = " + prePaymentParams.CardNumber.ToString() + ";");

            // Dynamically created item with the given price
            var documentItem = this.GetAdvancedItem();
            // All five price levels are set so that any price level read later gives the load
            // amount. The item object is changed in memory only and is not saved here.
            documentItem.RetailPrice1 = amountToRegister;
            documentItem.RetailPrice2 = amountToRegister;
            documentItem.RetailPrice3 = amountToRegister;
            documentItem.RetailPrice4 = amountToRegister;
            documentItem.RetailPrice5 = amountToRegister;

            var bodyBE = new DocumentBodyBE();
            bodyBE.Session = prePaymentParams.XConf.Session;
            bodyBE.Shift = prePaymentParams.XConf.Shift;
            bodyBE.SaleZoneAreaObjectId = prePaymentParams.CardNumber;
            bodyBE.IdShop = IniFile.TerminalConfiguration.IdShop;
            bodyBE.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
            bodyBE.SerieId = 1;// Default Serie
            bodyBE.Terminal = IniFile.Terminal;  // Each POS has a terminal number 
            bodyBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;  // Keeps track of documents on the POS screen 
            bodyBE.Number = 1;
            bodyBE.OrderNumber = prePaymentParams.XConf.OrderCounter;
            bodyBE.SessionDate = prePaymentParams.XConf.SessionDate;
            bodyBE.CreationUserId = prePaymentParams.EmployeeNumber;  // User who registered the record 
            bodyBE.CreationDate = prePaymentParams.XConf.SessionDate;
            bodyBE.SortNumber = 1;
            bodyBE.SortLevel = 1;  // FY Level
            bodyBE.EntityKeyId = "0";  // Customer Key
            bodyBE.ItemKeyId = documentItem.KeyId;
            bodyBE.ItemGroupId = documentItem.GroupId;
            bodyBE.ItemDescription = documentItem.Description;
            bodyBE.ItemType = documentItem.ItemType;
            bodyBE.Quantity = 1;
            bodyBE.RetailPrice = amountToRegister;
            bodyBE.TaxId = documentItem.Tax1;

            // TAXES
            var region = GlobalVars.GlobalXConfigBE.RegionId;
            if (prePaymentParams.Customer != null && prePaymentParams.Customer.RegionId > 0)
            {
                region = prePaymentParams.Customer.RegionId;
            }

            var provider = new TaxCodeProvider(this._currentDb);

            // Primary And Secondary Taxes
            var tax = provider.GetPrimaryTax(documentItem.Tax1, region);
            var tax2 = provider.GetSecondaryTax(documentItem.Tax1, region);

            // Item alternative tax
            if (prePaymentParams.Customer != null && prePaymentParams.Customer.RegionId <= 0)
            {
                var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(prePaymentParams.CardNumber, documentItem);
                if (alternativeTax != null)
                {
                    tax = alternativeTax;
                    tax2 = null;
                }
            }

            // With no primary tax, the line carries tax 0, so the whole amount becomes income.
            if (tax != null)
            {
                bodyBE.TaxId = tax.Id;
                bodyBE.TaxValue = tax.Tax;
                if (tax2 != null)
                {
                    bodyBE.SecondTaxId = tax2.Id;
                    bodyBE.SecondTaxValue = tax2.Tax;
                }
            }
            else
            {
                bodyBE.TaxId = 0;
                bodyBE.TaxValue = 0;
            }

            bodyBE.Discount = "0"; // List of stringified discounts values
            bodyBE.DiscountValue = 0;
            // Splits the tax-inclusive amount: income = amount / (1 + (tax1 + tax2) / 100), and
            // taxes are the rest. For example, 123 at 23% and 0% gives 100 income and 23 taxes;
            // 128 at 23% plus 5% gives 100 and 28.
            bodyBE.TotalIncome = amountToRegister / (1 + ((bodyBE.TaxValue + bodyBE.SecondTaxValue) / 100));
            bodyBE.TotalTaxes = amountToRegister - bodyBE.TotalIncome;
            bodyBE.TotalDiscounts = 0;
            bodyBE.Total = amountToRegister;
            bodyBE.PaymentType = (int)PaymentType.Cash;
            bodyBE.Deleted = false;
            bodyBE.Bar = IniFile.TerminalConfiguration.Bar;  // Logged in user bar (premises)
            bodyBE.Observation = "";
            bodyBE.IsOffer = OfferMethod.None; // Means this sale has no offers
            bodyBE.CurrencyId = (int)CurrencyType.Euro;
            bodyBE.CurrencyRate = 1;

            // Add body line on the temporary table
            var saleProvider = new SalesDocumentProvider(this._currentDb);
            // DocumentBodyInsert returns 0 on success, and any other value aborts with the
            // translated error. The line goes into the temporary body table, which the close below
            // turns into the FCR.
            if (saleProvider.DocumentBodyInsert(bodyBE, HoldTableManager.TemporaryBodyTableName) != 0)
            {
                throw new Exception(Language.Translate(14147));
            }

            // The fee line is inserted only when ProcessFees produced one, and it fails the same
            // way as the main line.
            if (feesBody != null && saleProvider.DocumentBodyInsert(feesBody, HoldTableManager.TemporaryBodyTableName) != 0)
            {
                throw new Exception(Language.Translate(14147));
            }

            // Register documents relationships that should appear on card extract.
            var laterNccReferences = new List<DocumentReferenceBE>();
            if (prePaymentParams.NccList != null)
            {
                // The shared dictionary is created on first use. It is keyed by body guid and
                // holds at most one reference per line.
                if (GlobalVars.GlobalDictionaryDocumentReferences == null)
                {
                    GlobalVars.GlobalDictionaryDocumentReferences = new Dictionary<Guid, DocumentReferenceBE>();
                }

                foreach (var ncc in prePaymentParams.NccList)
                {
                    // These references are what make the NCCs show on the card extract against
                    // this new FCR line. The invoice saves one reference per line, keyed by the
                    // line's Guid, so the references of further NCCs (a transfer that drained two
                    // FCRs) are saved once the FCR exists.
                    var reference = new DocumentReferenceBE
                    {
                        OriginDocumentGuid = ncc.DocumentGuid,
                        OriginBodyGuid = ncc.Guid,
                        Quantity = ncc.Quantity,
                        DestinationBodyGuid = bodyBE.Guid,
                        RelationType = DocumentRelationType.CreditNoteClosure
                    };
                    // Only the first NCC is keyed to this line's guid in the global dictionary.
                    // For example, with two NCCs the first is stored globally and the second waits
                    // in laterNccReferences until the FCR header is known.
                    if (GlobalVars.GlobalDictionaryDocumentReferences.ContainsKey(bodyBE.Guid))
                        laterNccReferences.Add(reference);
                    else
                        GlobalVars.GlobalDictionaryDocumentReferences.Add(bodyBE.Guid, reference);
                }
            }

            try
            {
                // Generate FCR
                var props = InvoicingHelper.GenerateBillingProperties(
                         prePaymentParams.CardNumber,
                         prePaymentParams.EmployeeNumber,
                         prePaymentParams.PaymentType,
                         prePaymentParams.FromExternalDevice,
                         IniFile.Terminal,
                         1,
                         prePaymentParams.InvoicePaymentDetailsList,
                         true,
                         false,
                         false,
                         0, 0, 0,
                         prePaymentParams.Customer,
                         ItemsSelectionWT.GetInstance().GetTotalValue(),
                         prePaymentParams.CashierAccount,
                         null,
                         null,
                         null,
                         null,
                         true,
                         true
                     );
                // Closes the card's temporary lines into the FCR and fills
                // props.OutputBoardInvoiceDetails.
                ItemsSelectionWT.GetInstance().FECHA_CONTA_N(props);

                // The header can be null. In that case the queued NCC references are not saved,
                // the ledger rows below get document fields of 0, and the method returns null.
                var registeredDocument = props.OutputBoardInvoiceDetails?.InvoiceHeader;
                if (registeredDocument != null && laterNccReferences.Count > 0)
                {
                    var documentReferenceProvider = new DocumentReferenceProvider(this._currentDb);
                    foreach (var reference in laterNccReferences)
                    {
                        // Each queued reference now points at the new FCR header before it is
                        // saved.
                        reference.DestinationDocumentGuid = registeredDocument.Guid;
                        documentReferenceProvider.Save(reference, true);
                    }
                }
                // Set the board back to cashier table
                tableProvider.TouchTable(prePaymentParams.CardNumber);
                // Puts the card back into the Activated status, so it can be loaded or used again.
                tableProvider.UpdateStatus(prePaymentParams.CardNumber, (int)BoardStatus.Activated);

                // With no positive bonus and no positive fee line, nothing is booked on the ledger
                // and the FCR header is returned directly.
                if (prePaymentParams.Bonus <= 0 && ((feesBody is null) || feesBody.TotalAmount <= 0))
                {
                    return registeredDocument;
                }

                // These stay 0 when no header came back, so the ledger rows below then point at no
                // document.
                var documentTypeId = 0;
                var serieId = 0;
                var documentNumber = 0;

                if (registeredDocument != null)
                {
                    documentTypeId = registeredDocument.DocumentTypeId;
                    serieId = registeredDocument.SerieId;
                    documentNumber = registeredDocument.Number;
                }

                // Para cartões VIP, o valor que registamos na conta corrente é composto pelo bonus subtraido do valor de possiveis taxas, que talvez sejam cobradas sobre o plafond.
                if (cardSerieType == SeriesDiscountType.VIPCard)
                {
                    // VIP ledger amount: bonus minus fees, where a negative bonus counts as 0 and
                    // negative fees are forced to 0 and logged. For example, bonus 10 and fees 3
                    // give a credit of 7; bonus 2 and fees 5 give a debit of 3; bonus -1 and fees
                    // 4 give a debit of 4.
                    var feesAmount = feesBody?.TotalAmount ?? 0;
                    if (feesAmount < 0)
                    {
                        feesAmount = 0;
                        Log.Write("PrePayment: The fees amount is negative, this should not happen.");
                    }

                    var differenceToRegister = 0M;
                    if (prePaymentParams.Bonus < 0)
                    {
                        differenceToRegister = -feesAmount;
                    }
                    else
                    {
                        differenceToRegister = prePaymentParams.Bonus - feesAmount;
                    }

                    if (differenceToRegister > 0)
                    {
                        this.RegisterCredit(prePaymentParams.CardNumber, prePaymentParams.XConf.SessionDate, prePaymentParams.Description, differenceToRegister,
                            documentTypeId,
                            serieId,
                            documentNumber);
                    }
                    else if (differenceToRegister < 0)
                    {
                        this.RegisterDebit(prePaymentParams.CardNumber, prePaymentParams.XConf.SessionDate, prePaymentParams.Description, Math.Abs(differenceToRegister),
                            documentTypeId,
                            serieId,
                            documentNumber);
                    }
                }
                // Para todos os restante tipos de cartões a bonificação é creditada independentemente das taxas registadas.
                else if (prePaymentParams.Bonus > 0)
                {
                    // RegisterCredit finds the entity by CustomerCardNumber and throws when there
                    // is none. For such a card, the exception comes after the FCR has already been
                    // issued, and the catch below rethrows it.
                    this.RegisterCredit(prePaymentParams.CardNumber, prePaymentParams.XConf.SessionDate, prePaymentParams.Description, prePaymentParams.Bonus,
                        documentTypeId,
                        serieId,
                        documentNumber);
                }

                return registeredDocument;
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown. Whatever the close already stored stays in
                // place.
                Log.Write(exception);
                throw;
            }
        }

        /// <summary>
        /// Separates payment fees from a load. Only an active fee configuration with at least one
        /// positive fee amount is considered, and only when chargeAmount equals FeesAmount.Total
        /// exactly. Then both fee amounts are subtracted from chargeAmount and a fee line is built
        /// for the card. When the totals differ, both values are logged, chargeAmount is left
        /// unchanged and null is returned.
        /// </summary>
        private DocumentBodyBE? ProcessFees(PrePaymentInfo prePaymentParams, ref decimal chargeAmount)
        {
            DocumentBodyBE? feesBody = null;
            if (prePaymentParams.PaymentFeeConfig?.IsActive() is true &&
                (prePaymentParams.FeesAmount?.TorleDorFeeAmount > 0 || prePaymentParams.FeesAmount?.LocalFeeAmount > 0))
            {
                // Get Total amount of fees, this can be TorleDor fees, local fees or combination of both.
                var feesAmount = prePaymentParams.FeesAmount.TorleDorFeeAmount + prePaymentParams.FeesAmount.LocalFeeAmount;
                if (chargeAmount != prePaymentParams.FeesAmount.Total)
                {
                    Log.Write("ProcessFees: prePaymentParams.FeesAmount.Total is not equal to the Prepayment.Amount.");
                    Log.Write($"{nameof(ProcessFees)}: prePaymentParams.FeesAmount.Total={prePaymentParams.FeesAmount.Total}, chargeAmount={chargeAmount}");
                }
                else
                {
                    // The charge amount mus be the total of the consumption
                    chargeAmount -= feesAmount;
                    // The fee line uses the local fee product SKU when local fees are configured,
                    // otherwise the SKU of the other fee configuration.
                    feesBody = XDOperations.ITEM_EXTERNAL(this._currentDb, prePaymentParams.CardNumber, prePaymentParams.EmployeeNumber,
                        prePaymentParams.PaymentFeeConfig.LocalFees?.ProductSku ?? prePaymentParams.PaymentFeeConfig.TorleDorFees.ProductSku,
                        false, feesAmount, true);
                }
            }
            return feesBody;
        }

        // no fiscal document issued
        private void RegisterPrePaymentSimplified(PrePaymentInfo prePaymentParams, bool printDocument)
        {
            // Applies the advance payment as a non-fiscal body entry, using payment type id 1 when
            // none was given. It then records a cashier movement that adds the same amount. Shift
            // and session date come from a freshly loaded configuration, not from
            // prePaymentParams.XConf.
            new DocumentBodyBO(this._currentDb).ApplyNonFiscalAdvancedPayment(prePaymentParams.CardNumber, prePaymentParams.Amount, prePaymentParams.PaymentType == null ? (int)PaymentType.Cash : prePaymentParams.PaymentType.Id, prePaymentParams.EmployeeNumber);

            var cashierAccount = prePaymentParams.CashierAccount;
            var xConf = new XConfigMemoryHelper(this._currentDb).Get(IniFile.ConfigID);
            var sessionInitiatorFactory = new CashierSessionInitiatorFactory(new CashierOpeningRequester(), this._currentDb);

            var accountMovement = new CashierManualMovementOperation(CashierMovementType.Add)
            {
                BusinessAccount = cashierAccount,
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider(this._currentDb).Get(IniFile.Terminal),
                Shift = xConf.Shift,
                Amount = prePaymentParams.Amount,
                ApplicationSessionDate = xConf.SessionDate,
                PaymentType = prePaymentParams.PaymentType,
                Comments = "Pre-Pagamento"
            };

            // The session initiator is built for the cashier account's CashierControl; a null
            // account passes null. Password prompts go through the UI requester.
            var operation = new CashierManualMovementOperator(sessionInitiatorFactory.Create(cashierAccount?.CashierControl), this._currentDb)
            {
                BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester()
            };

            var functionResponse = operation.SaveBusinessAccountFlowOperation(accountMovement);

            // Only a response that exists and reports failure throws. The advance payment applied
            // above is not undone.
            if (functionResponse != null && !functionResponse.Success)
            {
                throw new Exception(functionResponse.GetErrorMessage());
            }

            // Prints the first principal result of the movement as a cashier document.
            if (printDocument)
            {
                XCPrintSystem.PrintFunctionCAIXA(functionResponse.PrincipalOperationResult.FirstOrDefault());
            }

        }

        /// <summary>
        /// Records a consumption on a card. VIP cards go through RegisterConsumptionVIP and return
        /// null; prepaid cards return the NCC lines that were created. A missing series, a
        /// simplified prepaid series, or any other type throws the same translated message.
        /// </summary>
        public List<DocumentBodyBE> RegisterConsumption(XConfigBE xconf, int userId, int cardNumber, decimal consumption, bool fromExternalDevice)
        {
            List<DocumentBodyBE> listNCC = null;
            var tableBo = new TableManager(this._currentDb);
            var serie = tableBo.GetSeriesDiscountForTable(cardNumber);
            if (serie == null || (serie.PrepaidCards && serie.SerieType == SeriesDiscountType.PrepaidSimplifiedCard))
            {
                throw new Exception(Language.Translate(43318));
            }

            if (serie.SerieType == SeriesDiscountType.VIPCard)
            {
                this.RegisterConsumptionVIP(xconf, userId, cardNumber, consumption, fromExternalDevice);
            }
            else if (serie.SerieType == SeriesDiscountType.PrePaidCard)
            {
                listNCC = this.RegisterConsumptionPrepaid(xconf, userId, cardNumber, consumption, fromExternalDevice);
            }
            else
            {
                throw new Exception(Language.Translate(43318));
            }

            return listNCC;
        }

        /// <summary>
        /// Spends consumption on the card's open FCRs in id order. Each drained part gets its own
        /// NCC, and each FCR's due value is written back. Afterwards the card's open lines are
        /// closed with FECHA_CONTA_N under FCN, which this method selects first. For example, FCRs
        /// with 30 and 50 due and a consumption of 45 produce an NCC of 30, leaving that FCR at 0,
        /// and an NCC of 15, leaving 35.
        /// </summary>
        public List<DocumentBodyBE> RegisterConsumptionPrepaid(XConfigBE xconf, int userId, int cardNumber, decimal consumption, bool fromExternalDevice)
        {
            var listNCC = new List<DocumentBodyBE>();
            var proDocHeader = new DocumentHeaderProvider(this._currentDb);

            GlobalVars.GlobalSelectedDocumentTypeId = this.CreateDocumentType(true);

            var user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == userId);
            PaymentTypeBE paymentType = null;

            var listFCR = this.GetAvailablePrepaidFCR(cardNumber);
            var totalFcr = listFCR.Sum(o => o.DueValue);
            // Fails before anything is written when the card has no open FCR or the open due
            // values do not cover the consumption.
            if (listFCR == null || listFCR.Count <= 0 || totalFcr < consumption)
            {
                throw new Exception(Language.Translate(43320));
            }

            // The customer comes from the first open FCR; when it is not cached, the entity with
            // key "0" is used.
            var entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == listFCR[0].EntityKeyId);
            if (entity == null)
            {
                entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == "0");
            }

            for (int i = 0; i < listFCR.Count; ++i)
            {
                // The header is read again by number, serie and type so the due value used is the
                // current stored one.
                var doc = proDocHeader.Get(listFCR[i].Number, listFCR[i].SerieId, listFCR[i].DocumentTypeId, HoldTableManager.DocumentHeadersTableName);

                var paymentTypeLocal = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == doc.PaymentType);
                if (paymentTypeLocal == null)
                {
                    // When the FCR's payment type is unknown, the first payment type that sends to
                    // the checking account is used. The last value chosen is also the one used by
                    // the final close.
                    paymentTypeLocal = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.SendToCheckingAccount);
                }

                paymentType = paymentTypeLocal;
                decimal consumptionRegistered;
                // The due value is rounded to 6 decimals for the comparison. A due value equal to
                // the consumption takes this branch, which sets consumption to exactly 0 and ends
                // the loop.
                if (Math.Round(doc.DueValue, 6) >= consumption)
                {
                    doc.DueValue -= consumption;
                    consumptionRegistered = consumption;
                    consumption = 0;
                }
                else
                {
                    consumptionRegistered = doc.DueValue;
                    consumption -= doc.DueValue;
                    doc.DueValue = 0;
                }

                // GenerateNCC either returns the NCC line or throws. If it throws, FCRs already
                // processed in earlier iterations keep their lowered due values.
                var closureBody = this.GenerateNCC(xconf, user, doc, cardNumber, consumptionRegistered, fromExternalDevice);

                if (closureBody != null) listNCC.Add(closureBody);

                var docHeaderBo = new DocumentHeaderBO(this._currentDb);

                docHeaderBo.DbUpdate(doc, HoldTableManager.DocumentHeadersTableName);

                // Only the first branch sets consumption to exactly 0, so the loop stops only once
                // an FCR has covered the rest.
                if (consumption == 0)
                {
                    break;
                }
            }

            try
            {
                // The customer is set before the close so that the closing document carries this
                // entity.
                MainWindow.SetCustomer(entity, this._currentDb);
                ItemsSelectionWT.GetInstance().FECHA_CONTA_N(cardNumber, GlobalVars.GlobalEmployeeNumber, paymentType, fromExternalDevice, IniFile.Terminal, 1, null, true, true, entity, null);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return listNCC;
        }

        /// <summary>
        /// VIP version of consumption. FCRs are searched by the card's entity key, so loads made on
        /// any card of that entity count. There is no balance check up front. Whatever the FCRs do
        /// not cover becomes a percentage discount on the open bill plus a ledger debit. For
        /// example, a consumption of 80 with 50 due in FCRs leaves 30: that is a discount of 37.5%
        /// and a debit of 30 described as "Consumo Bonus".
        /// </summary>
        public void RegisterConsumptionVIP(XConfigBE xconf, int userId, int cardNumber, decimal consumption, bool fromExternalDevice)
        {
            var proDocHeader = new DocumentHeaderProvider(this._currentDb);

            // The full consumption is kept so the leftover can be expressed as a percentage of it.
            var originalConsuption = consumption;

            GlobalVars.GlobalSelectedDocumentTypeId = this.CreateDocumentType(true);

            var entityBe = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.CustomerCardNumber == cardNumber);
            if (entityBe == null)
            {
                throw new Exception(Language.Translate(43321));
            }

            var user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == userId);
            // Every NCC here and the final close use the first payment type that sends to the
            // checking account, whatever the FCRs were paid with.
            var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.SendToCheckingAccount);

            var listFCR = this.GetAvailableVIPFCR(entityBe.KeyId);
            for (int i = 0; i < listFCR.Count; ++i)
            {
                var doc = proDocHeader.Get(listFCR[i].Number, listFCR[i].SerieId, listFCR[i].DocumentTypeId, HoldTableManager.DocumentHeadersTableName);

                decimal consumptionRegistered;
                if (Math.Round(doc.DueValue, 6) >= consumption)
                {
                    doc.DueValue -= consumption;
                    consumptionRegistered = consumption;
                    consumption = 0;
                }
                else
                {
                    consumptionRegistered = doc.DueValue;
                    consumption -= doc.DueValue;
                    doc.DueValue = 0;
                }

                // The NCC line is not collected here, unlike in the prepaid path.
                this.GenerateNCC(xconf, user, doc, cardNumber, consumptionRegistered, fromExternalDevice);

                var docHeaderBo = new DocumentHeaderBO(this._currentDb);

                docHeaderBo.DbUpdate(doc, HoldTableManager.DocumentHeadersTableName);

                if (consumption == 0)
                {
                    break;
                }
            }

            try
            {
                MainWindow.SetCustomer(entityBe, this._currentDb);
                if (consumption > 0)
                {
                    // Desconto
                    decimal discount = 0;
                    // The leftover is rounded to 2 decimals away from zero before the comparison.
                    // With no open FCR the leftover equals the original amount, so the discount is
                    // 100%.
                    if (Math.Round(consumption, 2, MidpointRounding.AwayFromZero) >= originalConsuption)
                    {
                        discount = 100;
                    }
                    else
                    {
                        discount = (consumption * 100) / originalConsuption;
                        discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
                    }

                    ItemsSelectionWT.GetInstance().DESCONTOVP(cardNumber, GlobalVars.GlobalEmployeeNumber, discount);
                    this.RegisterDebit(cardNumber, Function.GetSessionDateTime(xconf), "Consumo Bonus", consumption);
                }

                ItemsSelectionWT.GetInstance().FECHA_CONTA_N(cardNumber, GlobalVars.GlobalEmployeeNumber, paymentType, fromExternalDevice, IniFile.Terminal, 1, null, true, true, entityBe, null);

            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            // The entity is signalled as updated after the close, so listeners pick up its new
            // balance.
            DataOperationsManager.OnUpdate(entityBe);
        }

        /// <summary>
        /// A debit that is linked to no document: document type, serie and number are all 0.
        /// </summary>
        public void RegisterDebit(int cardNumber, DateTime creationDate, string description, decimal amount)
        {
            this.RegisterDebit(cardNumber, creationDate, description, amount, 0, 0, 0);
        }

        /// <summary>
        /// Writes a D row to the card entity's ledger and lowers the entity's Balance. The entity
        /// lookup uses SingleOrDefault, so two entities sharing the card number throw, and no
        /// entity throws the translated message. The row's Total is rounded to 2 decimals away from
        /// zero, but Balance is lowered by the unrounded amount: 12.345 is booked as 12.35 while
        /// Balance drops by 12.345.
        /// </summary>
        public void RegisterDebit(int cardNumber, DateTime creationDate, string description, decimal amount, int documentTypeId, int serieId, int number)
        {
            var entityBe = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.CustomerCardNumber == cardNumber);
            if (entityBe == null)
            {
                throw new Exception(Language.Translate(43321));
            }

            var checkingAccountCustomersBe = new CheckingAccountCustomersBE();
            checkingAccountCustomersBe.CustomerKeyId = entityBe.KeyId;
            checkingAccountCustomersBe.CustomerName = entityBe.Name;
            // On a terminal with a bar, the description is prefixed, so bar 2 and "X" give
            // "[BAR:2]X".
            if (IniFile.TerminalConfiguration.Bar > 0)
            {
                checkingAccountCustomersBe.Description = "[BAR:" + IniFile.TerminalConfiguration.Bar.ToString() + "]" + description;
            }
            else
            {
                checkingAccountCustomersBe.Description = description;
            }
            // The next number is the highest InternalNumber plus 1; ifnull makes the first row 1.
            var dataRow = this._currentDb.GetDataRow("Select ifnull(max(InternalNumber), 0) + 1 from checkingAccountCustomers;");
            if (dataRow[0] != null)
            {
                // DocNumber takes the same value as InternalNumber unless a document number above
                // 0 is given below.
                checkingAccountCustomersBe.DocNumber = Convert.ToInt32(dataRow[0].ToString());
                checkingAccountCustomersBe.InternalNumber = Convert.ToInt32(dataRow[0].ToString());
            }
            checkingAccountCustomersBe.ExpirationDate = creationDate;
            checkingAccountCustomersBe.RegisterDate = creationDate;
            checkingAccountCustomersBe.Type = "D";
            checkingAccountCustomersBe.Total = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
            checkingAccountCustomersBe.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            checkingAccountCustomersBe.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            checkingAccountCustomersBe.SerieId = serieId;
            checkingAccountCustomersBe.DocumentTypeId = documentTypeId;
            if (number > 0)
            {
                checkingAccountCustomersBe.DocNumber = number;
            }
            new CheckingAccountCustomerProvider(this._currentDb).Save(checkingAccountCustomersBe, true);

            entityBe.Balance = entityBe.Balance - amount;
            var entityProvider = new EntityProvider(this._currentDb);
            entityProvider.UpdateEntityBalance(entityBe);
            DataOperationsManager.OnUpdate(entityBe);
        }

        public void RegisterCredit(int cardNumber, DateTime creationDate, string description, decimal amount)
        {
            this.RegisterCredit(cardNumber, creationDate, description, amount, 0, 0, 0);
        }

        /// <summary>
        /// Writes a C row and raises Balance by the unrounded amount. Unlike RegisterDebit, it
        /// takes the first entity with the card number, and DocNumber is always the given number,
        /// so credits with no document carry DocNumber 0.
        /// </summary>
        public void RegisterCredit(int cardNumber, DateTime creationDate, string description, decimal amount, int documentTypeId, int serieId, int number)
        {
            var entityBe = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber == cardNumber);
            if (entityBe == null)
            {
                throw new Exception(Language.Translate(43321));
            }

            var checkingAccountCustomersBe = new CheckingAccountCustomersBE();
            checkingAccountCustomersBe.CustomerKeyId = entityBe.KeyId;
            checkingAccountCustomersBe.CustomerName = entityBe.Name;
            if (IniFile.TerminalConfiguration.Bar > 0)
            {
                checkingAccountCustomersBe.Description = "[BAR:" + IniFile.TerminalConfiguration.Bar.ToString() + "]" + description;
            }
            else
            {
                checkingAccountCustomersBe.Description = description;
            }
            var dataRow = this._currentDb.GetDataRow("Select ifnull(max(InternalNumber), 0) + 1 from checkingAccountCustomers;");
            if (dataRow[0] != null)
            {
                checkingAccountCustomersBe.InternalNumber = Convert.ToInt32(dataRow[0].ToString());
            }
            checkingAccountCustomersBe.ExpirationDate = creationDate;
            checkingAccountCustomersBe.RegisterDate = creationDate;
            checkingAccountCustomersBe.Type = "C";
            checkingAccountCustomersBe.Total = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
            checkingAccountCustomersBe.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            checkingAccountCustomersBe.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            checkingAccountCustomersBe.SerieId = serieId;
            checkingAccountCustomersBe.DocumentTypeId = documentTypeId;
            checkingAccountCustomersBe.DocNumber = number;
            new CheckingAccountCustomerProvider(this._currentDb).Save(checkingAccountCustomersBe, true);

            entityBe.Balance = entityBe.Balance + amount;
            var entityProvider = new EntityProvider(this._currentDb);
            entityProvider.UpdateEntityBalance(entityBe);
            DataOperationsManager.OnUpdate(entityBe);
        }

        /// <summary>
        /// Open FCRs of one card, in id order; this is the order in which consumption drains them.
        /// The card number is formatted into the SQL as an integer.
        /// </summary>
        public List<DocumentHeaderBE> GetAvailablePrepaidFCR(int boardNumber)
        {
            var query = @"
                select
                    documenttypeid,
                    serieid,
                    number,
                    duevalue as duevalue
                    from documentsheaders
                    where
                        duevalue > 0 and
                        documentkeyid = 'FCR' and
                        salezoneareaobjectid = {0}
                    order by id;
            ";

            return this.GetAvailableFCR(string.Format(query, boardNumber));
        }

        /// <summary>
        /// Open FCRs of one entity across all its cards, in id order. Quotes are doubled so the key
        /// stays inside its literal.
        /// </summary>
        public List<DocumentHeaderBE> GetAvailableVIPFCR(string keyId)
        {
            var query = @"
                select
                    documenttypeid,
                    serieid,
                    number,
                    DueValue
                    from DocumentsHeaders
                    where
                        DocumentKeyId = 'FCR' and
                        DueValue > 0 and 
                        EntityKeyId = '{0}'
                    order by
                        id
            ";

            return this.GetAvailableFCR(string.Format(query, keyId?.Replace("'", "''")));
        }

        /// <summary>
        /// Runs a query that must return Number, SerieId and DocumentTypeId, and loads each full
        /// header from the document headers table. Headers that cannot be loaded are skipped. A
        /// failed query is logged and gives an empty list. The result is never null, so an empty
        /// list can mean either no open FCR or an error.
        /// </summary>
        private List<DocumentHeaderBE> GetAvailableFCR(string sqlCommandText)
        {
            DataTable dt;
            var proDocHeader = new DocumentHeaderProvider(this._currentDb);
            try
            {
                dt = this._currentDb.GetDataTable(sqlCommandText);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                dt = null;
            }

            var resultList = new List<DocumentHeaderBE>();
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    var doc = proDocHeader.Get(Convert.ToInt32(dt.Rows[i]["Number"].ToString()), Convert.ToInt32(dt.Rows[i]["SerieId"].ToString()), Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString()), HoldTableManager.DocumentHeadersTableName);
                    if (doc != null)
                    {
                        resultList.Add(doc);
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Issues one NCC for the given amount against refDoc. It uses a single item-9015 line, the
        /// NCC type, and a serie chosen for currentUser. The header number comes from the NCC
        /// counter, and the signature is chained from the counter's previous hash. After the header
        /// is inserted, the counter keeps the new hash, the line is stored, and a
        /// DocumentsRelations row links the NCC to refDoc. Any failure inside the try unlocks the
        /// counter and rethrows. It returns the line.
        /// </summary>
        public DocumentBodyBE GenerateNCC(XConfigBE xconf, UserBE currentUser, DocumentHeaderBE refDoc, int cardNumber, decimal amount, bool fromExternalDevice)
        {
            // The customer must resolve. A null customer fails when its fields are copied inside
            // the try, which still unlocks the counter.
            var customer = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.KeyId == refDoc.EntityKeyId);

            var paymentType = GlobalVars.GlobalListPaymentType.SingleOrDefault(o => o.Id == refDoc.PaymentType);
            if (paymentType == null)
            {
                // Falls back to the first payment type in the list when the FCR's type is not
                // cached.
                paymentType = GlobalVars.GlobalListPaymentType[0];
            }

            if (paymentType == null)
            {
                throw new Exception(Language.Translate(43322));
            }


            // The NCC type must already be in the cache, matched by exact key. CreateDocumentType
            // is what puts it there.
            var xDocType = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.KeyId == "NCC");
            if (xDocType == null)
                throw new Exception("Missing NCC document");

            var documentTypeId = xDocType.Id;
            // The serie is chosen for the NCC type and the user, with no board.
            var xDocSerie = DocumentSeriesSelector.SelectEntity(documentTypeId, currentUser, null);

            if (xDocSerie == null)
                throw new Exception("Missing NCC document serie");

            var serieId = xDocSerie.Id;

            var docHeaderBE = new DocumentHeaderBE();

            // Dynamically created item with the given price
            var closureItem = this.GetAdvancedItem();
            closureItem.RetailPrice1 = amount;
            closureItem.RetailPrice2 = amount;
            closureItem.RetailPrice3 = amount;
            closureItem.RetailPrice4 = amount;
            closureItem.RetailPrice5 = amount;

            var docBodyBE = new DocumentBodyBE();
            // The line shares the guid of the header created just above, so both belong to the
            // same document.
            docBodyBE.DocumentGuid = docHeaderBE.Guid;
            docBodyBE.DocumentTypeId = documentTypeId;
            docBodyBE.Session = xconf.Session;
            docBodyBE.Shift = xconf.Shift;
            docBodyBE.SaleZoneAreaObjectId = cardNumber;
            docBodyBE.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
            docBodyBE.IdShop = IniFile.TerminalConfiguration.IdShop;
            // The FCR's serie is only provisional here; it is replaced with the NCC header's serie
            // before the line is inserted.
            docBodyBE.SerieId = refDoc.SerieId;
            docBodyBE.Terminal = IniFile.Terminal;  // Each POS has a terminal number 
            docBodyBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;  // Keeps track of documents on the POS screen 
            // This number is a placeholder until the counter's number is copied onto the line
            // after the header insert.
            docBodyBE.Number = 1;
            docBodyBE.OrderNumber = xconf.OrderCounter;
            docBodyBE.SessionDate = xconf.SessionDate;
            docBodyBE.CreationUserId = GlobalVars.GlobalEmployeeNumber;  // User who registered the record 
            docBodyBE.CreationDate = Function.GetSessionDateTime(xconf);
            docBodyBE.ClosedDate = Function.GetSessionDateTime(xconf);
            docBodyBE.SortNumber = 1;
            docBodyBE.SortLevel = 1;  // FY Level
            docBodyBE.EntityKeyId = refDoc.EntityKeyId;  // Customer Key
            docBodyBE.ItemKeyId = closureItem.KeyId;
            docBodyBE.ItemGroupId = closureItem.GroupId;
            docBodyBE.ItemDescription = closureItem.Description;
            docBodyBE.ItemType = closureItem.ItemType;
            docBodyBE.Quantity = 1;
            docBodyBE.RetailPrice = amount;

            // TAXES
            var region = GlobalVars.GlobalXConfigBE.RegionId;
            if (customer != null && customer.RegionId > 0)
            {
                region = customer.RegionId;
            }

            var provider = new TaxCodeProvider(this._currentDb);

            // Primary And Secondary Taxes
            var tax = provider.GetPrimaryTax(closureItem.Tax1, region);
            var tax2 = provider.GetSecondaryTax(closureItem.Tax1, region);

            // Unlike the prepayment line, a missing secondary tax is cleared explicitly to 0 here.
            if (tax != null)
            {
                docBodyBE.TaxId = tax.Id;
                docBodyBE.TaxValue = tax.Tax;
                if (tax2 != null)
                {
                    docBodyBE.SecondTaxId = tax2.Id;
                    docBodyBE.SecondTaxValue = tax2.Tax;
                }
                else
                {
                    docBodyBE.SecondTaxId = 0;
                    docBodyBE.SecondTaxValue = 0;
                }
            }
            else
            {
                docBodyBE.TaxId = 0;
                docBodyBE.TaxValue = 0;
            }

            docBodyBE.Discount = "0"; // List of stringified discounts values
            docBodyBE.DiscountValue = 0;
            // The same tax-inclusive split as the load line. For example, 20 at 23% gives about
            // 16.26 income and 3.74 taxes, before CalculateBody recomputes the line.
            docBodyBE.TotalIncome = amount / (1 + ((docBodyBE.TaxValue + docBodyBE.SecondTaxValue) / 100));
            docBodyBE.TotalTaxes = amount - docBodyBE.TotalIncome;
            docBodyBE.TotalDiscounts = 0;
            docBodyBE.Total = amount;
            docBodyBE.PaymentType = (int)PaymentType.Cash;
            docBodyBE.Deleted = false;
            docBodyBE.Bar = IniFile.TerminalConfiguration.Bar;  // Logged in user bar (premises)
            docBodyBE.Observation = "";
            docBodyBE.IsOffer = OfferMethod.None; // Means this sale has no offers

            // Both line and header use the current global currency and its euro rate, not the
            // FCR's currency.
            decimal currencyRateValue = 1;
            currencyRateValue = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            docBodyBE.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            docBodyBE.CurrencyRate = currencyRateValue;

            var body = new DocumentBodyBO(this._currentDb);
            // CalculateBody recomputes the line's totals, and the header then copies income and
            // taxes from the recomputed line.
            body.CalculateBody(docBodyBE, true);

            docHeaderBE.HoldingTaxValue = 0;
            docHeaderBE.TotalHoldingTaxes = 0;
            docHeaderBE.TotalIncome = docBodyBE.TotalIncome;
            docHeaderBE.TotalTaxes = docBodyBE.TotalTaxes;
            docHeaderBE.TotalDiscounts = 0;
            docHeaderBE.Total = amount;
            // Keeps only the current time of day: formatting to HH:mm:ss and parsing back gives
            // today's date with whole seconds.
            docHeaderBE.OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
            docHeaderBE.CreationDate = Function.GetSessionDateTime(xconf);
            docHeaderBE.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            docHeaderBE.CurrencyRate = currencyRateValue;

            var provLockCounter = new DocumentCounterProvider(this._currentDb);
            var proDocHeader = new DocumentHeaderBO(this._currentDb);
            // Header totals are calculated from the single line before any counter is taken.
            proDocHeader.CalculateHeader(docHeaderBE, new List<DocumentBodyBE>() { docBodyBE }, false);
            try
            {
                // Takes the next number and the previous signature hash for the NCC type and
                // serie. From here on, the catch releases the counter on any failure.
                var counterBe = provLockCounter.GetDocumentCounter(documentTypeId, serieId, xconf);
                docHeaderBE.Number = counterBe.Counter;
                docHeaderBE.DocumentTypeId = documentTypeId;
                docHeaderBE.SerieId = serieId;
                proDocHeader.ValidateDocumentSerieId(counterBe, docHeaderBE, null, null);
                docHeaderBE.DocumentSeriesId = counterBe.DocumentSeriesId;
                // The hash gets the type key and the serie id, except for Angola, where it gets
                // the invoice type and key plus serie. For example, key NCC and serie 4 give
                // "NCC4".
                string invoiceType = xDocType.KeyId;
                string serieIdToso = serieId.ToString();
                if (SolroMex.ClientCountryCode == (int)CountryCode.Angola)
                {
                    invoiceType = xDocType.InvoiceType;
                    serieIdToso = xDocType.KeyId + serieId.ToString();
                }
                // The counter's last hash goes into this document's hash. After a successful
                // insert the counter stores this hash, so the next document of the series chains
                // to this one.
                docHeaderBE.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(docHeaderBE.CreationDate, docHeaderBE.OsDate, docHeaderBE.Number, docHeaderBE.Total,
                                                                                        counterBe.SignatureHashPT, invoiceType, serieIdToso, 0.52931M);
                docHeaderBE.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();

                docHeaderBE.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(docHeaderBE.SignatureHashPT);
                docHeaderBE.InvoiceType = xDocType.InvoiceType;
                docHeaderBE.DocumentKeyId = xDocType.KeyId;
                docHeaderBE.CashierFlow = xDocType.CashierFlow;
                docHeaderBE.Terminal = IniFile.Terminal;  // Each POS has a terminal number 
                docHeaderBE.Session = xconf.Session;
                docHeaderBE.Shift = xconf.Shift;
                docHeaderBE.SaleZoneAreaObjectId = cardNumber;
                docHeaderBE.IdShop = IniFile.TerminalConfiguration.IdShop;
                docHeaderBE.NumberPersons = 1;
                docHeaderBE.DocumentTypeDescriptionHolder = counterBe.DocumentDescriptionHolder;
                // This overwrites the key set a few lines above; the counter's short description
                // is the value that gets stored.
                docHeaderBE.DocumentKeyId = counterBe.DocumentShortDescriptionHolder;
                // The due date is never earlier than the creation date.
                docHeaderBE.DueDate = (GlobalVars.DueDateInvoice < docHeaderBE.CreationDate) ? docHeaderBE.CreationDate : GlobalVars.DueDateInvoice;
                docHeaderBE.LoadPlaceDate = GlobalVars.GetLoadPlaceDate(docHeaderBE.CreationDate);
                docHeaderBE.UnloadPlaceDate = GlobalVars.GetUnloadPlaceDate(docHeaderBE.CreationDate, docHeaderBE.LoadPlaceDate);
                docHeaderBE.LoadPlaceDescription = GlobalVars.LoadPlaceDescription;
                docHeaderBE.CarrierDescription = GlobalVars.CarrierDescription;
                docHeaderBE.UnloadPlaceDescription = GlobalVars.UnloadPlaceDescription;
                docHeaderBE.CreationUserId = currentUser.Id;  // User who registered the record 
                docHeaderBE.CloseUserId = currentUser.Id;  // User who closed the bill 
                docHeaderBE.CloseDate = docHeaderBE.CreationDate;
                docHeaderBE.EntityKeyId = customer.KeyId;  // Customer Key
                docHeaderBE.EntityDescription = customer.Name;  // Customer name
                docHeaderBE.EntityAddress = customer.Address;  // Customer address
                docHeaderBE.EntityPostalCode = customer.PostalCode;  // Customer postal code
                docHeaderBE.EntityCity = customer.City;  // Customer city 
                docHeaderBE.EntityState = customer.State;  // Customer province
                docHeaderBE.EntityVat = customer.Vat;  // Customer tax number
                docHeaderBE.EntityCountry = customer.Country;  // Customer Country
                docHeaderBE.Discount = "0";// List of string discounts
                docHeaderBE.RoundValue = 0;
                docHeaderBE.TotalCustomers = 1;
                docHeaderBE.PaymentType = paymentType.Id;
                docHeaderBE.PaymentTypeEntity = paymentType;
                // PaidAmount equals Total, because holding taxes were set to 0 above.
                docHeaderBE.PaidAmount = docHeaderBE.Total - docHeaderBE.TotalHoldingTaxes;
                docHeaderBE.DocumentCopy = false;
                docHeaderBE.Deleted = false;
                docHeaderBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;  // Keeps track of documents on the POS screen 
                // Tax region is the customer's region when positive, otherwise the
                // configuration's.
                docHeaderBE.TaxRegionId = customer.RegionId > 0 ? customer.RegionId : xconf.RegionId;
                docHeaderBE.SubTotalReference = "";
                docHeaderBE.Obs = "";
                // An NCC is issued with nothing due, so consumption never draws from it.
                docHeaderBE.DueValue = 0.0M;
                docHeaderBE.ClientVat = SolroMex.ClientVat;
                // The checksum is SHA-256 over the UTF-8 text of type id, number, serie id and
                // client VAT joined with no separator. For example, type 7, number 12 and serie 1
                // give "7121" followed by the VAT.
                var checkStr = docHeaderBE.DocumentTypeId.ToString() + docHeaderBE.Number.ToString() + docHeaderBE.SerieId.ToString() + SolroMex.ClientVat;
                docHeaderBE.CheckSum = Hash.GetHash(checkStr, Hash.HashType.SHA256, System.Text.Encoding.UTF8);
                // DbInsert returns 0 on success.
                var result = proDocHeader.DbInsert(docHeaderBE, HoldTableManager.DocumentHeadersTableName);
                if (result == 0)
                {
                    counterBe.SignatureHashPT = docHeaderBE.SignatureHashPT;
                    counterBe.SignatureVersionPT = docHeaderBE.SignatureVersionPT;

                    // The counter is saved only after the header is in place, so a failed insert
                    // leaves the previous hash as the chain's last link.
                    provLockCounter.Save(counterBe, false);

                    // The line takes the header's type, serie and number just before it is
                    // inserted, which replaces the placeholder values.
                    docBodyBE.DocumentTypeId = docHeaderBE.DocumentTypeId;
                    docBodyBE.SerieId = docHeaderBE.SerieId;
                    docBodyBE.Number = docHeaderBE.Number;

                    var salesDocumentProvider = new SalesDocumentProvider(this._currentDb);
                    salesDocumentProvider.DocumentBodyInsert(docBodyBE, HoldTableManager.DocumentBodysTableName);
                }
                else
                {
                    // A failed header insert logs the header's key fields and throws. The catch
                    // then unlocks the counter.
                    Log.Write("ANOMALIA NO FECHO:");
                    Log.Write(DateTime.Now.ToString()
                    + "-" + docHeaderBE.CreationDate.ToString()
                    + "-" + docHeaderBE.Number.ToString()
                    + "-" + docHeaderBE.Total.ToString()
                    + "-" + docHeaderBE.SignatureStampPT.ToString()
                    + "   -   " + docHeaderBE.SignatureHashPT
                    + "      -      " + docHeaderBE.DocumentTypeDescriptionHolder + docHeaderBE.SerieId.ToString());
                    throw new Exception(Language.Translate(14025));
                }

                // Reference
                var reference = new DocumentsRelationsBE();
                reference.DocumentTypeId = docHeaderBE.DocumentTypeId;
                reference.SerieId = docHeaderBE.SerieId;
                reference.Number = docHeaderBE.Number;
                reference.RelatedDocumentTypeId = refDoc.DocumentTypeId;
                reference.RelatedSerieId = refDoc.SerieId;
                reference.RelatedNumber = refDoc.Number;
                reference.RelatedKeyId = string.IsNullOrEmpty(refDoc.DocumentKeyId) ? "" : refDoc.DocumentKeyId;
                reference.RelatedCreationDate = refDoc.CreationDate;
                new DocumentsRelationsProvider(this._currentDb).Save(reference, true);
                docHeaderBE.RelationDocumentsList.Add(reference);
                // The customer is signalled as updated after the NCC is stored.
                DataOperationsManager.OnUpdate(customer);
                return docBodyBE;
            }
            catch (Exception exception)
            {
                // Releases the counter taken above on any failure, so the number is not left
                // locked.
                provLockCounter.UnlockCounter();
                Log.Write(exception);
                throw;
            }
        }

        // Get PrePayment customer
        public Entity GetPrepaidCardCustomer(int cardNumber)
        {
            // Takes the entity key of one FCR that still has something due. The query has a limit
            // but no order, so which FCR is used is not fixed. The key is matched to a cached
            // entity ignoring case. No row, or no matching entity, gives null, and an error is
            // logged and also gives null.
            var query = @"
                select
                    entityKeyId
                    from documentsheaders
                    where
                        duevalue > 0 and
                        documentkeyid = 'FCR' and
                        salezoneareaobjectid = {0}
                    limit 1;
            ";
            Entity entityBe = null;
            try
            {
                var row = this._currentDb.GetDataRow(string.Format(query, cardNumber));
                if (row != null)
                {
                    entityBe = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.ToUpper() == row[0].ToString().ToUpper());
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return null;
            }

            return entityBe;
        }

        /// <summary>
        /// Lists, in ascending order and each once, the card numbers that have an open FCR and fall
        /// inside an active series range whose serietype is 3 and whose closeondayclose is 1.
        /// Because the WHERE clause tests series columns, cards with no matching series drop out
        /// despite the left join. Errors are logged and rethrown.
        /// </summary>
        public List<int> GetPrepaidCardsToCloseList()
        {
            var resultList = new List<int>();
            var query = @"
                select
                    distinct dh.salezoneareaobjectid
                    from documentsheaders dh
                    left join xconfigsalezonesareaobjects szao on
                        dh.salezoneareaobjectid = szao.id
                    left join seriesdiscount sd on
                        dh.salezoneareaobjectid >= sd.startserie and 
                        dh.salezoneareaobjectid <= sd.endserie
                    where
                        sd.active = 1 and
                        serietype = 3 and 
                        closeondayclose = 1 and
                        dh.DocumentKeyId = 'FCR' and
                        dh.duevalue > 0
                    order by
                        dh.salezoneareaobjectid
            ";
            try
            {
                var dt = this._currentDb.GetDataTable(query);
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    resultList.Add(Convert.ToInt32(dt.Rows[i][0].ToString()));
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return resultList;
        }

        /// <summary>
        /// Empties every open FCR of the card in id order. For each one it issues an NCC and an FCN
        /// for the full due value and then lowers the due value by that amount. For example, 12.5
        /// due gives an NCC of 12.5, an FCN of 12.5 and a due value of 0. If the FCN fails, the NCC
        /// stays but the due value is left unchanged.
        /// </summary>
        public void ClosePrepaidCard(int cardNumber)
        {
            var listFCR = this.GetAvailablePrepaidFCR(cardNumber);
            var consumption = 0.0M;
            for (int i = 0; i < listFCR.Count; ++i)
            {
                consumption = listFCR[i].DueValue;

                this.GenerateNCCForDocumentClosure(listFCR[i], consumption);
                this.GenerateFCNForDocumentClosure(listFCR[i], consumption);

                this.ResetDocumentDueValue(listFCR[i], consumption);
            }
        }

        /// <summary>
        /// Charges a minimum consumption against a VIP or prepaid card. Any other type is logged
        /// and ignored. The amount is capped at the card's balance, then spent on open FCRs in id
        /// order: each FCR gets an NCC, an FCN and a due-value reduction for the smaller of its due
        /// value and what is left. For example, amount 40 on a balance of 25, with FCRs of 10 and
        /// 20 due, charges 10 and then 15.
        /// </summary>
        public void ApplyMinimumConsumptionOnPrepaid(int cardNumber, SeriesDiscountType serieType, decimal amount)
        {
            if (serieType != SeriesDiscountType.VIPCard && serieType != SeriesDiscountType.PrePaidCard)
            {
                Log.Write(Language.Translate(43323));
                return;
            }

            // For VIP cards this balance comes from the ledger, while the loop below spends FCR
            // due values, so the two figures can differ.
            var balance = this.GetBalance(cardNumber);
            if (balance < amount)
            {
                amount = balance;
            }

            // A zero or negative amount, including one lowered to an empty balance, ends here
            // without writing anything.
            if (amount <= 0)
            {
                return;
            }

            List<DocumentHeaderBE> listFCR = null;
            if (serieType == SeriesDiscountType.VIPCard)
            {
                // VIP cards need a linked entity to find their FCRs; without one, the case is
                // logged and skipped.
                var entityBe = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber == cardNumber);
                if (entityBe == null)
                {
                    Log.Write("Consumos Minimos: O cartão não tem entidade associada - " + cardNumber.ToString());
                    return;
                }

                listFCR = this.GetAvailableVIPFCR(entityBe.KeyId);
            }
            else
            {
                listFCR = this.GetAvailablePrepaidFCR(cardNumber);
            }
            if (listFCR == null)
            {
                throw new InvalidOperationException("No documents found for customer or card");
            }
            foreach (var fcrDocumentHeader in listFCR)
            {
                if (amount <= 0)
                {
                    return;
                }
                // Takes the smaller of what this FCR still has due and what is left to charge.
                var discountValueToApply = fcrDocumentHeader.DueValue < amount ? fcrDocumentHeader.DueValue : amount;
                this.GenerateNCCForDocumentClosure(fcrDocumentHeader, discountValueToApply);
                this.GenerateFCNForDocumentClosure(fcrDocumentHeader, discountValueToApply);

                this.ResetDocumentDueValue(fcrDocumentHeader, discountValueToApply);

                amount -= discountValueToApply;
            }
        }

        // Processo de fecho de Cartoes de Crédito (FCR)
        public DocumentHeaderBE GenerateNCCForDocumentClosure(DocumentHeaderBE sourceDocument, decimal amount)
        {
            // Builds a closure NCC for the given amount by cloning the first line of the source
            // FCR. The clone gets new guids, the NCC type, the serie chosen for the logged
            // employee and board, the next counter number and the given price. The line is
            // inserted before the header, and a failed header insert rolls the line back. On
            // success the counter keeps the new hash, and a guid-based CreditNoteClosure reference
            // from the FCR line to the NCC line is saved. Unlike GenerateNCC, no counter unlock
            // happens on failure.
            var xConfHelper = new XConfigMemoryHelper(this._currentDb);
            var xconf = xConfHelper.Get(IniFile.ConfigID);

            var businessDocumentBody = new DocumentBodyBO(this._currentDb);
            var provSalesDocument = new SalesDocumentProvider(this._currentDb);
            var custBodyProv = new DocumentBodyProvider(this._currentDb);
            var listBody = provSalesDocument.GetAllDocumentBodyOf(sourceDocument.DocumentTypeId, sourceDocument.SerieId, sourceDocument.Number, HoldTableManager.DocumentBodysTableName);
            if (listBody == null || listBody.Count <= 0)
            {
                Log.Write("GenerateNCCForDocumentClosure: Não existem detalhes válidos no documento");
                throw new Exception(Language.Translate(43325));
            }

            // Only the first line is cloned, whatever other lines the FCR has. Its item must be in
            // the cached item list, compared trimmed and ignoring case.
            var itemBe = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Trim().ToUpper() == listBody[0].ItemKeyId.Trim().ToUpper());
            if (itemBe == null)
            {
                Log.Write("GenerateNCCForDocumentClosure: O artigo selecionado é inválido");
                throw new Exception(Language.Translate(43326));
            }

            // First throws when NCC is not in the cached types.
            XConfigDocumentsTypesBE xDocType = GlobalVars.GlobalListXConfigDocumentsTypes.First(o => o.KeyId == "NCC");
            UserBE user = GlobalVars.GlobalListEmployee.Find(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            SaleZoneAreaObjectBE board = GlobalVars.GlobalListBoardsBD.Find(o => o.Id == GlobalVars.GlobalBoardNumber);

            var xDocSerie = DocumentSeriesSelector.SelectEntity(xDocType.Id, user, board);

            var counterProvider = new DocumentCounterProvider(this._currentDb);
            var counterObj = counterProvider.GetDocumentCounter(xDocType.Id, xDocSerie.Id, xconf);

            // When the counter check fails, a counter that is still at 1 and has no series id is
            // removed from the in-memory control. The method then throws the license mismatch
            // exception.
            if (!counterProvider.VerifyLockedIncrementedCounter(counterObj))
            {
                if (counterObj.Counter == 1 && string.IsNullOrEmpty(counterObj.DocumentSeriesId))
                    GlobalVars.DocumentsCountersControl.Delete(counterObj);
                Log.Write("GenerateNCCForDocumentClosure: \"Existem documentos associados a um número fiscal de outra empresa. Não foi possivel fechar o documento.Por favor verifique a licença atual.");
                throw new LicenseMismatchException(Language.Translate(43327));
            }
            var docBody = listBody[0].Clone();
            docBody.Id = 0;
            docBody.DocumentTypeId = xDocType.Id;
            docBody.SerieId = xDocSerie.Id;
            docBody.Number = counterObj.Counter;
            docBody.Guid = Guid.NewGuid();
            docBody.DocumentGuid = Guid.NewGuid();
            // The creation date is the session's day at the current wall-clock time. With session
            // date the 14th at 01:30 real time, the document is dated the 14th at 01:30.
            docBody.CreationDate = new DateTime(xconf.SessionDate.Year, xconf.SessionDate.Month, xconf.SessionDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            docBody.ClosedDate = docBody.CreationDate;
            docBody.CreationUserId = GlobalVars.GlobalEmployeeNumber;
            docBody.RetailPrice = amount;
            // CalculateBody recomputes the line's totals from the new price, and the header copies
            // them.
            businessDocumentBody.CalculateBody(docBody, true);

            var docHeaderBE = new DocumentHeaderBE();
            docHeaderBE.Guid = docBody.DocumentGuid;
            docHeaderBE.CreationDate = docBody.CreationDate;
            docHeaderBE.OsDate = DateTime.Now;
            // The currency follows the source FCR. The signature uses Total divided by that rate,
            // so a total of 20 at rate 2 is signed as 10.
            docHeaderBE.CurrencyId = sourceDocument.CurrencyId;
            docHeaderBE.CurrencyRate = sourceDocument.CurrencyRate;
            docHeaderBE.Total = docBody.Total;
            docHeaderBE.PaidAmount = docBody.Total;
            docHeaderBE.TotalTaxes = docBody.TotalTaxes;
            docHeaderBE.TotalIncome = docBody.TotalIncome;
            docHeaderBE.TotalDiscounts = docBody.TotalDiscounts;
            docHeaderBE.DiscountValue = 0;
            docHeaderBE.PaymentDivisionDiscount = 0;
            docHeaderBE.DiscountPercent1 = 0;
            docHeaderBE.TotalNetAmount = docBody.TotalNetAmount;
            docHeaderBE.TotalTaxAmount = docBody.TotalTaxAmount;
            docHeaderBE.DocumentTypeId = xDocType.Id;
            docHeaderBE.SerieId = xDocSerie.Id;

            var docHeaderBO = new DocumentHeaderBO(this._currentDb);
            docHeaderBO.ValidateDocumentSerieId(counterObj, docHeaderBE, xDocType, xDocSerie);
            docHeaderBE.DocumentSeriesId = counterObj.DocumentSeriesId;
            docHeaderBE.Number = counterObj.Counter;

            string invoiceType = xDocType.KeyId;
            string serieIdToso = xDocSerie.Id.ToString();
            if (SolroMex.ClientCountryCode == (int)CountryCode.Angola)
            {
                invoiceType = xDocType.InvoiceType;
                serieIdToso = xDocType.KeyId + xDocSerie.Id.ToString();
            }
            docHeaderBE.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(docHeaderBE.CreationDate, docHeaderBE.OsDate, docHeaderBE.Number, (docHeaderBE.Total / docHeaderBE.CurrencyRate),
                                                                                    counterObj.SignatureHashPT, invoiceType, serieIdToso, 0.52931M);
            docHeaderBE.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
            docHeaderBE.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(docHeaderBE.SignatureHashPT);
            docHeaderBE.InvoiceType = xDocType.InvoiceType;
            docHeaderBE.DocumentKeyId = xDocType.KeyId;
            docHeaderBE.CashierFlow = xDocType.CashierFlow;
            // Unlike GenerateNCC, the header also gets the type's checking account flow, which the
            // extract queries use to give the document its sign.
            docHeaderBE.CheckingAccountFlow = xDocType.CheckingAccountFlow;
            docHeaderBE.Terminal = IniFile.Terminal;
            docHeaderBE.Session = xconf.Session;
            docHeaderBE.Shift = xconf.Shift;
            docHeaderBE.SaleZoneAreaObjectId = sourceDocument.SaleZoneAreaObjectId;
            docHeaderBE.IdShop = IniFile.TerminalConfiguration.IdShop;
            docHeaderBE.NumberPersons = 1;
            docHeaderBE.DocumentTypeDescriptionHolder = counterObj.DocumentDescriptionHolder;
            // This overwrites the type key set above with the counter's short description.
            docHeaderBE.DocumentKeyId = counterObj.DocumentShortDescriptionHolder;
            docHeaderBE.DueDate = (GlobalVars.DueDateInvoice < docHeaderBE.CreationDate) ? docHeaderBE.CreationDate : GlobalVars.DueDateInvoice;
            docHeaderBE.LoadPlaceDate = GlobalVars.GetLoadPlaceDate(docHeaderBE.CreationDate);
            docHeaderBE.UnloadPlaceDate = GlobalVars.GetUnloadPlaceDate(docHeaderBE.CreationDate, docHeaderBE.LoadPlaceDate);
            docHeaderBE.LoadPlaceDescription = GlobalVars.LoadPlaceDescription;
            docHeaderBE.CarrierDescription = GlobalVars.CarrierDescription;
            docHeaderBE.UnloadPlaceDescription = GlobalVars.UnloadPlaceDescription;
            docHeaderBE.CreationUserId = GlobalVars.GlobalEmployeeNumber;
            docHeaderBE.CloseUserId = GlobalVars.GlobalEmployeeNumber;
            docHeaderBE.CloseDate = docHeaderBE.CreationDate;
            docHeaderBE.EntityKeyId = sourceDocument.EntityKeyId;
            docHeaderBE.EntityDescription = sourceDocument.EntityDescription;
            docHeaderBE.EntityAddress = sourceDocument.EntityAddress;
            docHeaderBE.EntityPostalCode = sourceDocument.EntityPostalCode;
            docHeaderBE.EntityCity = sourceDocument.EntityCity;
            docHeaderBE.EntityState = sourceDocument.EntityState;
            docHeaderBE.EntityVat = sourceDocument.EntityVat;
            docHeaderBE.EntityCountry = sourceDocument.EntityCountry;
            docHeaderBE.Discount = "0";
            docHeaderBE.RoundValue = 0;
            docHeaderBE.TotalCustomers = 1;
            docHeaderBE.DocumentCopy = false;
            docHeaderBE.Deleted = false;
            docHeaderBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            docHeaderBE.TaxRegionId = sourceDocument.TaxRegionId;
            docHeaderBE.PaymentType = sourceDocument.PaymentType;
            docHeaderBE.PaymentModeId = sourceDocument.PaymentModeId;
            docHeaderBE.PaymentTypeEntity = sourceDocument.PaymentTypeEntity;
            docHeaderBE.PublicRelationsId = sourceDocument.PublicRelationsId;
            docHeaderBE.DueValue = 0.0M;
            // The line is stored first; the header is inserted only when the line insert returns
            // 0.
            var responseProvider = provSalesDocument.DocumentBodyInsert(docBody, HoldTableManager.DocumentBodysTableName);
            if (responseProvider == 0)
            {
                docHeaderBE.ClientVat = SolroMex.ClientVat;
                var checkStr = docHeaderBE.DocumentTypeId.ToString() + docHeaderBE.Number.ToString() + docHeaderBE.SerieId.ToString() + SolroMex.ClientVat;
                docHeaderBE.CheckSum = Hash.GetHash(checkStr, Hash.HashType.SHA256, System.Text.Encoding.UTF8);

                var resultInsertDocHeader = docHeaderBO.DbInsert(docHeaderBE, HoldTableManager.DocumentHeadersTableName);

                if (resultInsertDocHeader == 0)
                {
                    counterObj.SignatureHashPT = docHeaderBE.SignatureHashPT;
                    counterObj.SignatureVersionPT = docHeaderBE.SignatureVersionPT;

                    counterProvider.Save(counterObj, false);
                    var documentReferenceProvider = new DocumentReferenceProvider(this._currentDb);
                    // The reference runs from the FCR line to this NCC line with quantity 1, so
                    // the NCC can be traced back to the FCR line it closes.
                    var reference = new DocumentReferenceBE(listBody[0].DocumentGuid, listBody[0].Guid, 1, docBody.DocumentGuid, docBody.Guid, DocumentRelationType.CreditNoteClosure);
                    documentReferenceProvider.Save(reference, true);
                    return docHeaderBE;
                }
                else
                {
                    // A failed header insert removes the lines already stored for this header
                    // before throwing; a failed line insert throws without any rollback.
                    custBodyProv.RollBackDocumentBodies(HoldTableManager.DocumentBodysTableName, docHeaderBE, null);
                    Log.Write("ANOMALIA NO FECHO:");
                    Log.Write(DateTime.Now.ToString()
                    + "-" + docHeaderBE.CreationDate.ToString()
                    + "-" + docHeaderBE.Number.ToString()
                    + "-" + docHeaderBE.Total.ToString()
                    + "-" + docHeaderBE.SignatureStampPT.ToString()
                    + "   -   " + docHeaderBE.SignatureHashPT
                    + "      -      " + docHeaderBE.DocumentTypeDescriptionHolder + docHeaderBE.SerieId.ToString());
                    throw new Exception(Language.Translate(14025));
                }
            }
            else
            {
                Log.Write("ANOMALIA NO FECHO:");
                Log.Write(DateTime.Now.ToString()
                + "-" + docHeaderBE.CreationDate.ToString()
                + "-" + docHeaderBE.Number.ToString()
                + "-" + docHeaderBE.Total.ToString()
                + "-" + docHeaderBE.SignatureStampPT.ToString()
                + "   -   " + docHeaderBE.SignatureHashPT
                + "      -      " + docHeaderBE.DocumentTypeDescriptionHolder + docHeaderBE.SerieId.ToString());
                throw new Exception(Language.Translate(14025));
            }
        }

        /// <summary>
        /// Builds the closure FCN for the same source FCR and amount, as a counterpart to
        /// GenerateNCCForDocumentClosure. The cloned line switches to item 9002 priced at the
        /// amount. Numbering, signing, checksum and insert order are the same, and no document
        /// reference is saved. When the FCR's payment type sends to the checking account and the
        /// entity key is not "0", the FCN is also posted to the checking account.
        /// </summary>
        public void GenerateFCNForDocumentClosure(DocumentHeaderBE sourceDocument, decimal amount)
        {
            var xConfHelper = new XConfigMemoryHelper(this._currentDb);
            var xconf = xConfHelper.Get(IniFile.ConfigID);

            var businessDocumentBody = new DocumentBodyBO(this._currentDb);
            var provSalesDocument = new SalesDocumentProvider(this._currentDb);
            var custBodyProv = new DocumentBodyProvider(this._currentDb);
            var listBody = provSalesDocument.GetAllDocumentBodyOf(sourceDocument.DocumentTypeId, sourceDocument.SerieId, sourceDocument.Number, HoldTableManager.DocumentBodysTableName);
            if (listBody == null || listBody.Count <= 0)
            {
                Log.Write("GenerateFCNForDocumentClosure:Não existem detalhes válidos no documento");
                throw new Exception(Language.Translate(43325));
            }

            // GetMinimumConsumptionItem rewrites item 9002 at this price on every call.
            ItemBE item = this.GetMinimumConsumptionItem(amount);
            if (item == null)
            {
                Log.Write("GenerateFCNForDocumentClosure:Anomalia com o artigo de Consumo Mínimo 9002");
                throw new Exception(Language.Translate(43329));
            }

            XConfigDocumentsTypesBE xDocType = GlobalVars.GlobalListXConfigDocumentsTypes.First(o => o.KeyId == "FCN");
            UserBE user = GlobalVars.GlobalListEmployee.Find(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            SaleZoneAreaObjectBE board = GlobalVars.GlobalListBoardsBD.Find(o => o.Id == GlobalVars.GlobalBoardNumber);
            var xDocSerie = DocumentSeriesSelector.SelectEntity(xDocType.Id, user, board);

            var counterProvider = new DocumentCounterProvider(this._currentDb);
            var counterObj = counterProvider.GetDocumentCounter(xDocType.Id, xDocSerie.Id, xconf);
            if (!counterProvider.VerifyLockedIncrementedCounter(counterObj))
            {
                if (counterObj.Counter == 1 && string.IsNullOrEmpty(counterObj.DocumentSeriesId))
                    GlobalVars.DocumentsCountersControl.Delete(counterObj);
                Log.Write("GenerateFCNForDocumentClosure:Existem documentos associados a um número fiscal de outra empresa. Não foi possivel fechar o documento.");
                throw new LicenseMismatchException(Language.Translate(43327));
            }
            DocumentBodyBE docBody = listBody[0].Clone();
            docBody.Id = 0;
            docBody.DocumentTypeId = xDocType.Id;
            docBody.SerieId = xDocSerie.Id;
            docBody.Number = counterObj.Counter;
            docBody.Guid = Guid.NewGuid();
            docBody.DocumentGuid = Guid.NewGuid();
            docBody.CreationDate = new DateTime(xconf.SessionDate.Year, xconf.SessionDate.Month, xconf.SessionDate.Day,
                DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            docBody.ClosedDate = docBody.CreationDate;
            docBody.CreationUserId = GlobalVars.GlobalEmployeeNumber;
            docBody.RetailPrice = amount;
            // Only the item key and description change on the clone; group, tax and the other
            // fields stay those of the FCR line.
            docBody.ItemKeyId = item.KeyId;
            docBody.ItemDescription = item.Description;
            businessDocumentBody.CalculateBody(docBody, true);

            DocumentHeaderBE documentHeader = new DocumentHeaderBE();
            documentHeader.Guid = docBody.DocumentGuid;
            documentHeader.CreationDate = docBody.CreationDate;
            documentHeader.OsDate = DateTime.Now;
            documentHeader.CurrencyId = sourceDocument.CurrencyId;
            documentHeader.CurrencyRate = sourceDocument.CurrencyRate;
            documentHeader.Total = docBody.Total;
            documentHeader.PaidAmount = docBody.Total;
            documentHeader.TotalTaxes = docBody.TotalTaxes;
            documentHeader.TotalIncome = docBody.TotalIncome;
            documentHeader.TotalDiscounts = docBody.TotalDiscounts;
            documentHeader.DiscountValue = 0;
            documentHeader.PaymentDivisionDiscount = 0;
            documentHeader.DiscountPercent1 = 0;
            documentHeader.TotalNetAmount = docBody.TotalNetAmount;
            documentHeader.TotalTaxAmount = docBody.TotalTaxAmount;
            documentHeader.DocumentTypeId = xDocType.Id;
            // Set here for the validation below, and overwritten later with the counter's short
            // description.
            documentHeader.DocumentKeyId = xDocType.KeyId;
            documentHeader.SerieId = xDocSerie.Id;

            var docHeaderBO = new DocumentHeaderBO(this._currentDb);
            docHeaderBO.ValidateDocumentSerieId(counterObj, documentHeader, xDocType, xDocSerie);
            documentHeader.DocumentSeriesId = counterObj.DocumentSeriesId;
            documentHeader.Number = counterObj.Counter;
            string invoiceType = xDocType.KeyId;
            string serieIdToso = xDocSerie.Id.ToString();
            if (SolroMex.ClientCountryCode == (int)CountryCode.Angola)
            {
                invoiceType = xDocType.InvoiceType;
                serieIdToso = xDocType.KeyId + xDocSerie.Id.ToString();
            }
            documentHeader.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(documentHeader.CreationDate, documentHeader.OsDate, documentHeader.Number, (documentHeader.Total / documentHeader.CurrencyRate),
                                                                                    counterObj.SignatureHashPT, invoiceType, serieIdToso, 0.52931M);
            documentHeader.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
            documentHeader.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(documentHeader.SignatureHashPT);
            documentHeader.InvoiceType = xDocType.InvoiceType;
            documentHeader.CashierFlow = xDocType.CashierFlow;
            documentHeader.CheckingAccountFlow = xDocType.CheckingAccountFlow;
            documentHeader.Terminal = IniFile.Terminal;
            documentHeader.Session = xconf.Session;
            documentHeader.Shift = xconf.Shift;
            documentHeader.SaleZoneAreaObjectId = sourceDocument.SaleZoneAreaObjectId;
            documentHeader.IdShop = IniFile.TerminalConfiguration.IdShop;
            documentHeader.NumberPersons = 1;
            documentHeader.DocumentTypeDescriptionHolder = counterObj.DocumentDescriptionHolder;
            documentHeader.DocumentKeyId = counterObj.DocumentShortDescriptionHolder;
            documentHeader.DueDate = (GlobalVars.DueDateInvoice < documentHeader.CreationDate) ? documentHeader.CreationDate : GlobalVars.DueDateInvoice;
            documentHeader.LoadPlaceDate = GlobalVars.GetLoadPlaceDate(documentHeader.CreationDate);
            documentHeader.UnloadPlaceDate = GlobalVars.GetUnloadPlaceDate(documentHeader.CreationDate, documentHeader.LoadPlaceDate);
            documentHeader.LoadPlaceDescription = GlobalVars.LoadPlaceDescription;
            documentHeader.CarrierDescription = GlobalVars.CarrierDescription;
            documentHeader.UnloadPlaceDescription = GlobalVars.UnloadPlaceDescription;
            documentHeader.CreationUserId = GlobalVars.GlobalEmployeeNumber;
            documentHeader.CloseUserId = GlobalVars.GlobalEmployeeNumber;
            documentHeader.CloseDate = documentHeader.CreationDate;
            documentHeader.EntityKeyId = sourceDocument.EntityKeyId;
            documentHeader.EntityDescription = sourceDocument.EntityDescription;
            documentHeader.EntityAddress = sourceDocument.EntityAddress;
            documentHeader.EntityPostalCode = sourceDocument.EntityPostalCode;
            documentHeader.EntityCity = sourceDocument.EntityCity;
            documentHeader.EntityState = sourceDocument.EntityState;
            documentHeader.EntityVat = sourceDocument.EntityVat;
            documentHeader.EntityCountry = sourceDocument.EntityCountry;
            documentHeader.Discount = "0";
            documentHeader.RoundValue = 0;
            documentHeader.TotalCustomers = 1;
            documentHeader.DocumentCopy = false;
            documentHeader.Deleted = false;
            documentHeader.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            documentHeader.TaxRegionId = sourceDocument.TaxRegionId;
            documentHeader.PaymentType = sourceDocument.PaymentType;
            documentHeader.PaymentModeId = sourceDocument.PaymentModeId;
            documentHeader.PaymentTypeEntity = sourceDocument.PaymentTypeEntity;
            documentHeader.PublicRelationsId = sourceDocument.PublicRelationsId;
            documentHeader.DueValue = 0.0M;
            var responseProvider = provSalesDocument.DocumentBodyInsert(docBody, HoldTableManager.DocumentBodysTableName);
            if (responseProvider == 0)
            {
                documentHeader.ClientVat = SolroMex.ClientVat;
                var checkStr = documentHeader.DocumentTypeId.ToString() + documentHeader.Number.ToString() + documentHeader.SerieId.ToString() + SolroMex.ClientVat;
                documentHeader.CheckSum = Hash.GetHash(checkStr, Hash.HashType.SHA256, System.Text.Encoding.UTF8);
                var resultInsertDocHeader = docHeaderBO.DbInsert(documentHeader, HoldTableManager.DocumentHeadersTableName);
                if (resultInsertDocHeader == 0)
                {
                    counterObj.SignatureHashPT = documentHeader.SignatureHashPT;
                    counterObj.SignatureVersionPT = documentHeader.SignatureVersionPT;

                    counterProvider.Save(counterObj, false);

                    // Uses the FCR's payment type to decide whether the checking account gets a
                    // movement.
                    var paymentTypeBe = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == documentHeader.PaymentType);
                    if (paymentTypeBe != null && paymentTypeBe.SendToCheckingAccount)
                    {
                        if (!documentHeader.EntityKeyId.Equals("0"))
                        {
                            // The header was inserted with nothing due. DueValue is raised to
                            // Total only on this in-memory object that is handed to
                            // SendToCheckingAccount.
                            documentHeader.DueValue = documentHeader.Total;
                            var entityBe = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.Trim().ToUpper() == documentHeader.EntityKeyId.Trim().ToUpper());
                            // The movement's direction follows the FCN type's checking account
                            // flow. A flow that matches neither Debit nor Credit posts nothing.
                            if (xDocType.CheckingAccountFlow == (int)CheckingAccountFlow.Debit)
                            {
                                provSalesDocument.SendToCheckingAccount(documentHeader, CheckingAccountType.Debit, counterObj.DocumentDescriptionHolder, entityBe, true);
                            }
                            else if (xDocType.CheckingAccountFlow == (int)CheckingAccountFlow.Credit)
                            {
                                provSalesDocument.SendToCheckingAccount(documentHeader, CheckingAccountType.Credit, counterObj.DocumentDescriptionHolder, entityBe, true);
                            }
                        }
                    }
                }
                else
                {
                    // A failed header insert removes the lines already stored for this header
                    // before throwing.
                    custBodyProv.RollBackDocumentBodies(HoldTableManager.DocumentBodysTableName, documentHeader, null);
                    Log.Write("ANOMALIA NO FECHO:");
                    Log.Write(DateTime.Now.ToString()
                    + "-" + documentHeader.CreationDate.ToString()
                    + "-" + documentHeader.Number.ToString()
                    + "-" + documentHeader.Total.ToString()
                    + "-" + documentHeader.SignatureStampPT.ToString()
                    + "   -   " + documentHeader.SignatureHashPT
                    + "      -      " + documentHeader.DocumentTypeDescriptionHolder + documentHeader.SerieId.ToString());
                    throw new Exception(Language.Translate(14025));
                }
            }
            else
            {
                Log.Write("ANOMALIA NO FECHO:");
                Log.Write(DateTime.Now.ToString()
                + "-" + documentHeader.CreationDate.ToString()
                + "-" + documentHeader.Number.ToString()
                + "-" + documentHeader.Total.ToString()
                + "-" + documentHeader.SignatureStampPT.ToString()
                + "   -   " + documentHeader.SignatureHashPT
                + "      -      " + documentHeader.DocumentTypeDescriptionHolder + documentHeader.SerieId.ToString());
                throw new Exception(Language.Translate(14025));
            }
        }

        /// <summary>
        /// Tries to get the minimum Consumption item, converting even if needed.
        /// </summary>
        /// <returns>The item BE.</returns>
        /// <param name="price">The price at wich the item will be consumed (currentDoc subtotal).</param>
        private ItemBE GetMinimumConsumptionItem(decimal price)
        {
            var itemsProvider = new ItemProvider(this._currentDb);
            var item = GlobalVars.GlobalListItemBE.FirstOrDefault(i => i.KeyId == "9002");
            if (item == null)
            {
                item = itemsProvider.Get("9002");
            }

            // Uses the highest tax code of the configured region and throws when the region has
            // none.
            XConfigTaxCodeBE higherTax = new TaxCodeProvider(this._currentDb).GetHigherTaxCodeFromRegion(
                GlobalVars.GlobalXConfigBE.RegionId);
            if (higherTax == null)
            {
                throw new Exception("No Tax!");
            }

            // Each call creates item 9002 or updates it to this price, so the stored price is that
            // of the latest closure.
            return ItemProvider.CreateOrUpdateReservedItem(this._currentDb,
                                                     "9002",
                                                     Language.Translate(2070),
                                                     price,
                                                     higherTax.Id);
        }

        /// <summary>
        /// Lowers a header's due value by the amount instead of setting it to 0, and picks the
        /// header by type, serie and number through parameters. For example, 30 due and an amount
        /// of 10 leave 20. Callers in this class pass at most the due value.
        /// </summary>
        public void ResetDocumentDueValue(DocumentHeaderBE sourceDocument, decimal amount)
        {
            var commandText = @"
                update documentsheaders set duevalue = duevalue - @p_amount where
                    documenttypeid = @p_documentTypeId and
                    serieid = @p_serieId and
                    number = @p_number;
            ";
            this._currentDb.ExecuteCommand(commandText,
                this._currentDb.CreateParameter("@p_documentTypeId", sourceDocument.DocumentTypeId),
                this._currentDb.CreateParameter("@p_serieId", sourceDocument.SerieId),
                this._currentDb.CreateParameter("@p_number", sourceDocument.Number),
                this._currentDb.CreateParameter("@p_amount", amount)
            );
        }

        /// <summary>
        /// Builds the card statement. Prepaid cards read fiscal documents, simplified cards read
        /// temporary lines, and every other case gives an empty list.
        /// </summary>
        public List<PrepaidCardExtractBE> GetPrepaidCardExtract(int cardNumber, bool currentSessionOnly)
        {
            var tablesBo = new TableManager(this._currentDb);
            var series = tablesBo.GetSeriesDiscountForTable(cardNumber);
            if (series != null && series.SerieType == SeriesDiscountType.PrePaidCard)
            {
                return this.GetPrepaidExtract(cardNumber, currentSessionOnly);
            }
            if (series != null && series.SerieType == SeriesDiscountType.PrepaidSimplifiedCard)
            {
                return this.GetPrepaidSimplifiedExtract(cardNumber);
            }
            return new List<PrepaidCardExtractBE>();
        }

        /// <summary>
        /// Returns one statement entry per row in tmpDocumentsTables for the card, signed the same
        /// way as GetPrepaidSimplifiedBalance. The entries carry no document type or number. Errors
        /// are logged and rethrown.
        /// </summary>
        private List<PrepaidCardExtractBE> GetPrepaidSimplifiedExtract(int cardNumber)
        {
            var resultList = new List<PrepaidCardExtractBE>();
            var query = @"
                select
                    tmp.creationdate as creationdate,
                    tmp.creationuserid as creationuserid,
                    tmp.bar as bar,
                    tmp.terminal as terminal,
                    case when tmp.itemkeyid = '9017' then 
                        tmp.total 
                    else 
                        -1 * tmp.total 
                    end as total
                    from tmpDocumentsTables tmp
                    where
                        tmp.salezoneareaobjectid = {0};
            ";
            try
            {
                query = string.Format(query, cardNumber);
                var dataRows = this._currentDb.GetDataTable(query);
                for (int i = 0; i < dataRows.Rows.Count; ++i)
                {
                    var prepaidExtract = new PrepaidCardExtractBE();
                    DateTime tempDateTime;
                    if (!DateTime.TryParse(dataRows.Rows[i]["CreationDate"].ToString(), out tempDateTime))
                    {
                        // When the date cannot be parsed, the date shows "???" and the time shows
                        // "00:00", taken from the default value left in tempDateTime.
                        prepaidExtract.CreationDateHolder = "???";
                    }
                    else
                    {
                        prepaidExtract.CreationDateHolder = tempDateTime.ToString("yyyy-MM-dd");
                    }
                    prepaidExtract.CreationTimeHolder = tempDateTime.ToString("HH:mm");
                    prepaidExtract.DocumentValue = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Total"].ToString(), 0);
                    prepaidExtract.Terminal = Convert.ToInt32(dataRows.Rows[i]["Terminal"].ToString());
                    prepaidExtract.Bar = Convert.ToInt32(dataRows.Rows[i]["Bar"].ToString());
                    prepaidExtract.EmployeeNumber = Convert.ToInt32(dataRows.Rows[i]["CreationUserId"].ToString());
                    var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == prepaidExtract.EmployeeNumber);
                    if (user != null)
                    {
                        prepaidExtract.EmployeeName = user.Name;
                    }
                    else
                    {
                        prepaidExtract.EmployeeName = "";
                    }
                    resultList.Add(prepaidExtract);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return resultList;
        }

        /// <summary>
        /// Lists the card's documents whose type has a checking account flow above 0. Flow 1 rows
        /// are negative and flow 2 rows positive; other flows give a NULL total, which is read as
        /// 0. NCC rows appear only when a document reference leads from them to an existing header.
        /// When that header is an FCR, the row is a balance transfer and names the destination
        /// card. The join gives one row for each reference of a document.
        /// </summary>
        private List<PrepaidCardExtractBE> GetPrepaidExtract(int cardNumber, bool currentSessionOnly)
        {
            var resultList = new List<PrepaidCardExtractBE>();
            var query = @"
                select 
                    dh.CreationDate,
                    dh.CloseUserId,
                    ifnull(t.DefaultBar,0) AS Bar,
                    dh.Terminal,
                    dh.DocumentKeyId,
                    dh.DocumentTypeId,
                    dh.SerieId,
                    dh.Number,
                    CASE
		                WHEN dt.CheckingAccountFlow = 1 THEN -1 * dh.total
    	                ELSE CASE WHEN dt.CheckingAccountFlow = 2 THEN dh.total
	                END END as Total,
	                CASE
		                WHEN dhr.DocumentKeyId IS NOT NULL AND dhr.DocumentKeyId = 'FCR' THEN TRUE
		                ELSE FALSE
	                END AS IsBalanceTransfer,
	                dhr.SaleZoneAreaObjectId AS DestinationCardNumber
                FROM DocumentsHeaders AS dh
                LEFT JOIN XConfigDocumentsTypes AS dt
                    ON dh.DocumentTypeId = dt.id
                LEFT JOIN XConfigTerminals AS t
	                ON dh.terminal = t.id
                LEFT JOIN DocumentsReferences AS dr
	                ON dr.OriginDocumentGuid = dh.Guid
                LEFT JOIN DocumentsHeaders AS dhr
	                ON dr.DestinationDocumentGuid = dhr.Guid
                WHERE
                    dt.CheckingAccountFlow > 0
	                AND
	                (dt.KeyId <> 'NCC' OR ( dhr.DocumentKeyId IS NOT NULL))
	                AND
                    dh.saleZoneAreaObjectid = {0}
                    {1}
                ORDER BY dh.id";

            try
            {
                if (currentSessionOnly)
                {
                    // The session filter keeps documents dated on or after GlobalVars.SessionDate.
                    // A session on 2 March keeps documents from 2 March onward.
                    query = string.Format(query, cardNumber, " and date(dh.CreationDate) >= date('" + GlobalVars.SessionDate.ToString("yyyy-MM-dd") + "') ");
                }
                else
                {
                    query = string.Format(query, cardNumber, "");
                }
                var dataRows = this._currentDb.GetDataTable(query);
                for (int i = 0; i < dataRows.Rows.Count; ++i)
                {
                    var prepaidExtract = new PrepaidCardExtractBE();
                    DateTime tempDateTime;
                    if (!DateTime.TryParse(dataRows.Rows[i]["CreationDate"].ToString(), out tempDateTime))
                    {
                        prepaidExtract.CreationDateHolder = "???";
                    }
                    else
                    {
                        prepaidExtract.CreationDateHolder = tempDateTime.ToString("yyyy-MM-dd");
                    }
                    prepaidExtract.CreationTimeHolder = tempDateTime.ToString("HH:mm");
                    prepaidExtract.DocumentTypeId = Convert.ToInt32(dataRows.Rows[i]["DocumentTypeId"].ToString());
                    prepaidExtract.DocumentTypeKeyId = dataRows.Rows[i]["documentkeyid"].ToString();
                    prepaidExtract.SerieId = Convert.ToInt32(dataRows.Rows[i]["SerieId"].ToString());
                    prepaidExtract.Number = Convert.ToInt32(dataRows.Rows[i]["Number"].ToString());
                    prepaidExtract.DocumentValue = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Total"].ToString(), 0);
                    prepaidExtract.Terminal = Convert.ToInt32(dataRows.Rows[i]["Terminal"].ToString());
                    prepaidExtract.Bar = Convert.ToInt32(dataRows.Rows[i]["Bar"].ToString());
                    prepaidExtract.EmployeeNumber = Convert.ToInt32(dataRows.Rows[i]["CloseUserId"].ToString());

                    // A balance transfer gets an observation naming the destination card, or N/A
                    // when the referenced header has no card number.
                    if (Convert.ToBoolean(dataRows.Rows[i]["IsBalanceTransfer"]))
                    {
                        string destinationCard = "N/A";
                        if (!dataRows.Rows[i].IsNullOrNotExists("DestinationCardNumber"))
                        {
                            destinationCard = dataRows.Rows[i]["DestinationCardNumber"].ToString();
                        }
                        prepaidExtract.Observations = $"Saldo transferido para cartão Nº {destinationCard}";
                    }

                    var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == prepaidExtract.EmployeeNumber);
                    if (user != null)
                    {
                        prepaidExtract.EmployeeName = user.Name;
                    }
                    else
                    {
                        prepaidExtract.EmployeeName = "";
                    }
                    resultList.Add(prepaidExtract);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return resultList;
        }

        /// <summary>
        /// Line-level version of the statement, with the same dispatch: prepaid cards, simplified
        /// cards, and otherwise an empty list.
        /// </summary>
        public List<PrepaidCardExtractBE> GetPrepaidCardExtractDetails(int cardNumber, bool currentSessionOnly)
        {
            var tablesBo = new TableManager(this._currentDb);
            var series = tablesBo.GetSeriesDiscountForTable(cardNumber);
            if (series != null && series.SerieType == SeriesDiscountType.PrePaidCard)
            {
                return this.GetPrepaidExtractDetails(cardNumber, currentSessionOnly);
            }
            if (series != null && series.SerieType == SeriesDiscountType.PrepaidSimplifiedCard)
            {
                return this.GetPrepaidSimplifiedExtractDetails(cardNumber);
            }
            return new List<PrepaidCardExtractBE>();
        }

        /// <summary>
        /// Same rows and signs as the simplified statement, plus the item key, description and
        /// quantity. The employee comes from closeuserid instead of creationuserid.
        /// </summary>
        private List<PrepaidCardExtractBE> GetPrepaidSimplifiedExtractDetails(int cardNumber)
        {
            var resultList = new List<PrepaidCardExtractBE>();
            var query = @"
                select 
                    tmp.creationdate as creationdate,
                    tmp.closeuserid as closeuserid,
                    tmp.bar as bar,
                    tmp.Terminal as terminal,
                    case when tmp.itemkeyid = '9017' then
                        tmp.Total
                    else 
                        -1 * tmp.Total
                    end as Total,
                    tmp.ItemKeyId,
                    tmp.ItemDescription,
                    tmp.Quantity
                    from tmpdocumentstables tmp
                    where
                        tmp.salezoneareaobjectid = {0}
            ";
            try
            {
                query = string.Format(query, cardNumber);
                var dataRows = this._currentDb.GetDataTable(query);
                for (int i = 0; i < dataRows.Rows.Count; ++i)
                {
                    var prepaidExtract = new PrepaidCardExtractBE();
                    DateTime tempDateTime;
                    if (!DateTime.TryParse(dataRows.Rows[i]["CreationDate"].ToString(), out tempDateTime))
                    {
                        prepaidExtract.CreationDateHolder = "???";
                    }
                    else
                    {
                        prepaidExtract.CreationDateHolder = tempDateTime.ToString("yyyy-MM-dd");
                    }
                    prepaidExtract.CreationTimeHolder = tempDateTime.ToString("HH:mm");
                    prepaidExtract.DocumentValue = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Total"].ToString(), 0);
                    prepaidExtract.Terminal = Convert.ToInt32(dataRows.Rows[i]["Terminal"].ToString());
                    prepaidExtract.Bar = Convert.ToInt32(dataRows.Rows[i]["Bar"].ToString());
                    prepaidExtract.EmployeeNumber = Convert.ToInt32(dataRows.Rows[i]["CloseUserId"].ToString());
                    prepaidExtract.ItemKeyId = dataRows.Rows[i]["ItemKeyId"].ToString();
                    prepaidExtract.ItemDescription = dataRows.Rows[i]["ItemDescription"].ToString();
                    prepaidExtract.Quantity = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Quantity"].ToString(), 0);
                    var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == prepaidExtract.EmployeeNumber);
                    if (user != null)
                    {
                        prepaidExtract.EmployeeName = user.Name;
                    }
                    else
                    {
                        prepaidExtract.EmployeeName = "";
                    }
                    resultList.Add(prepaidExtract);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return resultList;
        }

        /// <summary>
        /// Returns one entry per document line of the card's documents, with the sign taken from
        /// the document type's flow. NCC lines are left out entirely, while the summary statement
        /// keeps NCCs that are transfers.
        /// </summary>
        private List<PrepaidCardExtractBE> GetPrepaidExtractDetails(int cardNumber, bool currentSessionOnly)
        {
            var resultList = new List<PrepaidCardExtractBE>();
            var query = @"
                select 
                    dh.creationdate,
                    dh.closeuserid,
                    ifnull(t.defaultbar,0) bar,
                    dh.Terminal,
                    dh.documentkeyid,
                    dh.documentTypeId,
                    dh.serieid,
                    dh.number,
                    case when dt.CheckingAccountFlow = 1 then
                        -1 * db.total
                    else case when dt.CheckingAccountFlow = 2 then
                        db.total
                        end
                    end as Total,
                    db.ItemKeyId,
                    db.ItemDescription,
                    db.Quantity
                    from documentsbodys db
                    left join documentsheaders dh on
                        db.documenttypeid = dh.documenttypeid and
                        db.serieid = dh.serieid and
                        db.number = dh.number
                    left join xconfigdocumentstypes dt on
                        dh.documenttypeid = dt.id
                    left join xconfigterminals t on
                        dh.terminal = t.id
                    where
                        dt.checkingaccountflow > 0 and
                        dt.KeyId <> 'NCC' and
                        dh.saleZoneAreaObjectid = {0}
                        {1}
                    order by dh.id
            ";
            try
            {
                if (currentSessionOnly)
                {
                    // The same session filter as the summary statement, applied to the header's
                    // creation date.
                    query = string.Format(query, cardNumber, " and date(dh.CreationDate) >= date('" + GlobalVars.SessionDate.ToString("yyyy-MM-dd") + "') ");
                }
                else
                {
                    query = string.Format(query, cardNumber, "");
                }
                var dataRows = this._currentDb.GetDataTable(query);
                for (int i = 0; i < dataRows.Rows.Count; ++i)
                {
                    var prepaidExtract = new PrepaidCardExtractBE();
                    DateTime tempDateTime;
                    if (!DateTime.TryParse(dataRows.Rows[i]["CreationDate"].ToString(), out tempDateTime))
                    {
                        prepaidExtract.CreationDateHolder = "???";
                    }
                    else
                    {
                        prepaidExtract.CreationDateHolder = tempDateTime.ToString("yyyy-MM-dd");
                    }
                    prepaidExtract.CreationTimeHolder = tempDateTime.ToString("HH:mm");
                    prepaidExtract.DocumentTypeId = Convert.ToInt32(dataRows.Rows[i]["DocumentTypeId"].ToString());
                    prepaidExtract.DocumentTypeKeyId = dataRows.Rows[i]["documentkeyid"].ToString();
                    prepaidExtract.SerieId = Convert.ToInt32(dataRows.Rows[i]["SerieId"].ToString());
                    prepaidExtract.Number = Convert.ToInt32(dataRows.Rows[i]["Number"].ToString());
                    prepaidExtract.DocumentValue = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Total"].ToString(), 0);
                    prepaidExtract.Terminal = Convert.ToInt32(dataRows.Rows[i]["Terminal"].ToString());
                    prepaidExtract.Bar = Convert.ToInt32(dataRows.Rows[i]["Bar"].ToString());
                    prepaidExtract.EmployeeNumber = Convert.ToInt32(dataRows.Rows[i]["CloseUserId"].ToString());
                    prepaidExtract.ItemKeyId = dataRows.Rows[i]["ItemKeyId"].ToString();
                    prepaidExtract.ItemDescription = dataRows.Rows[i]["ItemDescription"].ToString();
                    prepaidExtract.Quantity = StringUtils.StringToDecimalIgnoreErrors(dataRows.Rows[i]["Quantity"].ToString(), 0);
                    var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == prepaidExtract.EmployeeNumber);
                    if (user != null)
                    {
                        prepaidExtract.EmployeeName = user.Name;
                    }
                    else
                    {
                        prepaidExtract.EmployeeName = "";
                    }
                    resultList.Add(prepaidExtract);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }

            return resultList;
        }

        /// <summary>
        /// For each card, adds up the totals of its FCNs created on the configured session date and
        /// matches the card to an active series of type 2 or 3 with a positive MinConsumption.
        /// Cards below the minimum whose number exists in xconfigsalezonesareaobjects are returned.
        /// For example, a minimum of 30 with FCNs of 12 and 5 gives CurrentConsumption 17 and
        /// MinimumConsumption 30. Cards with no FCN that day, or with no matching series, are not
        /// returned.
        /// </summary>
        public List<PrepaidCardToApplyMinimumConsumptionBE> GetPrepaidToApplyMinimumConsumption()
        {
            var resultList = new List<PrepaidCardToApplyMinimumConsumptionBE>();
            var query = @"
            select * from
                (
                select
                    dh.salezoneareaobjectid as number,
                    sd.MinConsumption as MinConsumption,
                    sd.SerieType as SerieType,
                    sum(dh.total) as total
                    from documentsheaders dh
                    left join seriesdiscount sd on
                        dh.salezoneareaobjectid >= sd.startserie 
                        and dh.salezoneareaobjectid <= sd.endserie 
                        and sd.active = 1 
                        and (sd.SerieType = 2 or sd.SerieType = 3)
                        and sd.MinConsumption > 0
                    where
                        date(dh.creationdate) = date('{0}')
                        and dh.documentkeyid = 'FCN'
                    group by
                        dh.salezoneareaobjectid
                ) tabx
                where
                    minconsumption > total
                    and number in (select id from xconfigsalezonesareaobjects);
                ";
            try
            {
                query = string.Format(query, GlobalVars.GlobalXConfigBE.SessionDate.ToString("yyyy-MM-dd"));
                var dataTable = this._currentDb.GetDataTable(query);
                PrepaidCardToApplyMinimumConsumptionBE toApplyMinConsumption = null;
                for (int i = 0; i < dataTable.Rows.Count; ++i)
                {
                    toApplyMinConsumption = new PrepaidCardToApplyMinimumConsumptionBE();
                    toApplyMinConsumption.Number = Convert.ToInt32(dataTable.Rows[i]["Number"].ToString());
                    toApplyMinConsumption.SerieType = (SeriesDiscountType)Convert.ToInt32(dataTable.Rows[i]["SerieType"].ToString());
                    toApplyMinConsumption.CurrentConsumption = Convert.ToDecimal(dataTable.Rows[i]["Total"].ToString());
                    toApplyMinConsumption.MinimumConsumption = Convert.ToDecimal(dataTable.Rows[i]["MinConsumption"].ToString());
                    resultList.Add(toApplyMinConsumption);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }
            return resultList;
        }

        /// <summary>
        /// Finds the entity that owns a card; serie must not be null. VIP cards use the entity
        /// linked by card number. Prepaid cards use the key of the first open FCR, or "0" when
        /// there is none. Other cards use the board's CustomerKeyId. Keys are compared trimmed and
        /// ignoring case, and an unresolved key gives null.
        /// </summary>
        public Entity GetCardEntity(int cardNumber, SeriesDiscountBE serie)
        {
            Entity result = null;
            string keyId = string.Empty;
            if (serie.SerieType == SeriesDiscountType.VIPCard)
            {
                return GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber == cardNumber);
            }
            if (serie.SerieType == SeriesDiscountType.PrePaidCard)
            {
                var documents = this.GetAvailablePrepaidFCR(cardNumber);
                if (documents != null && documents.Count > 0)
                {
                    keyId = documents[0].EntityKeyId;
                }
                else
                {
                    // Key "0" resolves to the entity with that key if it is cached, the same
                    // entity the transfer code uses as its default customer.
                    keyId = "0";
                }
            }
            else
            {
                var boardProvider = new SaleZoneAreaObjectProvider(this._currentDb);
                var boardBe = boardProvider.Get(cardNumber);
                if (boardBe != null && !string.IsNullOrEmpty(boardBe.CustomerKeyId))
                {
                    keyId = boardBe.CustomerKeyId;
                }
            }
            if (!string.IsNullOrEmpty(keyId))
            {
                result = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.Trim().ToUpper() == keyId.Trim().ToUpper());
            }

            return result;
        }

        /// <summary>
        /// Loads both boards through SaleZoneAreaObjectBO and passes them on. Any failure is logged
        /// and rethrown.
        /// </summary>
        public void TransferCardBalance(int sourceCardNumber, int destinationCardNumber, decimal valueToTransfer, bool fromExternalDevice)
        {
            try
            {
                var tablesProvider = new SaleZoneAreaObjectBO(this._currentDb);
                var sourceCard = tablesProvider.DbSelect(sourceCardNumber);
                var destinationCard = tablesProvider.DbSelect(destinationCardNumber);
                this.TransferCardBalance(sourceCard, destinationCard, valueToTransfer, fromExternalDevice);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw;
            }
        }

        /// <summary>
        /// Moves value from one card to another. Both cards are validated, and the source is
        /// drained through RegisterConsumption in one chunk per open FCR. The NCC lines collected
        /// on the way are passed to RegisterPrePayment on the destination for the full amount, with
        /// no bonus. For a VIP source, each FCR touched is also posted to the checking account as a
        /// debit. For example, transferring 70 from FCRs with 30 and 50 due consumes 30, then 40,
        /// and loads 70 onto the destination.
        /// </summary>
        public void TransferCardBalance(SaleZoneAreaObjectBE sourceCard, SaleZoneAreaObjectBE destinationCard, decimal valueToTransfer, bool fromExternalDevice)
        {
            SeriesDiscountBE sourceCardSerie = null;
            SeriesDiscountBE destinationCardSerie = null;

            var tablesBo = new TableManager(this._currentDb);
            if (sourceCard != null)
            {
                sourceCardSerie = tablesBo.GetSeriesDiscountForTable(sourceCard.Id);
            }

            if (destinationCard != null)
            {
                destinationCardSerie = tablesBo.GetSeriesDiscountForTable(destinationCard.Id);
            }

            this.ValidateTransferSourceCard(sourceCardSerie, sourceCard, valueToTransfer);
            this.ValidateTransferDestinationCard(destinationCardSerie, destinationCard);

            // Both customers start as the entity with key "0"; First throws when it is not cached.
            // The destination starts as a clone of it.
            var sourceEntityBe = GlobalVars.GlobalListEntity.First(o => o.KeyId == "0");
            //Operar sobre o cartao de origem
            var destinationEntityBe = sourceEntityBe.Clone();
            if (sourceCardSerie == null)
            {
                throw new InvalidOperationException("No Series for Source Card was found.");
            }

            if (destinationCardSerie == null)
            {
                throw new InvalidOperationException("No Series for Destination Card was found.");
            }

            if (sourceCardSerie.SerieType == SeriesDiscountType.VIPCard)
            {
                // A VIP source uses the entity linked to its card number; First throws when there
                // is none, which validation has already ruled out.
                sourceEntityBe = GlobalVars.GlobalListEntity.First(o => o.CustomerCardNumber == sourceCard.Id);
            }

            List<DocumentHeaderBE> listFCR;
            if (sourceCardSerie.SerieType == SeriesDiscountType.VIPCard)
                listFCR = this.GetAvailableVIPFCR(sourceEntityBe.KeyId);
            else
                listFCR = this.GetAvailablePrepaidFCR(sourceCard.Id);

            decimal remainingToTransfer = valueToTransfer;
            // The payment type of the first open FCR is reused for the destination load, with a
            // fallback to the first payment type in the list.
            int paymentTypeIdForTransfer = listFCR[0].PaymentType;

            // GlobalCustomer is set to the source while draining and to the destination before the
            // load, and stays set to the destination afterwards.
            GlobalVars.GlobalCustomer = sourceEntityBe;
            var provDocHeader = new SalesDocumentProvider(this._currentDb);
            var sourceClosureBodys = new List<DocumentBodyBE>();
            for (int i = 0; i < listFCR.Count; ++i)
            {
                // Strictly greater means the whole FCR is consumed and the loop goes on. Equal or
                // smaller consumes only the rest and stops.
                if (remainingToTransfer > listFCR[i].DueValue)
                {
                    remainingToTransfer -= listFCR[i].DueValue;
                    // RegisterConsumption starts again from the oldest open FCR, and the earlier
                    // ones are already at 0, so consuming this FCR's due value empties exactly
                    // this FCR.
                    var closureBodies = this.RegisterConsumption(GlobalVars.GlobalXConfigBE, GlobalVars.GlobalEmployeeNumber, sourceCard.Id, listFCR[i].DueValue, fromExternalDevice);
                    if (closureBodies != null && closureBodies.Count > 0)
                    {
                        sourceClosureBodys.AddRange(closureBodies);
                    }
                    if (sourceCardSerie.SerieType == SeriesDiscountType.VIPCard)
                        provDocHeader.SendToCheckingAccount(listFCR[i], CheckingAccountType.Debit, "Transf:" + destinationCard.Id.ToString(), sourceEntityBe, true);
                }
                else
                {
                    var closureBodies = this.RegisterConsumption(GlobalVars.GlobalXConfigBE, GlobalVars.GlobalEmployeeNumber, sourceCard.Id, remainingToTransfer, fromExternalDevice);
                    if (closureBodies != null && closureBodies.Count > 0)
                    {
                        sourceClosureBodys.AddRange(closureBodies);
                    }
                    if (sourceCardSerie.SerieType == SeriesDiscountType.VIPCard)
                        provDocHeader.SendToCheckingAccount(listFCR[i], CheckingAccountType.Debit, "Transf:" + destinationCard.Id.ToString(), sourceEntityBe, true);
                    remainingToTransfer = 0.0M;
                }
                if (remainingToTransfer <= 0.0M)
                {
                    break;
                }
            }

            //Criar o novo documento no destino
            if (destinationCardSerie.SerieType == SeriesDiscountType.VIPCard)
            {
                // A VIP destination is loaded for its own entity; validation ensures one exists.
                destinationEntityBe = GlobalVars.GlobalListEntity.Find(o => o.CustomerCardNumber == destinationCard.Id);
            }

            var paymentType = GlobalVars.GlobalListPaymentType.Find(o => o.Id == paymentTypeIdForTransfer) ?? GlobalVars.GlobalListPaymentType[0];

            GlobalVars.GlobalCustomer = destinationEntityBe;

            // No fee configuration, cashier account or payment details are passed, so ProcessFees
            // does nothing and the whole transferred value becomes the destination's FCR line.
            var prePaymentInfo = new PrePaymentInfo
            {
                XConf = GlobalVars.GlobalXConfigBE,
                CardNumber = destinationCard.Id,
                Amount = valueToTransfer,
                Bonus = 0,
                Description = "Transf.Saldo",
                PaymentType = paymentType,
                FromExternalDevice = fromExternalDevice,
                NccList = sourceClosureBodys,
                EmployeeNumber = GlobalVars.GlobalEmployeeNumber,
                Customer = GlobalVars.GlobalCustomer
            };
            // A simplified destination goes through the non-fiscal path, where the collected NCC
            // lines are not used.
            RegisterPrePayment(prePaymentInfo);
        }

        /// <summary>
        /// Checks, in this order: the card exists, it belongs to a prepaid-enabled series, the
        /// value does not exceed GetBalance, and a VIP card has a linked entity. The first check
        /// that fails decides which translated message is thrown.
        /// </summary>
        public void ValidateTransferSourceCard(SeriesDiscountBE cardSerie, SaleZoneAreaObjectBE card, decimal transferValue)
        {
            if (card == null)
            {
                throw new Exception(Language.Translate(43346));
            }

            if (cardSerie == null || !cardSerie.PrepaidCards)
            {
                throw new Exception(Language.Translate(43347));
            }

            if (transferValue > this.GetBalance(card.Id))
            {
                throw new Exception(Language.Translate(43348));
            }

            if (cardSerie.SerieType == SeriesDiscountType.VIPCard && GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber == card.Id) == null)
            {
                throw new Exception(Language.Translate(43349));
            }
        }

        /// <summary>
        /// Looks the series up again by card id, then requires a prepaid-enabled series and, for
        /// VIP cards, a linked entity.
        /// </summary>
        public void ValidateTransferDestinationCard(SeriesDiscountBE cardSerie, SaleZoneAreaObjectBE card)
        {
            if (card == null)
            {
                throw new Exception(Language.Translate(43352));
            }

            var tablesBo = new TableManager(this._currentDb);
            var destinationCardSerie = tablesBo.GetSeriesDiscountForTable(card.Id);
            if (destinationCardSerie == null || !destinationCardSerie.PrepaidCards)
            {
                throw new Exception(Language.Translate(43353));
            }

            if (destinationCardSerie.SerieType == SeriesDiscountType.VIPCard && GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCardNumber == card.Id) == null)
            {
                throw new Exception(Language.Translate(43354));
            }
        }

        public void RegisterCheckingAccountTransfer(Entity entity, int destinationCardId, decimal transferValue)
        {
            // A missing entity, or the entity with key "0", ends here with nothing built.
            if (entity == null || entity.KeyId == "0")
            {
                return;
            }

            var checkingAccountCustomersBe = new CheckingAccountCustomersBE();
            checkingAccountCustomersBe.CustomerKeyId = entity.KeyId;
            checkingAccountCustomersBe.CustomerName = entity.Name;
            checkingAccountCustomersBe.Description = "Transf:" + destinationCardId.ToString();
        }
    }
}
