/*
 * Synchronises the local point-of-sale database with the back-office database reached through
 * SageDatabase, in both directions. The parameterless constructor runs a full pass: it pushes
 * recently changed local customers and items, imports back-office customers, families and items,
 * posts local sales documents created since Config.LastSync, and finally saves the new LastSync.
 * The price mapping loaded from SageConfig.json decides which back-office price slot fills each
 * local price field. Import steps share EntitiesCount and SageConnectorSyncEvent to report
 * progress. The user, address, barcode and contract imports and the lookup methods are public and
 * are not run by either constructor.
 */
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using System.IO;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Holds the connection settings in Config and gives every step its own SageDatabase built from
    /// them. Most steps log or print an exception and rethrow it, so a failing step stops the
    /// sequence that called it.
    /// </summary>
    public class SageConnector
    {
        /// <summary>
        /// Maps each local price field to an index in the price arrays returned by
        /// SageDatabase.GetPricesForItemID. Price0 feeds the purchase prices, and Price1 to Price5
        /// feed RetailPrice1 to RetailPrice5 together with their net prices. An index outside an
        /// array's bounds imports that price as 0.
        /// </summary>
        public struct PriceConfiguration
        {
            public int Price0
            {
                get;
                set;
            }
            public int Price1
            {
                get;
                set;
            }
            public int Price2
            {
                get;
                set;
            }
            public int Price3
            {
                get;
                set;
            }
            public int Price4
            {
                get;
                set;
            }
            public int Price5
            {
                get;
                set;
            }
            public int WorkstationId
            {
                get;
                set;
            }
            public int XDTerminal
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Uses the given settings as they are and only loads the price mapping. It neither reads
        /// settings from the database nor runs any sync step, so the caller invokes the steps it
        /// needs.
        /// </summary>
        public SageConnector(SageConfigBE config)
        {
            Config = config;
            try
            {
                this.priceConfig = new PriceConfiguration();
                // The file is opened by a relative path, so it is resolved against the process's
                // current directory. Without the file, each price field maps to the slot with the
                // same number (Price3 takes slot 3), WorkstationId is 1 and XDTerminal keeps 0.
                if (!File.Exists("SageConfig.json"))
                {
                    priceConfig.Price0 = 0;
                    priceConfig.Price1 = 1;
                    priceConfig.Price2 = 2;
                    priceConfig.Price3 = 3;
                    priceConfig.Price4 = 4;
                    priceConfig.Price5 = 5;
                    priceConfig.WorkstationId = 1;
                }
                else
                {
                    var content = File.ReadAllText("SageConfig.json");
                    // Properties missing from the JSON stay 0. For example, a file that sets only
                    // Price1 leaves Price0 and Price2 to Price5 pointing at slot 0.
                    priceConfig = JsonConvert.DeserializeObject<PriceConfiguration>(content);
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is logged and rethrown, so the constructor fails and
                // the caller gets no instance.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads settings from the local database and runs a complete sync inside the constructor,
        /// but only when ConfigSelect reports success. All of this happens before the caller
        /// receives the object, so no handler can be attached to SageConnectorSyncEvent yet and
        /// these steps raise no progress events.
        /// </summary>
        public SageConnector()
        {
            Config = new SageConfigBE();
            if (Db.CurrentDatabase.ConfigSelect(Config))
            {
                try
                {
                    this.priceConfig = new PriceConfiguration();
                    if (!File.Exists("SageConfig.json"))
                    {
                        // As in the other constructor, Price0 stays 0 and Price1..Price5 map to
                        // slots 1..5.
                        priceConfig.Price1 = 1;
                        priceConfig.Price2 = 2;
                        priceConfig.Price3 = 3;
                        priceConfig.Price4 = 4;
                        priceConfig.Price5 = 5;
                        priceConfig.WorkstationId = 1;
                    }
                    else
                    {
                        var content = File.ReadAllText("SageConfig.json");
                        this.priceConfig = JsonConvert.DeserializeObject<PriceConfiguration>(content);
                    }

                    // The push steps run first, so they compare against the LastSync loaded above
                    // before anything in this pass changes it.
                    insertSageCustomers();
                    insertSageItems();

                    insertXDCustomers();
                    // Families are imported before items because each item's GroupId is taken from
                    // the back-office FamilyID.
                    insertXDFamilies();
                    insertXDItems();

                    // Posting documents sets documentsWindowEnd. That has to happen before the
                    // value is copied into LastSync below, or the default DateTime would be
                    // stored.
                    insertSageDocuments();
                    // LastSync moves to the end of the document window only after every step above
                    // returned without an exception. A throwing step skips this save, so the next
                    // run repeats the same window. Per-document failures inside
                    // insertSageDocuments return false instead of throwing, so those documents
                    // still end up behind the new LastSync.
                    Config.LastSync = documentsWindowEnd;
                    ConfigProvider prov = new ConfigProvider();
                    // Saved with false, the flag this class passes when updating an existing
                    // record.
                    prov.Save(Config, false);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw ex;
                }
            }
        }

        #region Event
        /// <summary>
        /// count is the 1-based position of the record just processed within the current step, and
        /// status is that record's name or description. Pair count with EntitiesCount to show
        /// progress.
        /// </summary>
        public delegate void SageConnectorSyncEventHandler(int count, string status);
        #endregion

        public event SageConnectorSyncEventHandler SageConnectorSyncEvent;

        /// <summary>
        /// Each import step sets this to its number of source rows before its loop starts. It
        /// therefore describes the most recent import step and is overwritten by the next one.
        /// </summary>
        public int EntitiesCount
        {
            get;
            set;
        }
        /// <summary>
        /// Back-office connection settings plus LastSync, the timestamp that decides what the push
        /// steps and document posting treat as new.
        /// </summary>
        public SageConfigBE Config
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by either constructor before insertXDItems reads it.
        /// </summary>
        private PriceConfiguration priceConfig;

        /// <summary>
        /// Upper bound of the document window. insertSageDocuments sets it to DateTime.Now, and the
        /// parameterless constructor stores it as the next LastSync. It holds the default DateTime
        /// until insertSageDocuments runs.
        /// </summary>
        private DateTime documentsWindowEnd;

        /// <summary>
        /// Pushes local customers changed since the last sync that are not yet in the back office.
        /// Changes to customers that already exist there are not sent. Errors are logged and
        /// rethrown, so a failure here stops the rest of the sync.
        /// </summary>
        public void insertSageCustomers()
        {
            try
            {

                SageDatabase sbase = new SageDatabase(Config);

                List<Entity> lst = Db.CurrentDatabase.CustomerSelectAll();
                foreach (Entity customer in lst)
                {
                    // The stamp must be strictly later than LastSync, so a customer stamped
                    // exactly at LastSync is not sent.
                    if (customer.SyncStamp.CompareTo(Config.LastSync) > 0)
                    {
                        if (!sbase.CustomerExists(customer.KeyId))
                        {
                            sbase.AddCustomer(customer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Imports every back-office customer row into the local database, creating or updating by
        /// KeyId, which holds the back-office CustomerID. The Entity saved is built fresh from the
        /// row; only its Id comes from an existing local record.
        /// </summary>
        public void insertXDCustomers()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllCustomers();
                // Each tuple pairs a back-office PaymentID (Item1) with a value (Item2) that is
                // matched below against the IncrementDays of local payment modes.
                List<Tuple<int, int>> payments = sbase.GetPayments();
                Entity customer;

                EntityProvider customerProvider = new EntityProvider();
                int count = 1;
                EntitiesCount = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    customer = new Entity();
                    customer.KeyId = row["CustomerID"].ToString();

                    customer.Name = row["OrganizationName"].ToString();
                    // An empty KeyFederalTaxID, or one equal to "0", is replaced by the fixed
                    // value 999999990.
                    customer.Vat = ((!string.IsNullOrEmpty(row["KeyFederalTaxID"].ToString()) && row["KeyFederalTaxID"].ToString() != "0") ? row["KeyFederalTaxID"].ToString() : "999999990");


                    // Telephone1 fills both ContactPhone and Phone1.
                    customer.ContactPhone = row["Telephone1"].ToString();
                    customer.Phone1 = row["Telephone1"].ToString();
                    customer.Phone2 = row["Telephone2"].ToString();
                    customer.Phone3 = row["Telephone3"].ToString();
                    customer.Phone4 = row["Telephone4"].ToString();
                    customer.MobilePhone1 = row["MobileTelephone1"].ToString();
                    customer.MobilePhone2 = row["MobileTelephone2"].ToString();
                    customer.Fax1 = row["Fax"].ToString();
                    // PriceLineID must hold an integer string. An empty or non-numeric value
                    // throws and aborts the whole import through the outer catch.
                    customer.PriceLine = Convert.ToInt32(row["PriceLineID"].ToString());
                    customer.Country = Localization.ConvertToISOAplha2(row["countryId"].ToString());
                    customer.EntityType = 0;

                    // A new customer gets a single type entry with Id 0, matching EntityType 0
                    // above.
                    if (customer.Types == null || customer.Types.Count == 0)
                    {
                        customer.Types = new Dictionary<int, EntityTypes>();
                        customer.Types.Add(0, new EntityTypes() { Id = 0, Description = Localization.Language.Translate(4235) });
                    }

                    customer.Address = row["AddressLine1"].ToString();
                    // The second address line is stored as State.
                    customer.State = row["AddressLine2"].ToString();

                    // The back-office PostalCode column holds the code followed by the city.
                    // Characters are copied into PostalCode up to the first letter, and everything
                    // from that letter on becomes City. For example, "1234567 North" gives
                    // PostalCode "1234567 " and City "North". Digits after the first letter stay
                    // in City, and a value with no letters leaves City unset.
                    if(!string.IsNullOrEmpty(row["PostalCode"].ToString()))
                    {
                        for (int i = 0; i < row["PostalCode"].ToString().Length; i++)
                        {
                            if(!char.IsLetter(row["PostalCode"].ToString()[i]))
                            {
                                customer.PostalCode = customer.PostalCode + row["PostalCode"].ToString()[i];
                            }
                            else
                            {
                                customer.City = row["PostalCode"].ToString().Substring(i, row["PostalCode"].ToString().Length - i);
                                break;
                            }

                        }

                        if (!string.IsNullOrEmpty(customer.PostalCode))
                        {
                            customer.PostalCode = customer.PostalCode.Trim();
                            // Spaces are removed before the length check. So "1234 567" becomes
                            // "1234567" and then "1234-567", while a code of four characters or
                            // fewer gets no dash.
                            customer.PostalCode = customer.PostalCode.Replace(" ", "");
                            if (customer.PostalCode.Length > 4)
                            {
                                if (!customer.PostalCode.Contains("-"))
                                {
                                    customer.PostalCode = customer.PostalCode.Insert(4, "-");
                                }
                            }
                            if (customer.PostalCode.Length > 0)
                            {
                                // A code ending in a dash, such as "1234-", is completed to
                                // "1234-000". A five-digit code like "12345" becomes "1234-5" and
                                // is left as is.
                                if (customer.PostalCode[customer.PostalCode.Length - 1] == '-')
                                {
                                    customer.PostalCode += "000";
                                }
                            }
                        }
                    }

                    // Finds the local payment mode in two hops: PaymentID to its tuple, then the
                    // tuple's Item2 to the first local mode with the same IncrementDays. If either
                    // lookup misses, DefaultPaymentMode is not set.
                    var payment = payments.FirstOrDefault(x => x.Item1 == Convert.ToInt32(row["PaymentID"]));
                    if(payment != null)
                    {
                        var defaultpaymentmode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == payment.Item2);
                        if (defaultpaymentmode != null)
                        {
                            customer.DefaultPaymentMode = defaultpaymentmode.Id;
                        }
                    }

                    customer.SalesMan = Convert.ToInt32(row["SalesmanID"]);

                    // Upsert keyed on the back-office CustomerID. An existing local record lends
                    // its Id and is saved with false; otherwise the customer is saved with true as
                    // a new record.
                    Entity tmp = customerProvider.Get(customer.KeyId);
                    if (tmp != null)
                    {
                        customer.Id = tmp.Id;
                        customerProvider.Save(customer, false);
                    }
                    else { customerProvider.Save(customer, true); }

                    // count starts at 1 and only advances while a handler is attached.
                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, customer.Name);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors in this step go to the console rather than to Log before being rethrown.
                Console.WriteLine(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Pushes local items whose SyncStamp is strictly later than LastSync to the back office.
        /// It skips SERVICING items and any KeyId the back office already has, so changes to
        /// existing back-office items are not sent.
        /// </summary>
        public void insertSageItems()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);

                List<ItemBE> lst = Db.CurrentDatabase.GetAllItems();
                foreach (ItemBE item in lst)
                {
                    if (item.SyncStamp > Config.LastSync && item.ItemType != (int)ItemType.SERVICING)
                    {
                        if (!sbase.ItemExists(item.KeyId))
                        {
                            sbase.AddItem(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Imports every back-office item row and creates or updates the local item by KeyId, the
        /// back-office ItemID. Prices are fetched per item through GetPricesForItemID and placed
        /// according to priceConfig.
        /// </summary>
        public void insertXDItems()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);

                DataSet ds = sbase.GetAllItems();
                ItemBE item;

                ItemProvider taxprov = new ItemProvider();
                EntitiesCount = ds.Tables[0].Rows.Count;
                int count = 1;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    item = new ItemBE();
                    item.KeyId = row["ItemID"].ToString();

                    // Only the exact string "1" marks a scale item (ItemType 1); anything else,
                    // including an empty value, gives 0.
                    item.ItemType = (row["ReadQuantityFromScale"].ToString() == "1" ? 1 : 0);
                    item.Barcode = row["BarCode"].ToString();
                    item.UnitOfSale = 1;
                    // Reverse lookup in XDToSageTaxes: it finds the local tax whose mapped
                    // back-office group equals TaxableGroupID. With no match, FirstOrDefault
                    // yields the default pair, so Tax1 gets the default key value. All five tax
                    // slots share this one tax.
                    item.Tax1 = Config.XDToSageTaxes
                        .FirstOrDefault(x => x.Value == Convert.ToInt32(row["TaxableGroupID"].ToString())).Key;

                    item.Tax2 = item.Tax1;
                    item.Tax3 = item.Tax1;
                    item.Tax4 = item.Tax1;
                    item.Tax5 = item.Tax1;
                    item.ShortName1 = row["ShortDescription"].ToString();

                    // Short names are cut to 20 characters and descriptions to 200.
                    if (item.ShortName1.Length > 20)
                    {
                        item.ShortName1 = item.ShortName1.Substring(0, 20);
                    }

                    item.Description = row["Description"].ToString();
                    if(item.Description.Length > 200)
                    {
                        item.Description = item.Description.Substring(0, 200);
                    }
                    var purchasePrices = new decimal[6];
                    var purchaseNetPrices = new decimal[6];
                    // The out arrays replace the ones allocated above. When the lookup returns
                    // false, all price fields keep ItemBE's defaults.
                    if (sbase.GetPricesForItemID(item.KeyId, out purchasePrices, out purchaseNetPrices))
                    {

                        // Each slot is read inside its own try, so an out-of-range mapping index
                        // zeroes only that price pair. For example, with Price2 = 3, RetailPrice2
                        // and NetPrice2 take element 3 of their arrays.
                        try { item.PurchasePrice = purchasePrices[priceConfig.Price0]; item.PurchaseNetPrice = purchaseNetPrices[priceConfig.Price0]; }
                        catch (Exception) { item.PurchasePrice = 0; item.PurchaseNetPrice = 0; }

                        try { item.RetailPrice1 = purchasePrices[priceConfig.Price1]; item.NetPrice1 = purchaseNetPrices[priceConfig.Price1]; }
                        catch (Exception) { item.RetailPrice1 = 0; item.NetPrice1 = 0; }
                        try { item.RetailPrice2 = purchasePrices[priceConfig.Price2]; item.NetPrice2 = purchaseNetPrices[priceConfig.Price2]; }
                        catch (Exception) { item.RetailPrice2 = 0; item.NetPrice2 = 0; }
                        try { item.RetailPrice3 = purchasePrices[priceConfig.Price3]; item.NetPrice3 = purchaseNetPrices[priceConfig.Price3]; }
                        catch (Exception) { item.RetailPrice3 = 0; item.NetPrice3 = 0; }
                        try { item.RetailPrice4 = purchasePrices[priceConfig.Price4]; item.NetPrice4 = purchaseNetPrices[priceConfig.Price4]; }
                        catch (Exception) { item.RetailPrice4 = 0; item.NetPrice4 = 0; }
                        try { item.RetailPrice5 = purchasePrices[priceConfig.Price5]; item.NetPrice5 = purchaseNetPrices[priceConfig.Price5]; }
                        catch (Exception) { item.RetailPrice5 = 0; item.NetPrice5 = 0; }
                    }
                    // FamilyID is stored directly as GroupId. insertXDFamilies uses the same value
                    // as the group Id.
                    item.GroupId = Convert.ToInt32(row["FamilyID"].ToString());
                    item.StockControl = Convert.ToBoolean(row["StockManagement"]);
                    // Same upsert as for customers: an existing record's Id is reused and saved
                    // with false, otherwise the item is inserted with true.
                    ItemBE tmp = taxprov.Get(item.KeyId);

                    if (tmp != null)
                    {
                        item.Id = tmp.Id;
                        taxprov.Save(item, false);
                    }
                    else { taxprov.Save(item, true); }

                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, item.Description);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Imports back-office barcodes as local ItemBarcodeBE rows and always saves with true, the
        /// flag this class uses for new records. Nothing here checks for an existing barcode first.
        /// Exceptions reach the caller without being logged here.
        /// </summary>
        public void insertXDItemBarcodes()
        {
            SageDatabase sbase = new SageDatabase(Config);

            DataSet ds = sbase.GetAllBarcodes();
            ItemBarcodeBE itembarcode = new ItemBarcodeBE();
            ItemBarcodeProvider itembarcodeprov = new ItemBarcodeProvider();
            EntitiesCount = ds.Tables[0].Rows.Count;
            int count = 1;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                itembarcode = new ItemBarcodeBE();

                itembarcode.ItemKeyId = row["ItemId"].ToString();
                itembarcode.Barcode = row["Positemid"].ToString();
                itembarcode.Description = row["description"].ToString();
                itembarcode.Quantity = Convert.ToInt32(row["quantity"]);
                itembarcode.BarcodeType = Convert.ToInt32(row["BarcodeType"]);

                decimal salePrice = 0;
                // A price is set only when its text parses as a decimal; otherwise it keeps its
                // default. salePrice feeds NetPrice and TaxIncludedSalePrice feeds RetailPrice.
                if (StringUtils.TryGetDecimal(row["salePrice"].ToString(), out salePrice))
                {
                    itembarcode.NetPrice = (decimal)salePrice;
                }

                decimal valueIncludedPrice = 0;
                if (StringUtils.TryGetDecimal(row["TaxIncludedSalePrice"].ToString(),
                    out valueIncludedPrice)) { itembarcode.RetailPrice = valueIncludedPrice; }

                // Any back-office type other than 1, 2 or 3, including 0, falls back to UPC.
                switch (itembarcode.BarcodeType)
                {
                    case 1:
                        itembarcode.BarcodeType = (int)BarCodeType.QR; //qr
                        break;
                    case 2:
                        itembarcode.BarcodeType = (int)BarCodeType.DATAMATRIX; //data
                        break;
                    case 3:
                        itembarcode.BarcodeType = (int)BarCodeType.EAN; //ean
                        break;
                    default:
                        itembarcode.BarcodeType = (int)BarCodeType.UPC; //upc
                        break;

                }

                itembarcodeprov.Save(itembarcode, true);
                if (SageConnectorSyncEvent != null)
                {
                    SageConnectorSyncEvent(count++, itembarcode.Description);
                }
            }
        }

        /// <summary>
        /// Imports back-office families as local item groups, using the FamilyId itself as the
        /// group Id so that it matches the GroupId set by insertXDItems. An existing group keeps
        /// all its fields except Description, which is replaced; a new group is inserted.
        /// </summary>
        public void insertXDFamilies()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllFamilies();
                ItemGroupBE group;
                ItemGroupProvider provider = new ItemGroupProvider();
                int count = 1;
                EntitiesCount = ds.Tables[0].Rows.Count;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    group = new ItemGroupBE();
                    group.Id = Convert.ToInt32(row["FamilyId"].ToString()
                       );
                    group.Description = row["Description"].ToString();
                    // Descriptions are cut to 30 characters.
                    if (!string.IsNullOrEmpty(group.Description) && group.Description.Length > 30)
                    {
                        group.Description = group.Description.Substring(0, 30);
                    }
                    ItemGroupBE tmp = provider.Get(group.Id);
                    if (tmp != null)
                    {
                        tmp.Description = group.Description;
                        provider.Save(tmp, false);
                    }
                    else { provider.Save(group, true); }

                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, group.Description);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts each local sales document from the window between LastSync and now to the back
        /// office. Each document goes through a chain of steps, and each step runs only when the
        /// one before it reported success. Failures come back as false and are neither logged nor
        /// thrown here, while an exception from any call stops the loop and propagates.
        /// </summary>
        public void insertSageDocuments()
        {
            SalesDocumentProvider prov = new SalesDocumentProvider();
            SageDatabase sbase = new SageDatabase(Config);


            // Captured once, before the query, so this instant closes the current batch and,
            // through the constructor, opens the next one. A document created after this moment
            // falls into the next window.
            documentsWindowEnd = DateTime.Now;
            var headers = prov.GetAllHeaders(Config.LastSync, documentsWindowEnd, true);
            foreach (var header in headers)
            {
                var body = prov.GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");

                // The header is posted with its line count. Every later step for this document
                // depends on this call succeeding.
                var transactionSuccess = sbase.AddSaleTransaction(header, body.Count);

                // A customer ledger entry is added only when the document has an outstanding
                // amount and its transaction was posted.
                if (header.DueValue > 0)
                {
                    if (transactionSuccess)
                    {
                        sbase.AddCustomerLedgerAccount(header);
                    }
                }

                bool taxTransactionSuccess = false;

                if (transactionSuccess)
                {
                    // Groups body lines by tax id and rate so that one tax transaction is posted
                    // per pair; Max over the key fields simply returns the shared key value. For
                    // example, lines (tax 1, 23, total 10), (tax 1, 23, total 5) and (tax 2, 6,
                    // total 4) give two groups, with totals 15 and 4.
                    var res = from t in body
                              group t by new { t.TaxId, t.TaxValue } into z
                              select new
                              {
                                  taxId = z.Max(o => o.TaxId),
                                  taxValue = z.Max(o => o.TaxValue),
                                  total = z.Sum(o => o.Total),
                                  totalTaxes = z.Sum(o => o.TotalTaxes),
                                  totalIncome = z.Sum(o => o.TotalIncome)
                              };


                    TaxValueBE taxTrans;
                    foreach (var d in res)
                    {

                        taxTrans = new TaxValueBE();
                        taxTrans.TaxId = d.taxId;
                        taxTrans.TaxValue = d.taxValue;
                        taxTrans.Total = d.total;
                        taxTrans.TotalTaxes = d.totalTaxes;
                        taxTrans.TotalIncome = d.totalIncome;
                        // Each call overwrites taxTransactionSuccess, so the result of the last
                        // group decides whether the details below are written. A document with no
                        // body lines produces no groups and stays false, so nothing after this
                        // point runs for it.
                        taxTransactionSuccess = sbase.AddTaxTransaction(header, taxTrans);
                    }

                }

                bool detailSuccess = false;

                if (taxTransactionSuccess)
                {
                    // Line numbers sent to the back office are 1-based. For each line, the four
                    // calls run in order and stop at the first false, and the loop still moves on
                    // to the next line.
                    for (int i = 0; i < body.Count; i++)
                    {
                        if (sbase.AddSaleTransactionDetail(header, body[i], i + 1))
                        {
                            if (sbase.AddTaxTransactionDetail(header, body[i], i + 1))
                            {
                                if (sbase.UpdateItemStock(header, body[i].ItemKeyId, body[i].Quantity))
                                {
                                    if (sbase.AddStockHistory(header, body[i], i + 1))
                                    {
                                        // Becomes true once any single line completes all four
                                        // steps. A later failing line does not reset it.
                                        detailSuccess = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Tender lines for every payment recorded locally, and the document counter
                // update, are written only after at least one line was fully posted.
                if (detailSuccess)
                {
                    InvoicePaymentDetailProvider invoicepaymentprov = new InvoicePaymentDetailProvider();

                    var payments =
                        invoicepaymentprov.GetAllForDocument(header.Number, header.SerieId,
                        header.DocumentTypeId);

                    foreach (InvoicePaymentDetailsBE d in payments)
                    {
                        sbase.AddTenderLineItem(header, d);
                    }
                    sbase.UpdateDocumentCounter(header);
                }
            }
        }

        /// <summary>
        /// Imports back-office salesmen as local users, taking Id from SalesmanID. Each user gets
        /// an empty password, ChangePassword set to 1, and the supervisor, manager and admin flags.
        /// </summary>
        public void insertXDUsers()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllUsers();
                UserBE user;

                UserProvider userprov = new UserProvider();
                int count = 1;
                EntitiesCount = ds.Tables[0].Rows.Count;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    user = new UserBE();
                    user.Id = Convert.ToInt32(row["SalesmanID"].ToString());
                    user.Name = row["SalesmanName"].ToString();
                    user.Address = row["AddressLine1"].ToString();
                    user.State = row["AddressLine2"].ToString();
                    user.Country = Localization.ConvertToISOAplha2(row["CountryID"].ToString());
                    // The postal code is the text before the first space, and City is the text
                    // after it up to the next space. For example, "1234-567 North Bay" gives
                    // PostalCode "1234-567" and City "North".
                    string[] postalCodeCity = row["Postalcode"].ToString().Split(' ');

                    if (postalCodeCity.Length > 0)
                    {
                        user.PostalCode = postalCodeCity[0].Trim();
                    }
                    else
                    {
                        user.PostalCode = "0000-000";
                    }

                    if (postalCodeCity.Length > 1)
                    {
                        user.City = postalCodeCity[1];
                    }

                    user.MaxDiscount = StringUtils.StringToDecimal(row["MaximumDiscount"].ToString());
                    user.Commission = StringUtils.StringToDecimal(row["ComissionOnSale"].ToString());
                    user.Password = String.Empty;
                    user.ChangePassword = 1;
                    user.Supervisor = true;
                    user.Manager = true;
                    user.IsAdmin = true;

                    // The insert is tried first, and an exception from it, whatever the cause,
                    // falls back to an update with the same data. An exception from the update
                    // escapes to the outer catch.
                    try
                    {
                        userprov.Save(user, true);
                    }
                    catch
                    {
                        userprov.Save(user, false);
                    }

                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, user.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Imports back-office party addresses as EntityAddress rows. Each is linked to its
        /// customer through EntityKeyId, which takes the PartyID, and gets its Id from AddressID.
        /// </summary>
        public void insertXDAddress()
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllAddress();
                EntityAddress entityAddress;

                EntityAddressProvider entyAddress = new EntityAddressProvider();
                int count = 1;
                EntitiesCount = ds.Tables[0].Rows.Count;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    entityAddress = new EntityAddress();
                    entityAddress.EntityKeyId = row["PartyID"].ToString();
                    entityAddress.Id = Convert.ToInt32(row["AddressID"].ToString());
                    entityAddress.AddressLine1 = row["AddressLine1"].ToString();
                    entityAddress.AddressLine2 = row["AddressLine2"].ToString();
                    entityAddress.Country = Localization.ConvertToISOAplha2(row["CountryID"].ToString());
                    // Split the same way as for users: the first space-separated token is the
                    // postal code and the second is the city.
                    string[] postalCodeCity = row["Postalcode"].ToString().Split(' ');

                    if (postalCodeCity.Length > 0)
                    {
                        entityAddress.PostalCode = postalCodeCity[0].Trim();
                    }
                    else
                    {
                        entityAddress.PostalCode = "0000-000";
                    }

                    if (postalCodeCity.Length > 1)
                    {
                        entityAddress.City = postalCodeCity[1];
                    }

                    entityAddress.AddressType = Convert.ToInt32(row["AddressTypeCode"].ToString());

                    // Insert first and, on any exception, update instead, as for users.
                    try
                    {
                        entyAddress.Save(entityAddress, true);
                    }
                    catch
                    {
                        entyAddress.Save(entityAddress, false);
                    }

                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, entityAddress.AddressLine1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Imports back-office customer contracts as local covenant agreements, each with its item
        /// lines. documentsTypes and documentsSeries translate the contract's document and series
        /// codes to local ids, and a code missing from them gives 0. Every agreement is inserted
        /// with fresh Guids, and nothing here looks up an agreement from an earlier run.
        /// </summary>
        public void insertXDCovenantsAgreement(Dictionary<string, int> documentsTypes, Dictionary<string, int> documentsSeries)
        {
            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllCustomerContract();
                // All contract item rows are loaded once and then scanned in full for every
                // contract, so the work grows with contracts times item rows.
                DataSet ds_itens = sbase.GetAllCustomerContractItem();
                CovenantsAgreement coAg;

                CovenantsAgreementProvider coAgProv = new CovenantsAgreementProvider();
                int count = 1;
                EntitiesCount = ds.Tables[0].Rows.Count;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    coAg = new CovenantsAgreement();
                    coAg.Id = Guid.NewGuid();

                    coAg.Name = row["CUSTOMERCONTRACTID"].ToString();

                    coAg.Description = row["CUSTOMERCONTRACTID"].ToString();

                    int docSerieId = 0;
                    documentsSeries.TryGetValue(row["SERIALTOCREATE"].ToString(), out docSerieId);
                    coAg.DocumentSerie = docSerieId;

                    int docTypeId = 0;
                    documentsTypes.TryGetValue(row["DOCUMENTTOCREATE"].ToString(), out docTypeId);
                    coAg.DocumentType = docTypeId;

                    int periodicityValue = Convert.ToInt32(row["PERIODICITY"].ToString());
                    // Defaults to 1, so cases that set only the type, such as monthly or yearly,
                    // mean once every month or year.
                    coAg.PeriodicityValue = 1;

                    // Codes 2, 3, 4 and 8 mean every 2, 3, 6 and 4 months, 7 means every two
                    // weeks, and 0 takes its count from the DAYS column. Code 6 and any unlisted
                    // code leave PeriodicityType at its default with PeriodicityValue 1.
                    switch (periodicityValue)
                    {
                        case 0: //Dias
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.DAYS;
                            coAg.PeriodicityValue = Convert.ToInt32(row["DAYS"].ToString());
                            break;
                        case 1: //Mensalmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.MONTHS;
                            break;
                        case 2: //Bi Mensalmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.MONTHS;
                            coAg.PeriodicityValue = 2;
                            break;
                        case 3: //3 Mensalmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.MONTHS;
                            coAg.PeriodicityValue = 3;
                            break;
                        case 4: //Semestralmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.MONTHS;
                            coAg.PeriodicityValue = 6;
                            break;
                        case 5: //Anualmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.YEARS;
                            break;
                        case 6:
                            break;
                        case 7: //Quinzenalmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.WEEKS;
                            coAg.PeriodicityValue = 2;
                            break;
                        case 8: //Quadrimestralmente
                            coAg.PeriodicityType = (int)CovenantAgreementPeriodicity.MONTHS;
                            coAg.PeriodicityValue = 4;
                            break;

                    }

                    coAg.PaymentMode = Convert.ToInt32(row["PAYMENTID"].ToString());

                    coAg.IsGlobal = false;

                    // PRICELINEID is cast straight to CovenantAgreementPrices, so its numbers have
                    // to line up with that enum's values.
                    coAg.PriceType = (CovenantAgreementPrices)Convert.ToInt32(row["PRICELINEID"].ToString());
                    // Only the text FALSE, in any case, gives false. TRUE, an empty value or any
                    // other text gives true.
                    coAg.WithTax = (row["CONTRACTTAXINCLUDED"].ToString().Equals("FALSE",
                        StringComparison.InvariantCultureIgnoreCase) ? false : true);

                    coAg.CustomerCovenantAgreementId = Guid.NewGuid();

                    var lastdate = DateTime.MinValue;
                    // TryParse sets its out value to DateTime.MinValue on failure, so an
                    // unparsable date becomes MinValue.
                    DateTime.TryParse(row["LastContractDate"].ToString(), out lastdate);
                    coAg.LastProcessDate = lastdate;

                    var initialdate = DateTime.MinValue;
                    DateTime.TryParse(row["InitialDate"].ToString(), out initialdate);
                    coAg.InitialDate = initialdate;

                    var finaldate = DateTime.MaxValue;
                    // Only FinalDate is reset to MaxValue on failure, because TryParse writes
                    // MinValue there. A contract without a parsable end date is therefore treated
                    // as open-ended.
                    if (!DateTime.TryParse(row["FinalDate"].ToString(), out finaldate))
                    {
                        finaldate = DateTime.MaxValue;
                    }
                    coAg.FinalDate = finaldate;

                    var nextdate = DateTime.MinValue;
                    DateTime.TryParse(row["NextContractDate"].ToString(), out nextdate);
                    coAg.NextDate = nextdate;

                    coAg.EntityKeyId = row["CustomerID"].ToString();
                    coAg.Address = Convert.ToInt32(row["PartyAddressId"].ToString());

                    CovenantAgreementItem coAg_item;

                    coAg.ItemList = new List<CovenantAgreementItem>();

                    foreach (DataRow row_itens in ds_itens.Tables[0].Rows)
                    {
                        // An item row belongs to this contract when its CustomerID matches
                        // ignoring case and its CustomerContractID matches exactly, case included.
                        if (coAg.EntityKeyId.Equals(row_itens["CustomerID"].ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && coAg.Name.Equals(row_itens["CustomerContractID"].ToString()))
                        {
                            coAg_item = new CovenantAgreementItem();
                            coAg_item.ItemKeyId = row_itens["ItemId"].ToString();
                            coAg_item.Description = row_itens["ItemDescription"].ToString();
                            coAg_item.Quantity = StringUtils.StringToDecimal(row_itens["Quantity"].ToString());
                            coAg_item.UnitPrice = StringUtils.StringToDecimal(row_itens["UnitPrice"].ToString());
                            // NetPrice is also taken from UnitPrice.
                            coAg_item.NetPrice = StringUtils.StringToDecimal(row_itens["UnitPrice"].ToString());
                            coAg_item.TaxIncludedPrice = StringUtils.StringToDecimal(row_itens["TaxIncludedPrice"].ToString());
                            coAg_item.Discount = StringUtils.StringToDecimal(row_itens["Discount"].ToString());
                            coAg.ItemList.Add(coAg_item);
                        }
                    }

                    try
                    {

                        coAgProv.Save(coAg, true);

                    }
                    catch (Exception ex)
                    {
                        // An insert failure is printed here and printed again by the outer catch
                        // before it escapes.
                        Console.WriteLine(ex);
                        throw ex;
                    }

                    if (SageConnectorSyncEvent != null)
                    {
                        SageConnectorSyncEvent(count++, coAg.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Collects the distinct TransDocumentID codes used by contracts, each mapped to an empty
        /// string. A repeated code is kept once.
        /// </summary>
        public Dictionary<string, string> GetSageContractsDocumentsTypes()
        {

            try { 
            SageDatabase sbase = new SageDatabase(Config);
            DataSet ds = sbase.GetAllSageContractsDocumentsTypes();

            Dictionary<string, string> docstypes = new Dictionary<string, string>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var code = row["TransDocumentID"].ToString();

                if (!docstypes.ContainsKey(code))
                {
                    docstypes.Add(code, "");
                }
            }
            return docstypes;


               
            }catch(Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
                }
        }

        /// <summary>
        /// Returns each back-office taxable group as an (id, description) pair. Unlike the other
        /// methods, a failure is printed and returned as null instead of thrown, so callers have to
        /// check for null.
        /// </summary>
        public List<Tuple<int, string>> GetSageTaxableGroups()
        {
            try
            {
                var appTaxes = new List<Tuple<int, string>>();

                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetTaxableGroups();

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    var code = Convert.ToInt32(row["TaxableGroupId"].ToString());
                    var description = row["Description"].ToString();
                    appTaxes.Add(new Tuple<int, string>(code, description));
                }
                return appTaxes;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }

        }

        /// <summary>
        /// Collects the distinct contract series codes, each mapped to 0. The result has the same
        /// shape as the documentsSeries argument of insertXDCovenantsAgreement.
        /// </summary>
        public Dictionary<string, int> GetSageContractsDocumentsSeries()
        {

            try
            {
                SageDatabase sbase = new SageDatabase(Config);
                DataSet ds = sbase.GetAllSageContractsDocumentsSeries();

                Dictionary<string, int> docsseries = new Dictionary<string, int>();
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    var code = row["Series"].ToString();

                    if (!docsseries.ContainsKey(code))
                    {
                        docsseries.Add(code, 0);
                    }
                }
                return docsseries;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }



        }


    }
}
