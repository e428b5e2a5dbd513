/*
 * Imports bill rows from an external database as manual checking-account documents, and reads
 * related reference data as DataTables: payment modes, contracts, addresses, salesmen, families,
 * items, components, colors, sizes, barcodes and item groups. ImportBills walks the bill rows and
 * finds each row's entity in the global entity dictionary. When the entity is missing,
 * GetInactiveCustomer or GetInactiveSupplier builds it from the source, saves it and adds it to
 * GlobalListEntity and GlobalDictionaryEntities. Each row is then written as a document through
 * one reused ManualCheckingAccountManager. Queries that depend on the connection pick OleDb or
 * SqlClient parameters, or different SQL text, from _config.ExtConnection.ConnType. The attribute
 * helpers create the size and color rows in _currentDb and return their ids for
 * GetAllAttributeMapping, and SaveDataTableToMysql bulk-inserts a table inside a single MySQL
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using GardeRel.Entities;
using GardeRel.Utils;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Importa as faturas
        /// </summary>
        /// <returns></returns>
        public int ImportBills(RalnoRa.Utils.EntityBaseType entityType, int xdSerie, out List<string> errorList)
        {
            // errorList is assigned before anything else, so it exists even when the method
            // throws. A row whose entity can't be found, or whose save fails, adds a message and
            // is skipped. An error outside the per-row try adds a summary line and is rethrown.
            errorList = new List<string>();
            // These three are declared outside the try so the outer catch can name the bill being
            // read when the error happened. They hold the latest row's values, or empty strings
            // and 0 if the failure came before the loop.
            string transDocument = string.Empty;
            string transSerial = string.Empty;
            int transNumber = 0;

            // The cloned database serves only the document-type lookups and the type-creation
            // scripts, and it is closed on both the return path and the catch path. Entities and
            // documents go through this._currentDb and the manager instead.
            DbUniversal sageCloneDb = RalnoRa.Data.Db.CurrentDatabase.Clone();
            try
            {
                // imported counts only rows whose Save, and Void where requested, completed
                // without an exception. Rows skipped for a missing entity or a failed save are not
                // counted.
                int imported = 0;
                System.Data.DataTable dtBills = this.GetBills(entityType);
                // A null or empty table skips all setup, and the method closes the clone and
                // returns 0.
                if (dtBills != null && dtBills.Rows.Count > 0)
                {
                    // allPayments maps a payment id to a number that is later used as a day count,
                    // since it is looked up in dictPm, which is keyed by IncrementDays.
                    Dictionary<int, int> allPayments = this.GetPayments();
                    DocumentTypeProvider docTypeProvider = new DocumentTypeProvider(sageCloneDb);
                    // dictPm keys payment modes by IncrementDays, and the first mode in
                    // GlobalListPaymentMode wins for a repeated day count. Example: modes with 30,
                    // 30 and 60 days give keys 30 and 60, and key 30 holds the first mode. Clones
                    // are stored, so the manager never receives the global instances.
                    Dictionary<int, RalnoRa.Entities.PaymentModeBE> dictPm = new Dictionary<int, PaymentModeBE>();
                    foreach (PaymentModeBE pmDays in GlobalVars.GlobalListPaymentMode)
                    {
                        if (!dictPm.ContainsKey(pmDays.IncrementDays))
                        {
                            dictPm.Add(pmDays.IncrementDays, pmDays.Clone());
                        }
                    }

                    // Only the pair of types for the requested entity kind is loaded, and the
                    // other pair stays null. The SetType branches test entityType the same way, so
                    // they read only the loaded pair.
                    XConfigDocumentsTypesBE docType = null;
                    XConfigDocumentsTypesBE customerDebitDocType = null;
                    XConfigDocumentsTypesBE purDocType = null;
                    XConfigDocumentsTypesBE supplierCreditDocType = null;
                    if (entityType == RalnoRa.Utils.EntityBaseType.Customer)
                    {
                        // Each code is looked up, the creation script runs if it is missing, and
                        // the code is looked up again. CCC and CCF come from
                        // CreateManualCheckingAccountDocTypes, while CCD and CFC come from
                        // CreateMoreManualCheckingAccountDocTypes. If a type is still null, the
                        // .Id access for a row with rule 2 or 3 throws outside the per-row try and
                        // ends the whole import through the outer catch.
                        docType = docTypeProvider.Get("CCC"); //Cobrança diversa
                        if (docType == null)
                        {//criar
                            UpdateScripts.CreateManualCheckingAccountDocTypes(sageCloneDb);
                            docType = docTypeProvider.Get("CCC");
                        }
                        customerDebitDocType = docTypeProvider.Get("CCD"); //Débito de cliente
                        if (customerDebitDocType == null)
                        {//criar
                            UpdateScripts.CreateMoreManualCheckingAccountDocTypes(sageCloneDb);
                            customerDebitDocType = docTypeProvider.Get("CCD");
                        }
                    }
                    else
                    {
                        purDocType = docTypeProvider.Get("CCF"); //Pagamento diverso
                        if (purDocType == null)
                        {//criar
                            UpdateScripts.CreateManualCheckingAccountDocTypes(sageCloneDb);
                            purDocType = docTypeProvider.Get("CCF");
                        }
                        supplierCreditDocType = docTypeProvider.Get("CFC"); //Crédito de cliente
                        if (supplierCreditDocType == null)
                        {//criar
                            UpdateScripts.CreateMoreManualCheckingAccountDocTypes(sageCloneDb);
                            supplierCreditDocType = docTypeProvider.Get("CFC");
                        }
                    }

                    EntityProvider entityProvider = new EntityProvider(this._currentDb);
                    // One manager serves every row. Init(true, 0) and SetSeries run at the top of
                    // each iteration, before any other setter, so each row's values are written
                    // after them.
                    ManualCheckingAccountManager manager = new ManualCheckingAccountManager();

                    int count = dtBills.Rows.Count;
                    // Stored amounts are divided by this factor. A zero or negative factor,
                    // including one that fails to parse as a positive number, falls back to 1, so
                    // the division never divides by zero.
                    decimal currencyFactor = 1.00M;

                    for (int i = 0; i < count; i++)
                    {
                        // Cancellation is checked before each row, so documents already saved
                        // remain. The method then closes the clone and returns the count reached
                        // so far.
                        if (_cancelPending) { break; }
                        DataRow row = dtBills.Rows[i];
                        transDocument = row["TransDocument"].ToString();
                        transSerial = row["TransSerial"].ToString();
                        // Convert.ToInt32 and Convert.ToDateTime on row values sit outside the
                        // per-row try. A non-numeric or non-date value therefore aborts the whole
                        // import through the outer catch.
                        transNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                        currencyFactor = StringUtils.StringToDecimal(row["CurrencyFactor"].ToString());
                        if (currencyFactor <= 0) currencyFactor = 1.00M;
                        DateTime date = Convert.ToDateTime(row["CreateDate"].ToString());
                        string contract = row["ContractReferenceNumber"].ToString();
                        // LedgerAccountRule chooses the document type further down. Only the
                        // values 2 and 3 are mapped.
                        int tenderType = Convert.ToInt32(row["LedgerAccountRule"].ToString());

                        //customer
                        string customerId = row["PartyId"].ToString();
                        // oldPartyId keeps the source id without the supplier prefix, because
                        // GetInactiveSupplier searches the source by that id while the global
                        // dictionary uses the prefixed key.
                        string oldPartyId = customerId;
                        string vat = row["PartyFederalTaxID"].ToString();
                        string name = row["PartyName"].ToString();
                        // A party id of "0" is never prefixed, so for suppliers it is looked up as
                        // plain "0".
                        if (customerId != "0")
                        {
                            if (entityType == EntityBaseType.Supplier)
                            {
                                // Example: supplier party "15" becomes SUPPLIER_PREFIX followed by
                                // "15", which is the key used in GlobalDictionaryEntities.
                                customerId = customerId.Insert(0, Utils.Utils.SUPPLIER_PREFIX);
                            }
                        }

                        DateTime dueDate = Convert.ToDateTime(row["DeferredPaymentDate"].ToString());
                        decimal totalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                        // Example: TotalAmount 246 with CurrencyFactor 2 gives 123, and a factor
                        // of 0 leaves 246 unchanged.
                        totalAmount = decimal.Divide(totalAmount, currencyFactor);

                        decimal retentionAmount = StringUtils.StringToDecimal(row["TotalRetentionAmount"].ToString());
                        retentionAmount = decimal.Divide(retentionAmount, currencyFactor);

                        string observation = row["Comments"].ToString();
                        int transStatus = Convert.ToInt32(row["TransStatus"].ToString());
                        int paymentId = Convert.ToInt32(row["PaymentID"].ToString());

                        // extRef joins document, serial and number, e.g. "FT A/12". It goes into
                        // the observation text, serves as the fallback extra reference and appears
                        // in per-row error messages.
                        string extRef = string.Format("{0} {1}/{2}", transDocument, transSerial, transNumber);

                        manager.Init(true, 0);
                        manager.SetSeries(xdSerie);
                        if (entityType == EntityBaseType.Customer)
                        {
                            // For customers, rule 2 selects CCC and rule 3 selects CCD. Any other
                            // rule leaves the type as it was after Init.
                            if (tenderType == 2) manager.SetType(docType.Id); //ccc
                            else if (tenderType == 3) manager.SetType(customerDebitDocType.Id); //ccd
                        }
                        else
                        {
                            // For suppliers the mapping is reversed compared with customers. Rule
                            // 2 selects the credit type (CFC) and rule 3 selects the plain type
                            // (CCF). A rule other than 2 or 3 leaves the type as it was after
                            // Init.
                            if (tenderType == 2) manager.SetType(supplierCreditDocType.Id); //pen CFC
                            else if (tenderType == 3) manager.SetType(purDocType.Id); //ded CCF
                        }

                        //If not create the entity
                        Entity entity;
                        // A known entity is cloned, so the edits below never touch the shared
                        // instance in GlobalDictionaryEntities. An unknown one is built from the
                        // source, and if that yields null the row is reported and skipped without
                        // being counted.
                        if (GlobalVars.GlobalDictionaryEntities.ContainsKey(customerId))
                        {
                            entity = GlobalVars.GlobalDictionaryEntities[customerId].Clone();
                        }
                        else
                        {//insert inactive entity
                            // Customers are looked up by customerId, which is not prefixed for
                            // customers, so it equals the source id. Suppliers use the unprefixed
                            // oldPartyId.
                            if (entityType == EntityBaseType.Customer) entity = this.GetInactiveCustomer(customerId);
                            else entity = this.GetInactiveSupplier(oldPartyId);
                            if (entity == null)
                            {
                                errorList.Add(string.Format("Nota Lançamento {0} {1}/{2}: A entidade com o código {3} não foi encontrada", transDocument, transSerial, transNumber, customerId));
                                continue;
                            }
                            // The helper has already placed the new entity in the global
                            // dictionary, so it is cloned before the bill's values are written
                            // onto it.
                            entity = entity.Clone();
                        }
                        // The clone takes the bill's VAT number and name, and is forced to be
                        // active, allowed for documents and free of a credit limit, whatever the
                        // stored entity says.
                        entity.Vat = vat;
                        entity.Inactive = false;
                        entity.ForbiddenDocuments = false;
                        entity.LimitCreditType = CreditLimitTypes.none;
                        entity.Name = name;

                        // The same entity object becomes both the account and the entity of the
                        // document.
                        manager.CurrentDocument.Account = entity;
                        manager.CurrentDocument.Entity = entity;

                        manager.SetCreateDate(date);
                        // The total is stored as a positive value, while PaidAmount keeps the sign
                        // of the converted amount. Example: -50 gives a total of 50 and a
                        // PaidAmount of -50.
                        manager.SetTotalAmount(Math.Abs(totalAmount));
                        manager.CurrentDocument.DueDate = dueDate;
                        manager.CurrentDocument.PaidAmount = totalAmount;

                        //colocar os comentarios
                        manager.CurrentDocument.Observation = observation;

                        // An empty Comments field makes the import reference the whole
                        // observation. Otherwise the reference is appended on a new line after the
                        // existing text.
                        if (string.IsNullOrEmpty(manager.CurrentDocument.Observation))
                        {
                            manager.CurrentDocument.Observation = "Importado de " + extRef;
                        }
                        else
                        {
                            manager.CurrentDocument.Observation += "\nImportado de " + extRef;
                        }

                        // A contract reference from the row takes precedence over the generated
                        // extRef as the extra document reference.
                        if (!string.IsNullOrEmpty(contract))
                        {
                            manager.CurrentDocument.ExtraDocReference = contract;
                        }
                        else
                        {
                            manager.CurrentDocument.ExtraDocReference = extRef;
                        }

                        // A payment mode is set only when the payment id is known and its day
                        // count matches a mode in dictPm. Otherwise the document keeps what Init
                        // gave it.
                        if (allPayments.ContainsKey(paymentId))
                        {
                            int numDays = allPayments[paymentId];
                            if (dictPm.ContainsKey(numDays))
                            {
                                manager.SetPaymentMode(dictPm[numDays]);
                                PaymentTypeBE pt = null;
                                if (pt != null)
                                {
                                    manager.CurrentDocument.PaymentType = pt;
                                }
                            }
                        }

                        // Failures in Save or Void are caught per row: a message with extRef is
                        // added and the loop continues with the next bill.
                        try
                        {
                            manager.Save();
                            // Rows with TransStatus 1 are saved and then voided. IsNew is set to
                            // false between the two calls, and the row counts as imported only if
                            // both succeed.
                            if (transStatus == 1)
                            {
                                manager.CurrentDocument.IsNew = false;
                                manager.Void();
                            }
                            imported++;
                        }
                        catch (Exception ex)
                        {
                            errorList.Add(string.Format("Nota Lançamento {0} : {1}", extRef, ex.Message));
                        }

                        // Progress is reported after every row, skipped or not, as an integer
                        // percentage. Example: row 3 of 8 gives 300 / 8 = 37. count is above 0
                        // here, so the division is defined.
                        _detailProgress = string.Format("{0} de {1}", (i + 1), count);
                        ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(((i + 1) * 100) / count, null));
                    }
                }
                // This path is also reached when there are no bill rows, and then it returns 0.
                sageCloneDb.Close();
                sageCloneDb = null;
                return imported;
            }
            catch (Exception ex)
            {
                // The clone is closed, a summary naming the last bill read is added to errorList,
                // and the exception is logged before it is rethrown.
                sageCloneDb.Close();
                sageCloneDb = null;
                errorList.Add(string.Format("Erro ao importar {0} {1}/{2}. Detalhes em baixo", transDocument, transSerial, transNumber));
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps a payment mechanism to the first global payment type with the matching code. For
        /// CC, a non-empty saftPayment code is tried first and "CC" is the fallback. Each other
        /// listed mechanism uses its own code, and an unlisted value or a missing type returns
        /// null.
        /// </summary>
        private PaymentTypeBE GetPaymentType(SagePaymentMechanism tenderType, string saftPayment)
        {
            PaymentTypeBE result = null;
            switch (tenderType)
            {
                case SagePaymentMechanism.CC:
                    if (!string.IsNullOrEmpty(saftPayment))
                    {
                        result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == saftPayment);
                        if (result == null)
                            result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "CC");
                    }
                    else
                    {
                        result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "CC");
                    }

                    break;
                case SagePaymentMechanism.CH:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "CH");
                    break;
                case SagePaymentMechanism.CO:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "CO");
                    break;
                case SagePaymentMechanism.CS:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "CS");
                    break;
                case SagePaymentMechanism.DE:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "DE");
                    break;
                case SagePaymentMechanism.LC:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "LC");
                    break;
                case SagePaymentMechanism.NU:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU");
                    break;
                case SagePaymentMechanism.TB:
                    result = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "TB");
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds a customer entity from the first source row found by GetCustomer and saves it
        /// through EntityProvider. When the save succeeds it registers the entity globally, then
        /// copies contacts and addresses. Returns null when no row exists or when any step inside
        /// the try throws. A save that returns false still returns the entity, unregistered.
        /// </summary>
        private Entity GetInactiveCustomer(string inactivePartyId)
        {
            System.Data.DataTable dtCustomer = GetCustomer(inactivePartyId);
            if (dtCustomer != null && dtCustomer.Rows.Count > 0)
            {
                Dictionary<int, int> allPayments = this.GetPayments();
                // This is the same first-wins map by IncrementDays as in ImportBills, but it holds
                // the global PaymentModeBE instances rather than clones.
                Dictionary<int, RalnoRa.Entities.PaymentModeBE> dictPm = new Dictionary<int, PaymentModeBE>();
                foreach (PaymentModeBE pmDays in GlobalVars.GlobalListPaymentMode)
                {
                    if (!dictPm.ContainsKey(pmDays.IncrementDays))
                    {
                        dictPm.Add(pmDays.IncrementDays, pmDays);
                    }
                }
                EntityProvider provider = new EntityProvider(this._currentDb);
                Entity newEntity;
                DataRow row = dtCustomer.Rows[0];
                // FillCustomer fills newEntity through its out parameter from the row, using the
                // payment maps.
                this.FillCustomer(row, out newEntity, allPayments, dictPm, false);
                try
                {
                    if (provider.Save(newEntity, true))
                    {
                        // The KeyId check keeps GlobalListEntity and GlobalDictionaryEntities free
                        // of duplicates, because Dictionary.Add would throw on an existing key.
                        if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(newEntity.KeyId))
                        {
                            GlobalVars.GlobalListEntity.Add(newEntity);
                            GlobalVars.GlobalDictionaryEntities.Add(newEntity.KeyId, newEntity);
                        }
                    }
                    // Contacts and addresses are read from the source by the source PartyID and
                    // attached to the new entity's KeyId. An exception here also makes the method
                    // return null, even though the entity may already be saved and registered.
                    if (row["PartyID"] != null)
                    {
                        string partyId = row["PartyID"].ToString();
                        InsertEntityContacts(partyId, newEntity.KeyId, EntityContactType.Customer);
                        InsertEntityAddress(partyId, newEntity.KeyId);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                return newEntity;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Supplier counterpart of GetInactiveCustomer, using GetSupplier, FillSupplier and the
        /// Supplier contact type. It receives the source id without the supplier prefix.
        /// </summary>
        private Entity GetInactiveSupplier(string inactivePartyId)
        {
            System.Data.DataTable dtSupplier = GetSupplier(inactivePartyId);
            if (dtSupplier != null && dtSupplier.Rows.Count > 0)
            {
                Dictionary<int, int> allPayments = this.GetPayments();
                Dictionary<int, RalnoRa.Entities.PaymentModeBE> dictPm = new Dictionary<int, PaymentModeBE>();
                foreach (PaymentModeBE pmDays in GlobalVars.GlobalListPaymentMode)
                {
                    if (!dictPm.ContainsKey(pmDays.IncrementDays))
                    {
                        dictPm.Add(pmDays.IncrementDays, pmDays);
                    }
                }
                EntityProvider provider = new EntityProvider(this._currentDb);
                Entity newEntity;
                DataRow row = dtSupplier.Rows[0];
                this.FillSupplier(row, out newEntity, allPayments, dictPm, false);
                try
                {
                    if (provider.Save(newEntity, true))
                    {
                        if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(newEntity.KeyId))
                        {
                            GlobalVars.GlobalListEntity.Add(newEntity);
                            GlobalVars.GlobalDictionaryEntities.Add(newEntity.KeyId, newEntity);
                        }
                    }
                    if (row["PartyID"] != null)
                    {
                        string partyId = row["PartyID"].ToString();
                        InsertEntityContacts(partyId, newEntity.KeyId, EntityContactType.Supplier);
                        InsertEntityAddress(partyId, newEntity.KeyId);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                return newEntity;
            }
            else
            {
                return null;
            }
        }

        public System.Data.DataTable GetAllPaymentModes()
        {
            // Reads every payment condition with its date type, day count and week day. The day
            // counts are what dictPm lookups elsewhere are matched against.
            string query = @"SELECT PaymentID, 
                                    Description,
                                    PaymentDateType,
                                    PaymentDays,
                                    WeekDay
                            FROM Payment";
            return GetDataTable(query);
        }

        public System.Data.DataTable GetAllCustomerContract()
        {
            string query = "SELECT CUSTOMERCONTRACTID, CUSTOMERCONTRACTID, SERIALTOCREATE, DOCUMENTTOCREATE, PERIODICITY, DAYS, PAYMENTID, PRICELINEID, CONTRACTTAXINCLUDED, LastContractDate, InitialDate, FinalDate, NextContractDate, CustomerID, PartyAddressId FROM CUSTOMERCONTRACT";
            return this.GetDataTable(query);
        }

        public System.Data.DataTable GetAllCustomerContractItem()
        {
            string query = "SELECT CustomerID, CustomerContractID, ItemId, ColorId, SizeId, ItemDescription, Quantity, UnitPrice, TaxIncludedPrice, Discount FROM CUSTOMERCONTRACTITEM";
            return this.GetDataTable(query);
        }

        public System.Data.DataTable GetAllAddress(string partyId)
        {
            // Only addresses with an AddressID above 0 for the given party are returned.
            string query = @"SELECT PartyID, AddressID, AddressLine1, AddressLine2, CountryID, Postalcode, AddressTypeCode FROM PartyAddress WHERE PartyAddress.addressid > 0 AND PartyID = @p_partyId ";
            DbParameter[] param = new DbParameter[1];
            // The parameter class follows the connection: OleDbParameter for Access, SqlParameter
            // for every other type.
            if (this._config.ExtConnection.ConnType == ExtConnType.Access) param[0] = new OleDbParameter("@p_partyId", partyId);
            else param[0] = new SqlParameter("@p_partyId", partyId);
            return GetDataTable(query, param);
        }

        private System.Data.DataTable GetAllSalesman()
        {
            string query = @"SELECT SalesmanID, SalesmanName, AddressLine1, AddressLine2, CountryID, Postalcode, MaximumDiscount, ComissionOnSale FROM SalesMan";
            return this.GetDataTable(query);
        }

        private System.Data.DataTable GetAllFamilies()
        {
            string query = @"SELECT FAMILYID, DESCRIPTION, PARENTID FROM FAMILY";
            return this.GetDataTable(query);
        }

        private System.Data.DataTable GetAllItems()
        {
            string query;
            // <<DISCONTINUED>> is a placeholder replaced below. The Microsip form filters names by
            // language through an inner join with ConfSystem and has no WHERE. The other form uses
            // parenthesised joins and already has a WHERE on the default language.
            if (this._config.ExtConnection.ConnType == ExtConnType.Microsip)
                query = @"SELECT ITEM.ItemID, ITEM.ItemType, Discontinued, ReadQuantityFromScale, BarCode, BarCodeType, TareValue, MeasureLength, MeasureWidth, MeasureDepth, TaxableGroupID, ShortDescription, IM.Description AS ItemDescription, ITEM.Comments AS Observation, ITEM.InformationMessage AS WarningMessage, FamilyID, StockManagement, ItemPictureName, UnitOfSaleID, WeightMeasure, WeightUnitOfMeasure, UM.Description AS UM_Description, UseComponentPrices, UseComponentPriceLineID FROM ITEM LEFT JOIN ItemNames as IM ON Item.ItemID = IM.ItemID INNER JOIN ConfSystem CS ON IM.LanguageID = CS.DefaultLanguageID LEFT JOIN UnitOfMeasure as UM ON ITEM.UnitOfSaleID = UM.UnitOfmeasureID <<DISCONTINUED>>";
            else
                query = @"SELECT ITEM.ItemID, ITEM.ItemType, Discontinued, ReadQuantityFromScale, BarCode, BarCodeType, TareValue, MeasureLength, MeasureWidth, MeasureDepth, TaxableGroupID, ShortDescription, IM.Description AS ItemDescription, ITEM.Comments AS Observation, ITEM.InformationMessage AS WarningMessage, FamilyID, StockManagement, ItemPictureName, UnitOfSaleID, WeightMeasure, WeightUnitOfMeasure, UM.Description AS UM_Description, UseComponentPrices, UseComponentPriceLineID FROM (ITEM LEFT JOIN ItemNames as IM ON Item.ItemID = IM.ItemID) LEFT JOIN UnitOfMeasure as UM ON ITEM.UnitOfSaleID = UM.UnitOfmeasureID WHERE IM.LanguageID = (SELECT DefaultLanguageID FROM ConfSystem) <<DISCONTINUED>> ";


            // When discontinued items are imported, the placeholder is simply removed. Otherwise
            // Discontinued = 0 becomes a new WHERE clause in the Microsip form and an extra AND
            // condition in the other form.
            if (this._config.ImportDiscontinuedItems)
            {
                query = query.Replace("<<DISCONTINUED>>", "");
            }
            else
            {

                if (this._config.ExtConnection.ConnType == ExtConnType.Microsip)
                    query = query.Replace("<<DISCONTINUED>>", " WHERE Item.Discontinued = 0 ");
                else
                    query = query.Replace("<<DISCONTINUED>>", " AND Item.Discontinued = 0 ");
            }
            return this.GetDataTable(query);
        }

        private System.Data.DataTable GetAllItemComponents(string itemKeyId)
        {
            string query = @"SELECT 
                                              ComponentItemID, 
                                              ComponentFamilyID,
                                              ComponentItemGroupID,
                                              ComponentColorID, 
                                              ComponentSizeID, 
                                              ItemFormula,
                                              SequenceNumber,
                                              Quantity
                                           FROM ItemComponents
                                           WHERE ItemId = @p_itemKeyId AND
                                                 ItemFormula <= ''";

            DbParameter[] param = new DbParameter[1];
            // The item id is passed as a parameter of the class matching the connection, as in
            // GetAllAddress.
            if (this._config.ExtConnection.ConnType == ExtConnType.Access) param[0] = new OleDbParameter("@p_itemKeyId", itemKeyId);
            else param[0] = new SqlParameter("@p_itemKeyId", itemKeyId);
            return this.GetDataTable(query, param);
        }

        /// <summary>
        /// Returns true only when the Color table has at least one row. A null result, no rows or a
        /// count of 0 all give false.
        /// </summary>
        public bool ExistColorSize()
        {
            string sql = "SELECT COUNT(*) as tempC FROM Color";
            System.Data.DataTable dtColor = this.GetDataTable(sql);
            if (dtColor != null && dtColor.Rows.Count > 0)
            {
                int count = Convert.ToInt32(dtColor.Rows[0]["tempC"].ToString());
                if (count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes sure the local ItemAttribute table has rows named 'Tamanho' and 'Cor', and returns
        /// their ids through sizeId and colorId. Returns true when nothing had to be inserted, or
        /// when the insert reported affected rows.
        /// </summary>
        public bool InsertBasicAttributeTypes(out int colorId, out int sizeId)
        {
            bool insertSize = false;
            bool insertColor = false;

            // These defaults are the ids used when the table is empty: 1 for size and 2 for color.
            sizeId = 1;
            colorId = 2;

            // Counter is the next free id, Max(Id) + 1. On an empty table Max is null and ifnull
            // turns the result into 1.
            DataRow attrTypeCountRow = this._currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From ItemAttribute");
            int counter = Convert.ToInt32(attrTypeCountRow["Counter"].ToString());
            if (counter == 1)
            {
                insertSize = true;
                insertColor = true;
            }
            else
            {
                // On a non-empty table each name is looked up, and a missing one takes the next
                // free id. Example: with max Id 5 and neither name present, size gets 6 and color
                // 7. With only size present, color gets 6.
                string selectSize = "Select Id From ItemAttribute WHERE Name = 'Tamanho' Limit 1";
                string selectColor = "Select Id From ItemAttribute WHERE Name = 'Cor' Limit 1";
                DataRow row = this._currentDb.GetDataRow(selectSize);
                if (row != null)
                {
                    // A found row with a null Id keeps the default id, 1 or 2, and nothing is
                    // inserted for that name.
                    if (!row.IsNull("Id"))
                        sizeId = Convert.ToInt32(row["Id"].ToString());
                }
                else
                {
                    insertSize = true;
                    sizeId = counter;
                    counter++;
                }
                DataRow rowC = this._currentDb.GetDataRow(selectColor);
                if (rowC != null)
                {
                    if (!rowC.IsNull("Id"))
                        colorId = Convert.ToInt32(rowC["Id"].ToString());
                }
                else
                {
                    insertColor = true;
                    colorId = counter;
                }
            }

            string insert = "";
            int result = 0;

            // Both parameters are always passed, including to the single-row inserts, which
            // reference only one of them.
            DbParameter[] param = new DbParameter[2];
            param[0] = this._currentDb.CreateParameter("@p_sizeId", sizeId);
            param[1] = this._currentDb.CreateParameter("@p_colorId", colorId);

            if (insertColor && insertSize)
            {
                insert = @"INSERT INTO ItemAttribute (Id, Name, BarcodeDigits)
                                 VALUES 
                                    (@p_sizeId, 'Tamanho', 0), 
                                    (@p_colorId, 'Cor', 0)";
                result = this._currentDb.ExecuteCommand(insert, param);
            }
            else if (insertSize && !insertColor)
            {
                insert = @"INSERT INTO ItemAttribute (Id, Name, BarcodeDigits)
                                 VALUES 
                                    (@p_sizeId, 'Tamanho', 0)";
                result = this._currentDb.ExecuteCommand(insert, param);
            }
            else if (!insertSize && insertColor)
            {
                insert = @"INSERT INTO ItemAttribute (Id, Name, BarcodeDigits)
                                 VALUES 
                                    (@p_colorId, 'Cor', 0)";
                result = this._currentDb.ExecuteCommand(insert, param);
            }
            else
            {
                // Both rows already exist, so nothing is written.
                return true;
            }
            return result > 0;
        }

        public void UpdateBarcodeDigitsItemAtribute(int colorId, int colorBarcodeSize, int sizeId, int sizeBarcodeSize)
        {
            // Two UPDATE statements run as one command. An id that matches no row leaves the table
            // unchanged for that attribute.
            string query = @"UPDATE ItemAttribute 
                             SET 
                             BarcodeDigits = @p_colorBarcodeSize
                             WHERE Id = @p_colorId;
                             UPDATE ItemAttribute 
                             SET 
                             BarcodeDigits = @p_sizeBarcodeSize
                             WHERE Id = @p_sizeId; ";
            DbParameter[] param = new DbParameter[4];
            param[0] = this._currentDb.CreateParameter("@p_colorId", colorId);
            param[1] = this._currentDb.CreateParameter("@p_colorBarcodeSize", colorBarcodeSize);
            param[2] = this._currentDb.CreateParameter("@p_sizeId", sizeId);
            param[3] = this._currentDb.CreateParameter("@p_sizeBarcodeSize", sizeBarcodeSize);
            this._currentDb.ExecuteCommand(query, param);
        }

        private System.Data.DataTable GetAllAttributeColor()
        {
            // Color id 0 is excluded from the list.
            string query = "SELECT ColorID, Description FROM Color WHERE ColorId <> 0";
            return GetDataTable(query);
        }

        private System.Data.DataTable GetAllAttributeSize()
        {
            // Size id 0 is excluded. Size is bracketed because the name is written as a quoted
            // identifier in the source SQL.
            string query = "SELECT SizeID, Description FROM [Size] WHERE SizeId <> 0";
            return GetDataTable(query);
        }

        private System.Data.DataTable GetColorSizeItemBarcodeConf()
        {
            string query = "SELECT ColorSizeItemBarCode FROM ConfSystem";
            return GetDataTable(query);
        }

        public System.Data.DataTable GetAllAttributeMapping(int colorId, int sizeId)
        {
            // One row per item-color link and one per item-size link. The colorId and sizeId
            // integers passed in are written into the SQL text as the AttributeId of each half.
            // Color links get AskPrice 0 and size links AskPrice 1, both with StockControl 1 and
            // SequenceNumber as the value order.
            string query = @"(Select 
                                ItemId as ItemKeyId,
                                " + colorId + @" as AttributeId,
                                ColorId as AttributeValueId,
                                SequenceNumber as ValueOrder,
                                1 as StockControl,
                                0 as AskPrice
                              From ItemColor )
                              UNION ALL
                              (Select
                                ItemId as ItemKeyId,
                                " + sizeId + @" as AttributeId,
                                SizeId as AttributeValueId,
                                SequenceNumber as ValueOrder,
                                1 as StockControl,
                                1 as AskPrice
                              From ItemSize)";
            return GetDataTable(query);
        }

        public void SaveDataTableToMysql(System.Data.DataTable dtMapping, string tableName)
        {
            // Every row is marked Added so the data adapter sends an INSERT for each one. Rows
            // loaded from a query start as Unchanged, and Update skips rows in that state.
            foreach (DataRow row in dtMapping.Rows)
                row.SetAdded();

            // The placeholders are filled from the IniFile settings, so this connection targets
            // the local database configured there.
            var connectionString = @"Server=<<SERVER>>;Port=<<PORT>>;Database=<<DATABASENAME>>;User ID=<<USERNAME>>;Password=<<PASSWORD>>;Pooling=true;convertzerodatetime=true;";

            //Replacing custom connection string variables 
            connectionString = connectionString.Replace("<<SERVER>>", IniFile.DbServer);
            connectionString = connectionString.Replace("<<DATABASENAME>>", IniFile.DbName);
            connectionString = connectionString.Replace("<<USERNAME>>", IniFile.DbUser);
            connectionString = connectionString.Replace("<<PASSWORD>>", IniFile.DbPassword);
            connectionString = connectionString.Replace("<<PORT>>", IniFile.DbPort.ToString());

            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
            {
                conn.Open();
                conn.ChangeDatabase(IniFile.DbName);
                // All inserts run inside one Serializable transaction that is committed only after
                // Update returns. If Update throws, the using blocks end before Commit, so nothing
                // from this call is committed.
                using (MySql.Data.MySqlClient.MySqlTransaction transaction = conn.BeginTransaction(IsolationLevel.Serializable))
                {
                    using (MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand())
                    {
                        command.Connection = conn;
                        command.Transaction = transaction;
                        // The limit 1 select only gives MySqlCommandBuilder the table's columns,
                        // from which it builds the INSERT command. The DataTable's column names
                        // must therefore match those of tableName.
                        command.CommandText = "SELECT * from " + tableName + " limit 1";
                        using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter(command))
                        {
                            // Inserts are sent to the server in batches of up to 100 rows.
                            adapter.UpdateBatchSize = 100;
                            using (MySql.Data.MySqlClient.MySqlCommandBuilder mySqlCommandBuilder = new MySql.Data.MySqlClient.MySqlCommandBuilder(adapter))
                            {
                                adapter.Update(dtMapping);
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        private System.Data.DataTable GetAllBarcodes()
        {
            string query = string.Empty;
            if (this._config.ExtConnection.ConnType == ExtConnType.Microsip)
            {
                // Both forms return barcode rows whose POSItemID differs from ItemID. Microsip
                // compares with != while the other connection types use NOT LIKE.
                query = @"SELECT ItemId, ColorID, SizeID, Positemid, description, quantity, BarcodeType, salePrice, TaxIncludedSalePrice FROM PosIdentity WHERE ItemID != POSItemID";
            }
            else
            {
                query = @"SELECT ItemId, ColorID, SizeID, Positemid, description, quantity, BarcodeType, salePrice, TaxIncludedSalePrice FROM PosIdentity WHERE ItemID NOT LIKE POSItemID";
            }

            return GetDataTable(query);
        }

        public System.Data.DataTable GetAllCategories()
        {
            // Returns only the item group ids, with no description columns.
            string query = @"Select ItemGroupID From ItemGroup ";
            return GetDataTable(query);
        }

    }
}
