/*
 * Moves data both ways between the XD database and a Sage database reached through SageDatabase,
 * which is built from Config. Push methods send XD customers, items and sales documents changed
 * after Config.LastSync into Sage, adding only what Sage lacks. Pull methods read whole Sage
 * tables into DataSets and map each row onto an XD entity, which is inserted or, when its key
 * already exists, updated. The parameterless constructor runs a full sync in a fixed order and
 * then stores the end of the document window as the new LastSync, so a failure anywhere leaves
 * LastSync unchanged. Pull methods set EntitiesCount before their loop and raise
 * SageConnectorSyncEvent once per row for progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RalnoRa;
using RalnoRa.Entities;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using System.IO;

namespace RalnoRa.Utils
{
    public class SageConnector
    {
        /// <summary>
        /// Raised once per processed row by the pull methods. count is the 1-based position of the
        /// row and status is a label such as the name or description just saved, so count over
        /// EntitiesCount gives progress: for example 3 and 10 for the third of ten rows.
        /// </summary>
        public delegate void SageConnectorSyncEventHandler(int count, string status);
        public event SageConnectorSyncEventHandler SageConnectorSyncEvent;

        /// <summary>
        /// Maps XD price slots to positions in the price arrays Sage returns for an item. Either
        /// constructor sets it and insertXDItems reads it.
        /// </summary>
        private PriceConfiguration priceConfig;

        /// <summary>
        /// Upper bound of the document window used by insertSageDocuments. The parameterless
        /// constructor copies it into Config.LastSync after every step succeeds, so the next run
        /// starts where this one stopped.
        /// </summary>
        private DateTime documentsWindowEnd;

        /// <summary>
        /// Each PriceN holds an array index: Price0 selects the purchase price and Price1 to Price5
        /// select retail prices 1 to 5. The JSON file can remap them; for example Price1 = 3 makes
        /// RetailPrice1 read the fourth Sage price.
        /// </summary>
        public struct PriceConfiguration
        {
            public int Price0 { get; set; }
            public int Price1 { get; set; }
            public int Price2 { get; set; }
            public int Price3 { get; set; }
            public int Price4 { get; set; }
            public int Price5 { get; set; }
            public int WorkstationId { get; set; }
            public int XDTerminal { get; set; }
        }

        /// <summary>
        /// Numero de entidades que está a tratar de processar
        /// no evento de syncronização
        /// </summary>
        public int EntitiesCount { get; set; }

        /// <summary>
        /// Configuração do método de conecção
        /// à base de dados do Sage.
        /// </summary>
        public SageConfigBE Config { get; set; }

        /// <summary>
        /// Inserir dados dos clientes do XD
        /// que foram alterados desde a última sincronização
        /// na base de dados do Sage
        /// </summary>
        public void insertSageCustomers()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                //get all the entities from mem
                List<Entity> entities = new EntityProvider().GetAll();

                // Only entities changed since the last sync are considered, and only those missing
                // in Sage are added, so existing Sage customers are never updated. Errors are
                // logged and rethrown, so the sync stops before LastSync is saved.
                foreach (var item in entities)
                {
                    //check if is for update
                    if (item.SyncStamp.CompareTo(Config.LastSync) > 0)
                    {
                        if (!sageDb.CustomerExists(item.KeyId))
                        {
                            sageDb.AddCustomer(item);
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }


        /// <summary>
        /// Inserir dados dos clientes do Sage
        /// na base de dados do XD
        /// </summary>
        public void insertXDCustomers()
        {       
            try
            {
                // Pulls every Sage customer, not only recent ones, so each run rewrites all XD
                // customers that match by key.
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet ds = sageDb.GetAllCustomers();

                //get all payments from sage
                List<Tuple<int, int>> payments = sageDb.GetPayments();                

                Entity newCustomer;
                EntityProvider provider = new EntityProvider();

                // Progress counter for SageConnectorSyncEvent; it starts at 1 so the first event
                // reports row 1.
                int count = 1;

                EntitiesCount = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    newCustomer = new Entity();

                    newCustomer.KeyId = row["CustomerID"].ToString();
                    newCustomer.Name = row["OrganizationName"].ToString();

                    // A VAT that is empty or exactly "0" is replaced by a fixed fallback value, so
                    // every imported customer carries a non-empty Vat.
                    newCustomer.Vat = (!string.IsNullOrEmpty(row["KeyFederalTaxID"].ToString()) && row["KeyFederalTaxID"].ToString() != "0")? row["KeyFederalTaxID"].ToString() : "999999990";                    

                    newCustomer.ContactPhone = row["Telephone1"].ToString();
                    // Telephone1 fills both ContactPhone and Phone1.
                    newCustomer.Phone1 = row["Telephone1"].ToString();
                    newCustomer.Phone2 = row["Telephone2"].ToString();
                    newCustomer.Phone3 = row["Telephone3"].ToString();
                    newCustomer.Phone4 = row["Telephone4"].ToString();
                    newCustomer.MobilePhone1 = row["MobileTelephone1"].ToString();
                    newCustomer.MobilePhone2 = row["MobileTelephone2"].ToString();

                    newCustomer.Fax1 = row["Fax"].ToString();
                    // Converting the text of PriceLineID throws on an empty or non-numeric value.
                    // The exception leaves the loop, so customers saved earlier in this run stay
                    // saved and the remaining rows are skipped.
                    newCustomer.PriceLine = Convert.ToInt32(row["PriceLineID"].ToString());

                    newCustomer.Country = Localization.ConvertToISOAplha2(row["countryId"].ToString());

                    newCustomer.EntityType = 0;

                    // When Types is empty it gets a single entry whose key and Id are 0, matching
                    // the EntityType just set.
                    if (newCustomer.Types == null || newCustomer.Types.Count == 0)
                    {
                        newCustomer.Types = new Dictionary<int, EntityTypes>();
                        newCustomer.Types.Add(0, new EntityTypes { Id = 0, Description = Localization.Language.Translate(4235) });
                    }
                    
                    newCustomer.Address = row["AddressLine1"].ToString();
                    // AddressLine2 is stored in State, not in a second address line.
                    newCustomer.State = row["AddressLine2"].ToString();                                 
                    
                    // Sage keeps postal code and city in one field. Characters up to the first
                    // letter form the postal code, and the rest, from that letter on, becomes
                    // City. For "1234567 CITY" the loop collects "1234567 " and City becomes
                    // "CITY".
                    if(!string.IsNullOrEmpty(row["PostalCode"].ToString()))
                    {
                        for (int i = 0; i < row["PostalCode"].ToString().Length; i++)
                        {
                            if (!char.IsLetter(row["PostalCode"].ToString()[i]))
                                newCustomer.PostalCode += row["PostalCode"].ToString()[i].ToString();
                            else
                            {
                                // Substring from i to the end keeps everything after the first
                                // letter, including any digits or spaces inside the city text.
                                newCustomer.City = row["PostalCode"].ToString().Substring(i, row["PostalCode"].ToString().Length - i);
                                break;
                            }

                        }
                        if (!string.IsNullOrEmpty(newCustomer.PostalCode))
                        {
                            // Normalises the code. "1234567 " trims to "1234567" and gains a dash
                            // at position 4, giving "1234-567". "1234- " becomes "1234-", ends in
                            // a dash and is padded to "1234-000".
                            newCustomer.PostalCode = newCustomer.PostalCode.Trim();
                            newCustomer.PostalCode = newCustomer.PostalCode.Replace(" ", "");

                            // Only codes longer than four characters without a dash get one, so
                            // "1234" stays as it is.
                            if (newCustomer.PostalCode.Length > 4 && !newCustomer.PostalCode.Contains("-"))
                                newCustomer.PostalCode = newCustomer.PostalCode.Insert(4, "-");

                            if (newCustomer.PostalCode.Length > 0 && newCustomer.PostalCode[newCustomer.PostalCode.Length-1] == '-')
                            {
                                newCustomer.PostalCode += "000";
                            }
                        }
                    }                    

                    //get the default paymentmode
                    var payment = payments.FirstOrDefault(x => x.Item1 == Convert.ToInt32(row["PaymentID"]));

                    // payments pairs a Sage PaymentID (Item1) with a value matched against
                    // IncrementDays (Item2). Tuple is a reference type, so a missing match gives
                    // null. When either lookup finds nothing, DefaultPaymentMode keeps whatever
                    // the new Entity starts with.
                    if (payment != null)
                    {
                        var paymentType = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == payment.Item2);
                        if(paymentType != null)
                            newCustomer.DefaultPaymentMode = paymentType.Id;
                    }

                    // SalesmanID is stored as it is in SalesMan. insertXDUsers uses the same
                    // SalesmanID as the XD user Id, so the two line up once users are imported.
                    newCustomer.SalesMan = Convert.ToInt32(row["SalesmanID"]);

                    //save to xd database
                    var customer = provider.Get(newCustomer.KeyId);

                    // Customers are matched by KeyId, the Sage CustomerID. Copying the stored Id
                    // makes Save with false update that record instead of inserting a second one.
                    if (customer != null)
                    {
                        //if already exists need to set the id
                        newCustomer.Id = customer.Id;

                        provider.Save(newCustomer, false);      
                    }
                    else
                    {
                        provider.Save(newCustomer, true);                        
                    }

                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++,newCustomer.Name);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// Insere os artigos do XD na base de dados
        /// da Sage
        /// </summary>
        public void insertSageItems()
        {
            try
            {
                // Items come from Db.CurrentDatabase.GetAllItems and are compared with the >
                // operator on SyncStamp, so an item stamped exactly at LastSync is not sent.
                SageDatabase sageDb = new SageDatabase(Config);
                List<ItemBE> items = Db.CurrentDatabase.GetAllItems();
                
                foreach (var item in items)
                {
                    if (item.SyncStamp > Config.LastSync)
                    {
                        // Service items are never pushed to Sage. An item already present under
                        // its KeyId is left untouched, so edits to existing items do not reach
                        // Sage.
                        if (item.ItemType != (int)ItemType.Service && !sageDb.ItemExists(item.KeyId))
                        {
                            sageDb.AddItem(item);
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }            
        }


        /// <summary>
        /// Insere dados de artigos novos na base de dados
        /// do XD
        /// </summary>
        public void insertXDItems()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                // Reads all Sage items on each run. Each row becomes an ItemBE that updates the XD
                // item with the same KeyId or is inserted.
                DataSet ds = sageDb.GetAllItems();

                ItemBE newItem;
                ItemProvider provider = new ItemProvider();                

                EntitiesCount = ds.Tables[0].Rows.Count;

                int count = 1;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    newItem = new ItemBE();

                    newItem.KeyId = row["ItemID"].ToString();
                    // Only the exact text "1" in ReadQuantityFromScale makes a weight item; any
                    // other value, including empty, gives a normal item.
                    newItem.ItemType = row["ReadQuantityFromScale"].ToString() == "1" ? (int) ItemType.Weight : (int) ItemType.Normal;
                    newItem.Barcode = row["BarCode"].ToString();


                    newItem.UnitOfSale = 1; //unidade de venda
                                       

                    // Reverse lookup in XDToSageTaxes: the entry whose value equals the Sage
                    // TaxableGroupID supplies its key as the XD tax. With no match, FirstOrDefault
                    // returns the default pair, so Tax1 gets the key type's default. All five tax
                    // slots then share that one tax.
                    newItem.Tax1 = Config.XDToSageTaxes.FirstOrDefault(x => x.Value == Convert.ToInt32(row["TaxableGroupID"].ToString())).Key;

                    newItem.Tax2 = newItem.Tax1;
                    newItem.Tax3 = newItem.Tax1;
                    newItem.Tax4 = newItem.Tax1;
                    newItem.Tax5 = newItem.Tax1;

                    newItem.ShortName1 = row["ShortDescription"].ToString();                   

                    //limitar o shortname a 20 caracteres
                    if (newItem.ShortName1.Length > 20)
                    {
                        newItem.ShortName1 = newItem.ShortName1.Substring(0, 20);
                    }

                    newItem.Description = row["Description"].ToString();

                    //Limitar o campo a 200 caracteres
                    if (newItem.Description.Length > 200)
                    {
                        newItem.Description = newItem.Description.Substring(0, 200);
                    }

                    //preços
                    decimal[] pricesWithTax;
                    decimal[] pricesWithoutTax;

                    // When GetPricesForItemID returns false, no price field is touched and the new
                    // item keeps its initial prices.
                    if (sageDb.GetPricesForItemID(newItem.KeyId, out pricesWithTax, out pricesWithoutTax))
                    {
                        // Each slot reads the same priceConfig index from both arrays. An index
                        // past the end of either array, or a null array, throws, and the catch
                        // sets both the taxed and the net price of that slot to zero without
                        // affecting the other slots. With six Sage prices and Price3 = 7,
                        // RetailPrice3 and NetPrice3 become 0.
                        try
                        {
                            newItem.PurchasePrice = pricesWithTax[priceConfig.Price0];
                            newItem.PurchaseNetPrice = pricesWithoutTax[priceConfig.Price0];
                        }
                        catch (Exception)
                        {
                            newItem.PurchasePrice = decimal.Zero;
                            newItem.PurchaseNetPrice = decimal.Zero;
                        }

                        try
                        {
                            newItem.RetailPrice1 = pricesWithTax[priceConfig.Price1];
                            newItem.NetPrice1 = pricesWithoutTax[priceConfig.Price1];
                        }
                        catch (Exception)
                        {
                            newItem.RetailPrice1 = decimal.Zero;
                            newItem.NetPrice1 = decimal.Zero;
                        }
                        try
                        {
                            newItem.RetailPrice2 = pricesWithTax[priceConfig.Price2];
                            newItem.NetPrice2 = pricesWithoutTax[priceConfig.Price2];
                        }
                        catch (Exception)
                        {
                            newItem.RetailPrice2 = decimal.Zero;
                            newItem.NetPrice2 = decimal.Zero;
                        }
                        try
                        {
                            newItem.RetailPrice3 = pricesWithTax[priceConfig.Price3];
                            newItem.NetPrice3 = pricesWithoutTax[priceConfig.Price3];
                        }
                        catch (Exception)
                        {
                            newItem.RetailPrice3 = decimal.Zero;
                            newItem.NetPrice3 = decimal.Zero;
                        }
                        try
                        {
                            newItem.RetailPrice4 = pricesWithTax[priceConfig.Price4];
                            newItem.NetPrice4 = pricesWithoutTax[priceConfig.Price4];
                        }
                        catch (Exception)
                        {
                            newItem.RetailPrice4 = decimal.Zero;
                            newItem.NetPrice4 = decimal.Zero;
                        }
                        try 
                        {
                            newItem.RetailPrice5 = pricesWithTax[priceConfig.Price5];
                            newItem.NetPrice5 = pricesWithoutTax[priceConfig.Price5];
                        }
                        catch (Exception)
                        {
                            newItem.RetailPrice5 = decimal.Zero;
                            newItem.NetPrice5 = decimal.Zero;
                        }
                        
                    }

                    //Family
                    newItem.GroupId = Convert.ToInt32(row["FamilyID"].ToString());
                    // GroupId takes FamilyID, the same number insertXDFamilies stores as the
                    // family Id. StockManagement must convert to a boolean, or the whole import
                    // stops at this row.
                    newItem.StockControl = Convert.ToBoolean(row["StockManagement"]);
                    

                    //save to xd database
                    var item = provider.Get(newItem.KeyId);

                    // Matched by KeyId; the stored Id is copied so that Save with false updates
                    // the existing item.
                    if (item != null)
                    {
                        //if already exists need to set the id
                        newItem.Id = item.Id;

                        provider.Save(newItem, false);      
                    }
                    else
                    {
                        provider.Save(newItem, true);                        
                    }

                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++, newItem.Description);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// Insere os códigos de barras dos artigos na base de dados
        /// do XD
        /// </summary>
        public void insertXDItemBarcodes()
        {
            // Each barcode row is saved with the insert flag. Unlike the other pull methods there
            // is no lookup of an existing record, and exceptions reach the caller without being
            // written to the log.
            SageDatabase sageDb = new SageDatabase(Config);

            DataSet ds = sageDb.GetAllBarcodes();

            ItemBarcodeBE newBarcode = new ItemBarcodeBE();
            ItemBarcodeProvider provider = new ItemBarcodeProvider();

            EntitiesCount = ds.Tables[0].Rows.Count;
            int count = 1;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                newBarcode = new ItemBarcodeBE();

                newBarcode.ItemKeyId = row["ItemId"].ToString();
                // Positemid holds the barcode text, and ItemId links the barcode to the item's
                // KeyId.
                newBarcode.Barcode = row["Positemid"].ToString();
                newBarcode.Description = row["description"].ToString();
                newBarcode.Quantity = Convert.ToInt32(row["quantity"]);
                newBarcode.BarcodeType = Convert.ToInt32(row["BarcodeType"]);
                

                decimal value;
                // When a price string cannot be parsed, that price is left at the ItemBarcodeBE
                // default rather than set to zero.
                if (StringUtils.TryGetDecimal(row["salePrice"].ToString(), out value))
                    newBarcode.NetPrice = value;

                decimal taxValue;
                if (StringUtils.TryGetDecimal(row["TaxIncludedSalePrice"].ToString(), out taxValue))
                    newBarcode.RetailPrice = taxValue;

                // Translates Sage barcode type codes to XD codes: 1 becomes 3, 2 stays 2, 3
                // becomes 1, and any other code becomes 0.
                switch (newBarcode.BarcodeType)
                {
                    case 1:
                        newBarcode.BarcodeType = 3;
                        break;
                    case 2:
                        newBarcode.BarcodeType= 2;
                        break;
                    case 3:
                        newBarcode.BarcodeType = 1;
                        break;
                    default:
                        newBarcode.BarcodeType = 0;
                        break;
                }

                //save to xd database
                provider.Save(newBarcode, true);

                //sincronyze status
                if (SageConnectorSyncEvent != null)
                    SageConnectorSyncEvent(count++, newBarcode.Description);

            }
        }

        /// <summary>
        /// Insere as famílias de artigos na base de dados
        /// do XD
        /// </summary>
        public void insertXDFamilies()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                // Families are keyed by the numeric Sage FamilyId, which is used directly as the
                // XD group Id.
                DataSet ds = sageDb.GetAllFamilies();

                ItemGroupBE newFamily;
                ItemGroupProvider provider = new ItemGroupProvider();

                int count = 1;

                EntitiesCount = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    newFamily = new ItemGroupBE();

                    newFamily.Id = Convert.ToInt32(row["FamilyId"].ToString());
                    newFamily.Description = row["Description"].ToString();

                    // Descriptions longer than 30 characters are cut to their first 30.
                    if (!string.IsNullOrEmpty(newFamily.Description) && newFamily.Description.Length > 30)
                        newFamily.Description = newFamily.Description.Substring(0, 30);

                    var family = provider.Get(newFamily.Id);

                    // For an existing family only Description is overwritten, so its other stored
                    // fields are kept.
                    if (family != null)
                    {
                        family.Description = newFamily.Description;

                        provider.Save(family, false);
                    }
                    else
                    {
                        provider.Save(newFamily, true);
                    }

                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++, newFamily.Description);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Vai buscar todos os documentos do XD desde a última sincronização e insere na Database do Sage.
        /// </summary>
        public void insertSageDocuments()
        {
            // Pushes each XD sales document in the window from Config.LastSync to now into Sage as
            // a chain of steps, each gated on the result of the one before.
            SalesDocumentProvider docProvider = new SalesDocumentProvider();
            SageDatabase sageDb = new SageDatabase(Config);

            // Captured once, so the header query and the later LastSync update use the same end
            // time. Documents created after this instant fall into the next run.
            documentsWindowEnd = DateTime.Now;
            List<DocumentHeaderBE> headers = docProvider.GetAllHeaders(Config.LastSync, documentsWindowEnd, true);

            foreach (var drow in headers)
            {
                // Loads the lines of the document identified by type, series and number.
                List<DocumentBodyBE> docBody = docProvider.GetAllDocumentBodyOf(drow.DocumentTypeId, drow.SerieId, drow.Number, "DocumentsBodys");

                //Faz a integração do documento
                bool headerAdded = sageDb.AddSaleTransaction(drow, docBody.Count);

                //Inserir o valor em dívida em CustomerAccountes
                if (drow.DueValue > 0 && headerAdded)
                {
                    // Only documents with an outstanding amount and an accepted header get a
                    // customer ledger entry.
                    sageDb.AddCustomerLedgerAccount(drow);
                }

                //Faz a integração os impostos do documento
                bool taxesAdded = false;
                if (headerAdded)
                {
                    // Lines are grouped by the pair TaxId and TaxValue, summing income, tax and
                    // total per group. For lines (tax 1, 23, total 10), (tax 1, 23, total 5) and
                    // (tax 2, 6, total 3), two groups result, with totals 15 and 3. Max inside a
                    // group just returns the shared key value.
                    var groups = (from t in docBody
                                  group t by new { t.TaxId, t.TaxValue } into z
                                  select new
                                  {
                                      taxId = z.Max(o => o.TaxId),
                                      taxValue = z.Max(o => o.TaxValue),
                                      totalIncome = z.Sum(o => o.TotalIncome),
                                      totalTaxes = z.Sum(o => o.TotalTaxes),
                                      total = z.Sum(o => o.Total)
                                  });

                    foreach (var groupBy in groups)
                    {

                        TaxValueBE tax = new TaxValueBE();

                        tax.TaxId = groupBy.taxId;
                        tax.TaxValue = groupBy.taxValue;
                        tax.Total = groupBy.total;
                        tax.TotalTaxes = groupBy.totalTaxes;
                        tax.TotalIncome = groupBy.totalIncome;

                        // taxesAdded holds the result of the last group's call. A document with no
                        // lines has no groups, leaves it false and skips every later step.
                        taxesAdded = sageDb.AddTaxTransaction(drow, tax);
                    }
                }

                //Faz a integração das linhas dos impostos e os seus detalhes
                //------------------------------------------------------------
                bool bodyAdded = false;
                if (taxesAdded)
                {
                    // Detail positions passed to Sage are 1-based (i + 1). For each line, the sale
                    // detail, tax detail, stock update and stock history run in that order, and
                    // each runs only if the previous one returned true. bodyAdded becomes true
                    // once any line completes all four steps.
                    for (int i = 0; i < docBody.Count; i++)
                    {
                        if (sageDb.AddSaleTransactionDetail(drow, docBody[i], i + 1))
                            if (sageDb.AddTaxTransactionDetail(drow, docBody[i], i + 1))
                                if (sageDb.UpdateItemStock(drow, docBody[i].ItemKeyId, docBody[i].Quantity))
                                    if (sageDb.AddStockHistory(drow, docBody[i], i + 1))
                                        bodyAdded = true;
                    }

                }

                // Payments and the document counter are written only after at least one line has
                // gone through all its steps.
                if (bodyAdded)
                {
                    InvoicePaymentDetailProvider payProvider = new InvoicePaymentDetailProvider();
                    // Payment details are fetched by number, series and type, the same key used to
                    // load the lines.
                    List<InvoicePaymentDetailsBE> payments = payProvider.GetAllForDocument(drow.Number, drow.SerieId, drow.DocumentTypeId);

                    foreach (InvoicePaymentDetailsBE payment in payments)
                    {
                        //Faz a integração de dados de pagamentos
                        sageDb.AddTenderLineItem(drow, payment);
                    }

                    //Faz a controlo do número de documentos
                    //---------------------------------------
                    sageDb.UpdateDocumentCounter(drow);
                }
            }
        }

        /// <summary>
        /// Lê o ficheiro de configuração da ligação ao sage e inicia os valores de configuração
        /// </summary>
        /// <param name="config"></param>
        public SageConnector(SageConfigBE config)
        {

            // Takes connection settings from the caller and loads the price slots. Unlike the
            // parameterless constructor it starts no synchronisation, so the insert and Get
            // methods can be called one by one afterwards.
            Config = config;

            try
            {
                // SageConfig.json is looked up relative to the process working directory. When it
                // is absent, the slots map Price0 to Price5 onto indexes 0 to 5 and WorkstationId
                // is 1.
                if (!File.Exists("SageConfig.json"))
                {
                    priceConfig = new PriceConfiguration();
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
                    var configString = System.IO.File.ReadAllText("SageConfig.json");
                    // The file is deserialised straight into PriceConfiguration, so properties
                    // missing from the JSON stay 0.
                    priceConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PriceConfiguration>(configString);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Lê o ficheiro de configuração da ligação ao sage e inicia os valores de configuração
        /// </summary>
        public SageConnector()
        {
            // Loads the stored Sage settings, runs a full sync and records its end time.
            Config = new SageConfigBE();

            // If no configuration is stored, the constructor returns at once: no sync runs and
            // priceConfig stays all zeros.
            if (!Db.CurrentDatabase.ConfigSelect(Config))
            {
                return;
            }

            try
            {
                if (!File.Exists("SageConfig.json"))
                {
                    //Default Config
                    priceConfig = new PriceConfiguration();
                    // Price0 is not set here and keeps its default of 0, which gives the same 0 to
                    // 5 mapping as the other constructor.
                    priceConfig.Price1 = 1;
                    priceConfig.Price2 = 2;
                    priceConfig.Price3 = 3;
                    priceConfig.Price4 = 4;
                    priceConfig.Price5 = 5;
                    priceConfig.WorkstationId = 1;                   
                }
                else
                {
                    var configString = System.IO.File.ReadAllText("SageConfig.json");
                    priceConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PriceConfiguration>(configString);
                }

                // Pushes run first and compare SyncStamp against the LastSync of the previous run.
                // Families are pulled before items, whose GroupId takes a Sage family id.
                // Documents run last because they set documentsWindowEnd, which is read just
                // below.
                insertSageCustomers();
                insertSageItems();
                insertXDCustomers();
                insertXDFamilies();
                insertXDItems();
                insertSageDocuments();


                //Update the config last sync
                Config.LastSync = documentsWindowEnd;
                // LastSync is saved only when every step above returned without throwing, so a
                // failed run repeats the same window next time.
                ConfigProvider provider = new ConfigProvider();
                provider.Save(Config, false);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        /// <summary>
        /// Imports Sage salesmen as XD users keyed by SalesmanID. It is not part of the
        /// constructor's sync sequence.
        /// </summary>
        public void insertXDUsers()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet ds = sageDb.GetAllUsers();

                UserBE newUser;
                UserProvider provider = new UserProvider();

                int count = 1;

                EntitiesCount = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    newUser = new UserBE();

                    newUser.Id = Convert.ToInt32(row["SalesmanID"].ToString());
                    newUser.Name = row["SalesmanName"].ToString();
                    newUser.Address = row["AddressLine1"].ToString();
                    newUser.State = row["AddressLine2"].ToString(); 
                    newUser.Country = Localization.ConvertToISOAplha2(row["CountryID"].ToString());

                    // Postalcode is split on spaces: the first token becomes PostalCode and the
                    // second, if present, City. For "1234-567 CITY" that gives "1234-567" and
                    // "CITY".
                    string[] pc = row["Postalcode"].ToString().Split(' ');

                    if (pc.Length > 0)
                        newUser.PostalCode = pc[0].Trim();                       
                    else
                        newUser.PostalCode = "0000-000"; 

                    if (pc.Length > 1)
                        newUser.City = pc[1];
                      
                    
                    // The discount limit and the commission are parsed from their text form with
                    // StringUtils.StringToDecimal.
                    newUser.MaxDiscount = StringUtils.StringToDecimal(row["MaximumDiscount"].ToString());
                    newUser.Commission = StringUtils.StringToDecimal(row["ComissionOnSale"].ToString());

                    // Every imported user gets an empty password, must change it (ChangePassword
                    // 1), and receives supervisor, manager and admin rights.
                    newUser.Password = string.Empty;
                    newUser.ChangePassword = 1;
                    
                    newUser.Supervisor = true;
                    newUser.Manager = true;
                    newUser.IsAdmin = true;

                    // Insert is tried first, and any exception from it is taken to mean the user
                    // already exists, so the same object is saved as an update. An exception from
                    // the update reaches the outer catch.
                    try
                    {
                        provider.Save(newUser, true);
                    }
                    catch
                    {
                        //it is already created
                        provider.Save(newUser, false);
                    }

                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++, newUser.Name);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }
        /// <summary>
        /// Imports Sage party addresses keyed by AddressID and links each one to an entity through
        /// PartyID, stored as EntityKeyId.
        /// </summary>
        public void insertXDAddress()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet ds = sageDb.GetAllAddress();

                EntityAddress newEntityAddress;
                EntityAddressProvider provider = new EntityAddressProvider();

                int count = 1;

                EntitiesCount = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    newEntityAddress = new EntityAddress();

                    newEntityAddress.EntityKeyId = row["PartyID"].ToString();
                    newEntityAddress.Id = Convert.ToInt32(row["AddressID"].ToString());
                    newEntityAddress.AddressLine1 = row["AddressLine1"].ToString();
                    newEntityAddress.AddressLine2 = row["AddressLine2"].ToString();
                    newEntityAddress.Country = Localization.ConvertToISOAplha2(row["CountryID"].ToString());

                    // Same split rule as for users: the first space-separated token is the postal
                    // code and the second is the city.
                    string[] pc = row["Postalcode"].ToString().Split(' ');

                    if (pc.Length > 0)
                        newEntityAddress.PostalCode = pc[0].Trim();
                    else
                        newEntityAddress.PostalCode = "0000-000"; 

                    if (pc.Length > 1)
                        newEntityAddress.City = pc[1];
                    
                    // AddressTypeCode must be numeric text; otherwise the conversion throws and
                    // the import stops at this row.
                    newEntityAddress.AddressType = Convert.ToInt32(row["AddressTypeCode"].ToString());

                    // Insert first and update on any exception, as in insertXDUsers.
                    try
                    {
                        provider.Save(newEntityAddress, true);
                    }
                    catch
                    {
                        //it is already created
                        provider.Save(newEntityAddress, false);
                    }

                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++, newEntityAddress.AddressLine1);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Builds XD covenant agreements from Sage customer contracts and their item rows.
        /// documentsTypes and documentsSeries map Sage document and series names to XD ids.
        /// </summary>
        public void insertXDCovenantsAgreement( Dictionary<string, int> documentsTypes, Dictionary<string, int> documentsSeries )
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet contracts = sageDb.GetAllCustomerContract();

                // All contract item rows are loaded once and scanned again for every contract
                // below.
                DataSet contractsItems = sageDb.GetAllCustomerContractItem();

                CovenantsAgreement newCovenantsAgreement;
                CovenantsAgreementProvider provider = new CovenantsAgreementProvider();

                int count = 1;

                EntitiesCount = contracts.Tables[0].Rows.Count;

                foreach (DataRow row in contracts.Tables[0].Rows)
                {
                    newCovenantsAgreement = new CovenantsAgreement();

                    // The Ids are new Guids on each run, so they carry no Sage key. The Sage
                    // contract id is kept in Name and Description.
                    newCovenantsAgreement.Id = Guid.NewGuid();
                    newCovenantsAgreement.Name = row["CUSTOMERCONTRACTID"].ToString();
                    newCovenantsAgreement.Description = row["CUSTOMERCONTRACTID"].ToString();

                    int documentSerieId = 0;

                    //pedir a configuracao de series que foram configuradas ao inicializar o servidor
                    documentsSeries.TryGetValue(row["SERIALTOCREATE"].ToString(), out documentSerieId);

                    // TryGetValue sets documentSerieId to 0 when the series name is not in the
                    // map, so an unmapped series becomes 0.
                    newCovenantsAgreement.DocumentSerie = documentSerieId;

                    int documentTypeId = 0;

                    //pedir a configuracao de tipos de documento que foram configurados ao inicializar o servidor
                    documentsTypes.TryGetValue(row["DOCUMENTTOCREATE"].ToString(), out documentTypeId);

                    // Likewise, a document name missing from documentsTypes leaves the type at 0.
                    newCovenantsAgreement.DocumentType = documentTypeId;
                    
                    // PERIODICITY codes map to a type and a count (PeriodicityValue, default 1).
                    // Code 0 uses DAYS as the day count. Codes 1, 2, 3, 4 and 8 become weekly with
                    // counts 1, 2, 3, 6 and 4. Code 5 becomes monthly, and 7 sets type 2 with
                    // count 2. Code 6 and any other code leave the type unset and the count at 1.
                    int sPeriodicity = Convert.ToInt32 (row["PERIODICITY"].ToString());
                    
                    newCovenantsAgreement.PeriodicityValue = 1;

                    switch (sPeriodicity)
                    {
                        case 0://Daily days
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Daily;
                            newCovenantsAgreement.PeriodicityValue = Convert.ToInt32(row["DAYS"].ToString());
                            break;
                        case 1://Weekly
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Weekly;
                            break;
                        case 2://BiWeekly
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Weekly;
                            newCovenantsAgreement.PeriodicityValue = 2;
                            break;
                        case 3://Monthly
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Weekly;
                            newCovenantsAgreement.PeriodicityValue = 3;
                            break;
                        case 4://Semi Monthly
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Weekly;
                            newCovenantsAgreement.PeriodicityValue = 6;
                            break;
                        case 5://Yearly
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Monthly;
                            break;
                        case 6:
                            break;
                        case 7://Quarter
                            newCovenantsAgreement.PeriodicityType = 2;
                            newCovenantsAgreement.PeriodicityValue = 2;
                            break;
                        case 8://Bi semi
                            newCovenantsAgreement.PeriodicityType = (int) PeriodicityType.Weekly;
                            newCovenantsAgreement.PeriodicityValue = 4;
                            break;
                        default:
                            break;
                    }

                    newCovenantsAgreement.PaymentMode = Convert.ToInt32(row["PAYMENTID"].ToString());
                    
                    newCovenantsAgreement.IsGlobal = false;
                    
                    // PRICELINEID is cast directly to CovenantAgreementPrices, so Sage price line
                    // numbers must match the enum's values.
                    newCovenantsAgreement.PriceType = (CovenantAgreementPrices)Convert.ToInt32(row["PRICELINEID"].ToString());

                    // Only a value equal to FALSE, ignoring case, turns WithTax off; anything
                    // else, empty text included, leaves it on.
                    newCovenantsAgreement.WithTax = (row["CONTRACTTAXINCLUDED"].ToString().Equals("FALSE", StringComparison.InvariantCultureIgnoreCase)) ? (false) : (true);

                    newCovenantsAgreement.CustomerCovenantAgreementId = Guid.NewGuid();

                    // An unparsable LastContractDate, InitialDate or NextContractDate ends as
                    // DateTime.MinValue, since TryParse assigns that value on failure.
                    DateTime lastProcessDate = DateTime.MinValue;
                    DateTime.TryParse(row["LastContractDate"].ToString(), out lastProcessDate);
                    newCovenantsAgreement.LastProcessDate = lastProcessDate;

                    DateTime initialDate = DateTime.MinValue;
                    DateTime.TryParse(row["InitialDate"].ToString(), out initialDate);
                    newCovenantsAgreement.InitialDate = initialDate;

                    DateTime finalDate = DateTime.MaxValue;
                    DateTime.TryParse(row["FinalDate"].ToString(), out finalDate);
                    newCovenantsAgreement.FinalDate = finalDate;

                    DateTime nextDate = DateTime.MinValue;
                    DateTime.TryParse(row["NextContractDate"].ToString(), out nextDate);
                    newCovenantsAgreement.NextDate = nextDate;

                    newCovenantsAgreement.EntityKeyId = row["CustomerID"].ToString();
                                        
                    // PartyAddressId links the agreement to an address id, such as those stored by
                    // insertXDAddress.
                    newCovenantsAgreement.Address = Convert.ToInt32(row["PartyAddressId"].ToString());

                    newCovenantsAgreement.ItemList = new List<CovenantAgreementItem>();

                    // A contract item belongs to this agreement when its CustomerID matches
                    // ignoring case and its CustomerContractID matches Name exactly, case
                    // included.
                    foreach (DataRow crow in contractsItems.Tables[0].Rows)
                    {
                        if (newCovenantsAgreement.EntityKeyId.Equals(crow["CustomerID"].ToString(), StringComparison.InvariantCultureIgnoreCase) && newCovenantsAgreement.Name.Equals(crow["CustomerContractID"].ToString()))
                        {
                            //adiciona items
                            CovenantAgreementItem item = new CovenantAgreementItem();

                            item.ItemKeyId = crow["ItemId"].ToString();
                            item.Description = crow["ItemDescription"].ToString();

                            item.Quantity = StringUtils.StringToDecimal(crow["Quantity"].ToString());
                            item.UnitPrice = StringUtils.StringToDecimal(crow["UnitPrice"].ToString());
                            // NetPrice is filled from the UnitPrice column, the same one used for
                            // UnitPrice.
                            item.NetPrice = StringUtils.StringToDecimal(crow["UnitPrice"].ToString());
                            item.TaxIncludedPrice = StringUtils.StringToDecimal(crow["TaxIncludedPrice"].ToString());
                            
                            item.Discount = StringUtils.StringToDecimal(crow["Discount"].ToString());
                            
                            newCovenantsAgreement.ItemList.Add(item);
                        }
                    }

                    // The agreement is always saved as an insert. An error is printed and
                    // rethrown, which ends the import at this contract.
                    try
                    {
                        provider.Save(newCovenantsAgreement, true);
                    }
                    catch (Exception e) 
                    {
                        Console.WriteLine(e);
                        throw e;
                    }
                    
                    //sincronyze status
                    if (SageConnectorSyncEvent != null)
                        SageConnectorSyncEvent(count++, newCovenantsAgreement.Name);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns each distinct TransDocumentID as a key with an empty value; a repeated id is
        /// added once.
        /// </summary>
        public Dictionary<string, string> GetSageContractsDocumentsTypes()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet documentsTypes = sageDb.GetAllSageContractsDocumentsTypes();

                Dictionary<string, string> outputResults = new Dictionary<string, string>();

                foreach (DataRow row in documentsTypes.Tables[0].Rows)
                {
                    string name = row["TransDocumentID"].ToString();

                    if (!outputResults.ContainsKey(name))
                        outputResults.Add(name, "");
                }

                return outputResults;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// Lists taxable groups in row order, duplicates kept. On any exception it prints the error
        /// and returns null rather than throwing, so callers must check for null.
        /// </summary>
        public List<Tuple<int, string>> GetSageTaxableGroups()
        {
            try
            {
                List<Tuple<int, string>> outputResults = new List<Tuple<int, string>>();

                SageDatabase sageDb = new SageDatabase(Config);

                DataSet taxablesGroups = sageDb.GetTaxableGroups();


                foreach (DataRow row in taxablesGroups.Tables[0].Rows)
                {
                    int taxableGroupId = Convert.ToInt32(row["TaxableGroupId"].ToString());
                    string taxableGroupDescription = row["Description"].ToString();

                    outputResults.Add(new Tuple<int,string>(taxableGroupId, taxableGroupDescription));
                }

                return outputResults;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Returns each distinct series name mapped to 0. This is the same string-to-int shape that
        /// insertXDCovenantsAgreement accepts as documentsSeries.
        /// </summary>
        public Dictionary<string, int> GetSageContractsDocumentsSeries()
        {
            try
            {
                SageDatabase sageDb = new SageDatabase(Config);

                DataSet documentsTypes = sageDb.GetAllSageContractsDocumentsSeries();

                Dictionary<string, int> outputResults = new Dictionary<string, int>();

                foreach (DataRow row in documentsTypes.Tables[0].Rows)
                {
                    string name = row["Series"].ToString();

                    if (!outputResults.ContainsKey(name))
                        outputResults.Add(name, 0);
                }

                return outputResults;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw e;
            }
        }


    }
}
