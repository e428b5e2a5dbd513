/*
 * Copies rows from intermediate tables into the application's own records: customer contracts with
 * their item lines, warehouses with load/unload places, other debtor/creditor entities, banks with
 * their bank accounts, and open customer and supplier balances as manual checking-account
 * documents. Each public method reads a DataTable through a Get call, walks it row by row, stops
 * early when the shared _cancelPending flag is set, maps the row to an entity and saves it through
 * a provider bound to _currentDb. Most methods look for an existing record first, either through a
 * provider query or the preloaded GlobalVars collections. They skip that record when
 * _config.ImportDataJustIfNotExist is set and update it in place otherwise. Per-row save failures
 * go into errorList and the loop carries on, while _detailProgress and the ProgressChanged event
 * are refreshed after every row, skipped ones included. For the methods that update, the returned
 * count includes updates as well as inserts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using System.Windows;
using RalnoRa.Data;
using GardeRel.Entities;
using GardeRel.Utils;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        #region Avenças

        /// <summary>
        /// Passagem das tabelas intermédias para o XDPeople
        /// </summary>
        public int InsertXDCovenantsAgreement(Dictionary<string, int> documentsTypes, Dictionary<string, int> documentsSeries, int sizeId, int colorId, out List<String> errorList)
        {

            // Builds one agreement per contract row, fills its item list from the second table,
            // then saves it. documentsTypes and documentsSeries translate the source codes into
            // local ids. sizeId and colorId are the attribute ids that the per-item size and color
            // values are paired with. An exception outside the per-row save, such as a failed
            // numeric conversion, leaves the loop, is logged and is rethrown, so rows already
            // saved stay saved.
            try
            {
                // Assigned before anything else, so the out parameter is set on every path that
                // returns normally.
                errorList = new List<string>();
                int inserts = 0;

                // Both tables are read once up front. If either comes back null, nothing is
                // imported and 0 is returned.
                DataTable dtTable = GetAllCustomerContract();
                DataTable dtTableItems = GetAllCustomerContractItem();
                if (dtTable != null && dtTableItems != null)
                {
                    CovenantsAgreement covenantAgre1, covAgre;
                    CovenantsAgreementProvider provCovenants = new CovenantsAgreementProvider(_currentDb);

                    // Used for the progress percentage. With 3 rows, after the first row (i = 0)
                    // the integer result is 1 * 100 / 3 = 33. An empty table never enters the
                    // loop, so there is no division by zero.
                    int rowCount = dtTable.Rows.Count;
                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {

                        // A cancel request stops before the next row is touched, and the count of
                        // rows saved so far is still returned.
                        if (_cancelPending)
                        {
                            break;
                        }
                        DataRow dtRow = dtTable.Rows[i];


                        covenantAgre1 = null;
                        covAgre = new CovenantsAgreement();
                        // A fresh id, kept only for a new agreement. For an existing one it is
                        // replaced by the stored id just before saving.
                        covAgre.Id = Guid.NewGuid();

                        covAgre.EntityKeyId = dtRow["CustomerID"].ToString();
                        covAgre.Name = dtRow["CUSTOMERCONTRACTID"].ToString();

                        // An agreement is identified by customer key plus contract id, which is
                        // held in Name.
                        covenantAgre1 = provCovenants.GetCostumerCovenantsAgreement(covAgre.EntityKeyId, covAgre.Name);

                        // The existing agreement is left untouched in this mode. Progress is still
                        // reported so the bar keeps moving over skipped rows.
                        if (covenantAgre1 != null && _config.ImportDataJustIfNotExist)
                        {
                            _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                            if (ProgressChanged != null)
                                ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                            continue;
                        }

                        covAgre.Description = dtRow["CUSTOMERCONTRACTID"].ToString();

                        int doc = 0;
                        // An unmapped series or document code yields 0, because TryGetValue sets
                        // the out value to its default when the key is missing.
                        documentsSeries.TryGetValue(dtRow["SERIALTOCREATE"].ToString(), out doc);
                        covAgre.DocumentSerie = doc;

                        doc = 0;
                        documentsTypes.TryGetValue(dtRow["DOCUMENTTOCREATE"].ToString(), out doc);

                        covAgre.DocumentType = doc;

                        // This conversion sits outside the per-row try, so a non-numeric
                        // PERIODICITY ends the whole import through the outer catch.
                        int pc = Convert.ToInt32(dtRow["PERIODICITY"].ToString());

                        // Default value for the cases that set only a type, and for any code the
                        // switch does not match.
                        covAgre.PeriodicityValue = 1;
                        // Source codes map to (type, value) pairs as follows. 0 gives (1, DAYS
                        // column), 1 gives (3, 1), 2 gives (3, 2), 3 gives (3, 3), 4 gives (3, 6),
                        // 5 gives (4, 1), 7 gives (2, 2) and 8 gives (3, 4). Code 6 and any
                        // unlisted code keep whatever PeriodicityType a new CovenantsAgreement
                        // starts with, with value 1.
                        switch (pc)
                        {
                            case 0:
                                covAgre.PeriodicityType = 1;
                                covAgre.PeriodicityValue = Convert.ToInt32(dtRow["DAYS"].ToString());
                                break;
                            case 1:
                                covAgre.PeriodicityType = 3;
                                break;
                            case 2:
                                covAgre.PeriodicityType = 3;
                                covAgre.PeriodicityValue = 2;
                                break;
                            case 3:
                                covAgre.PeriodicityType = 3;
                                covAgre.PeriodicityValue = 3;
                                break;
                            case 4:
                                covAgre.PeriodicityType = 3;
                                covAgre.PeriodicityValue = 6;
                                break;
                            case 5:
                                covAgre.PeriodicityType = 4;
                                break;
                            case 6:
                                break;
                            case 7:
                                covAgre.PeriodicityType = 2;
                                covAgre.PeriodicityValue = 2;
                                break;
                            case 8:
                                covAgre.PeriodicityType = 3;
                                covAgre.PeriodicityValue = 4;
                                break;
                        }

                        // A payment id of 0 is replaced by 1, so the agreement always carries a
                        // non-zero payment mode.
                        covAgre.PaymentMode = Convert.ToInt32(dtRow["PAYMENTID"].ToString());
                        if (covAgre.PaymentMode == 0)
                            covAgre.PaymentMode = 1;
                        covAgre.IsGlobal = false;

                        // The numeric PRICELINEID is used directly as the CovenantAgreementPrices
                        // value.
                        covAgre.PriceType = (CovenantAgreementPrices)Convert.ToInt32(dtRow["PRICELINEID"].ToString());
                        // Only the text "FALSE", in any letter case, gives false. Any other text,
                        // including an empty value, gives true.
                        covAgre.WithTax = dtRow["CONTRACTTAXINCLUDED"].ToString().Equals("FALSE",StringComparison.InvariantCultureIgnoreCase) ? false : true;

                        // Generated anew on every run, for updates as well as inserts.
                        covAgre.CustomerCovenantAgreementId = Guid.NewGuid();

                        DateTime dt;
                        // When TryParse fails, it sets the out value to DateTime.MinValue, so an
                        // empty or unreadable date is stored as MinValue.
                        DateTime.TryParse(dtRow["LastContractDate"].ToString(), out dt);
                        covAgre.LastProcessDate = dt;

                        DateTime dt1;
                        DateTime.TryParse(dtRow["InitialDate"].ToString(), out dt1);
                        covAgre.InitialDate = dt1;

                        // The MaxValue start is overwritten by TryParse even when parsing fails. A
                        // failed parse therefore yields MinValue, and the check below turns it
                        // back into MaxValue so a missing final date means no end date.
                        DateTime dt2 = DateTime.MaxValue;
                        DateTime.TryParse(dtRow["FinalDate"].ToString(), out dt2);
                        if (dt2 == DateTime.MinValue)
                            dt2 = DateTime.MaxValue;
                        covAgre.FinalDate = dt2;

                        DateTime dt3;
                        DateTime.TryParse(dtRow["NextContractDate"].ToString(), out dt3);
                        covAgre.NextDate = dt3;

                        covAgre.Address = Convert.ToInt32(dtRow["PartyAddressId"].ToString());

                        covAgre.ItemList = new List<CovenantAgreementItem>();

                        CovenantAgreementItem cai;
                        // Every item row is scanned for every contract row, so the work grows with
                        // contracts times items.
                        foreach (DataRow dtRow2 in dtTableItems.Rows)
                        {
                            // The customer id is matched ignoring letter case, but the contract id
                            // is matched with an exact, case-sensitive comparison.
                            if (covAgre.EntityKeyId.Equals(dtRow2["CustomerID"].ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                                covAgre.Name.Equals(dtRow2["CustomerContractID"].ToString()))
                            {
                                cai = new CovenantAgreementItem();

                                int sizeIdLocal = 0;
                                int colorIdLocal = 0;

                                cai.ItemKeyId = dtRow2["ItemId"].ToString();
                                sizeIdLocal = Convert.ToInt32(dtRow2["SizeId"].ToString());
                                colorIdLocal = Convert.ToInt32(dtRow2["ColorId"].ToString());

                                // A variant key is built only when the item has a size or a color.
                                // Both pairs are always added, so an item with only a color still
                                // carries its size pair with value 0.
                                if (colorIdLocal != 0 || sizeIdLocal != 0)
                                {
                                    List<ItemAttributeElement> lstItemAttributeElement = new List<ItemAttributeElement>();
                                    lstItemAttributeElement.Add(new ItemAttributeElement(sizeId, sizeIdLocal));
                                    lstItemAttributeElement.Add(new ItemAttributeElement(colorId, colorIdLocal));

                                    cai.AttributesKey = ItemAttributeElement.GetKey(lstItemAttributeElement);
                                }

                                cai.Description = dtRow2["ItemDescription"].ToString();
                                cai.Quantity = StringUtils.StringToDecimal(dtRow2["Quantity"].ToString());
                                cai.UnitPrice = StringUtils.StringToDecimal(dtRow2["UnitPrice"].ToString());
                                // NetPrice is filled from the same UnitPrice column as UnitPrice.
                                cai.NetPrice = StringUtils.StringToDecimal(dtRow2["UnitPrice"].ToString());
                                cai.TaxIncludedPrice = StringUtils.StringToDecimal(dtRow2["TaxIncludedPrice"].ToString());
                                cai.Discount = StringUtils.StringToDecimal(dtRow2["Discount"].ToString());

                                covAgre.ItemList.Add(cai);
                            }
                        }

                        try
                        {
                            // An existing agreement keeps its stored id and is saved with false; a
                            // new one is saved with true. Both paths add to the returned count.
                            if (covenantAgre1 != null)
                            {
                                covAgre.Id = covenantAgre1.Id;
                                provCovenants.Save(covAgre, false);
                                inserts++;
                            }
                            else
                            {
                                provCovenants.Save(covAgre, true);
                                inserts++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only a save failure is caught here. The row is reported by the
                            // agreement's Guid and the loop moves on to the next contract.
                            errorList.Add(string.Format("Avença {0} : {1}", covAgre.Id, ex.Message));
                        }

                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }

                return inserts;
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row save is logged and rethrown, so the caller does
                // not receive errorList in that case.
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion



        #region Armazens

        /// <summary>
        /// Passagem das tabelas intermédias para o XDPeople
        /// </summary>
        public int InsertXDWarehouses(out List<String> errorList)
        {
            // Imports warehouses by numeric id and, for warehouses with an address, creates one
            // load/unload place. Existing warehouses are detected through
            // GlobalVars.GlobalListWarehouses rather than a database query.
            try
            {
                errorList = new List<string>();

                int inserts = 0;
                // A null table means nothing is imported and 0 is returned.
                DataTable dtTable = GetAllWarehouses();
                if (dtTable != null)
                {
                    WarehouseBE warehouse2, warehouse;
                    WarehouseProvider provWarehouse = new WarehouseProvider(_currentDb);
                    LoadUnloadAddressProvider provLoadUnloadAddress = new LoadUnloadAddressProvider(_currentDb);

                    int rowCount = dtTable.Rows.Count;
                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {
                        if (_cancelPending)
                        {
                            break;
                        }

                        DataRow dtRow = dtTable.Rows[i];


                        warehouse2 = null;
                        warehouse = new WarehouseBE();

                        // The conversion runs outside the per-row try, so a non-numeric
                        // WarehouseID ends the whole import through the outer catch.
                        warehouse.Id = Convert.ToInt32(dtRow["WarehouseID"].ToString());

                        // When the global list has not been loaded, every row is treated as a new
                        // warehouse and inserted.
                        if (GlobalVars.GlobalListWarehouses != null)
                        {
                            warehouse2 = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == warehouse.Id);
                            if (warehouse2 != null && _config.ImportDataJustIfNotExist)
                            {
                                _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                                if (ProgressChanged != null)
                                    ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                                continue;
                            }
                        }

                        warehouse.Description = dtRow["Description"].ToString();

                        string line1 = dtRow["AddressLine1"].ToString();
                        string line2 = dtRow["AddressLine2"].ToString();

                        // A load/unload place is considered only when at least one address line
                        // has text.
                        if (!string.IsNullOrEmpty(line1) || !string.IsNullOrEmpty(line2))
                        {
                            LoadUnloadPlaceBE load2 = null;
                            LoadUnloadPlaceBE load = new LoadUnloadPlaceBE();
                            load.WarehouseId = warehouse.Id;

                            if (GlobalVars.GlobalListLoadUnloadPlace != null)
                            {
                                // Only the first place already linked to this warehouse id is
                                // checked. If one exists, no new place is added, even when the
                                // address differs.
                                load2 = GlobalVars.GlobalListLoadUnloadPlace.FirstOrDefault(x => x.WarehouseId == warehouse.Id);
                            }

                            if (load2 == null)
                            {
                                // Both address lines are joined with a newline, so an empty second
                                // line leaves a trailing newline.
                                load.Description = line1 + "\n" + line2;
                                load.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(dtRow["CountryID"].ToString());
                                // The postal field is split on spaces. The first token becomes the
                                // postal code and only the second token becomes the city:
                                // "1000-001 Lisboa Centro" gives postal code "1000-001" and city
                                // "Lisboa".
                                string[] postalCode = dtRow["Postalcode"].ToString().Split(' ');
                                if (postalCode.Length > 0)
                                    load.PostalCode = postalCode[0].Trim();
                                else
                                    load.PostalCode = "0000-000";
                                if (postalCode.Length > 1)
                                    load.City = postalCode[1];

                                // The place is saved before the warehouse itself. A failure here
                                // is only logged and not added to errorList, and the warehouse is
                                // still saved.
                                try
                                {
                                    provLoadUnloadAddress.Save(load, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(ex);
                                }
                            }
                        }

                        try
                        {
                            // A new warehouse is saved with true. An existing one keeps the
                            // matched id and is saved with false, and both add to the count.
                            if (warehouse2 == null)
                            {
                                provWarehouse.Save(warehouse, true);
                                inserts++;
                            }
                            else
                            {
                                warehouse.Id = warehouse2.Id;
                                provWarehouse.Save(warehouse, false);
                                inserts++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reported by warehouse id; the loop continues with the next row.
                            errorList.Add(string.Format("Armazém {0} : {1}", warehouse.Id, ex.Message));
                        }
                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }

                return inserts;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region OutrosDevedoresCredores

        /// <summary>
        /// Imports other debtor/creditor contacts as entities of one shared entity type, keyed by
        /// the contact id with an "O" prefix. Existing entities are detected through
        /// GlobalVars.GlobalDictionaryEntities.
        /// </summary>
        public int InsertXDOtherEntities(out List<string> errorList)
        {

            try
            {
                errorList = new List<string>();

                int inserts = 0;

                DataTable dtTableOtherEntities = GetOtherEntities();
                if (dtTableOtherEntities != null)
                {
                    //entity types other, ie insert if not exists
                    EntityTypesProvider prov = new EntityTypesProvider(_currentDb);
                    // The shared entity type is found by its description and created once with the
                    // next free id when missing, so later runs reuse it.
                    EntityTypes et = prov.GetByDescription("Outros Devedores/Credores");
                    if (et == null)
                    {
                        et = new EntityTypes();
                        et.Id = prov.GetNextFreeEntityTypeId();
                        et.Description = "Outros Devedores/Credores";
                        prov.Save(et, true);
                    }

                    Entity entity;
                    EntityProvider provEntity = new EntityProvider(_currentDb);

                    string code = "";
                    int rowCount = dtTableOtherEntities.Rows.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (_cancelPending)
                        {
                            break;
                        }

                        DataRow dtRow = dtTableOtherEntities.Rows[i];

                        // Keys are normalised to start with "O": "123" becomes "O123", while "O55"
                        // stays as it is. FillOtherEntities applies the same rule, so the lookup
                        // key and the saved key agree.
                        code = dtRow["OtherContactID"].ToString();
                        if(!code.StartsWith("O"))
                        {
                            code = "O" + code;
                        }

                        // If the key is present and ImportDataJustIfNotExist is set, the row is
                        // skipped without being counted. If the key is present otherwise, the
                        // entity is rebuilt and saved over the stored id. If the key is absent, or
                        // the dictionary is null, the entity is inserted.
                        if (GlobalVars.GlobalDictionaryEntities != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(code))
                        {
                            if (!_config.ImportDataJustIfNotExist)
                            {
                                try
                                {
                                    //Update
                                    FillOtherEntities(dtRow, out entity, et);
                                    // The stored id is copied so the save overwrites the existing
                                    // entity instead of creating a second one.
                                    entity.Id = GlobalVars.GlobalDictionaryEntities[code].Id;
                                    provEntity.Save(entity, false);
                                    inserts++;
                                }
                                catch (Exception ex)
                                {
                                    errorList.Add(string.Format("Outro Credor/Devedor {0} : {1}", code, ex.Message));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                //Insert
                                FillOtherEntities(dtRow, out entity, et);
                                // Mapping is inside the try, so a bad row is reported under its
                                // prefixed code instead of stopping the import.
                                provEntity.Save(entity, true);
                                inserts++;
                            }
                            catch (Exception ex)
                            {
                                errorList.Add(string.Format("Outro Credor/Devedor {0} : {1}", code, ex.Message));
                            }
                        }

                        // Reached for updated, inserted and skipped rows alike, so progress always
                        // advances by one row.
                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }

                return inserts;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Maps one contact row onto a new Entity attached to the given entity type. Besides
        /// copying columns, it splits the postal field into a postal code and a trailing locality,
        /// then formats the postal code by country.
        /// </summary>
        private void FillOtherEntities(DataRow row, out Entity entity, EntityTypes entityTypes)
        {
            entity = new Entity();
            entity.KeyId = row["OtherContactID"].ToString();
            if (!entity.KeyId.StartsWith("O"))
            {
                entity.KeyId = "O" + entity.KeyId;
            }
            // The type is set both as the primary EntityType and as the only entry in Types.
            entity.EntityType = entityTypes.Id;

            entity.Types = new Dictionary<int, EntityTypes>();
            entity.Types.Add(entityTypes.Id, entityTypes);

            entity.Name = row["OtherContactName"].ToString();
            // An empty VAT or "0" is replaced by a fixed default value, and any spaces are then
            // stripped from the result.
            entity.Vat = (string.IsNullOrEmpty(row["FederalTaxID"].ToString()) || row["FederalTaxID"].ToString() == "0") ? "999999990" : row["FederalTaxID"].ToString();
            entity.Vat = entity.Vat.Replace(" ", "");


            if (row["TelephoneNumber"] != null)
                entity.ContactPhone = row["TelephoneNumber"].ToString();
            if (row["EmailAddress"] != null)
                entity.Email1 = row["EmailAddress"].ToString();
            if (row["countryId"] != null)
                entity.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(row["countryId"].ToString());
            if (row["AddressLine1"] != null)
                entity.Address = row["AddressLine1"].ToString();
            // AddressLine2 goes into State, but the postal parsing below overwrites State when the
            // postal field holds letters.
            if (row["AddressLine2"] != null)
                entity.State = row["AddressLine2"].ToString();

            // Characters are copied into PostalCode until the first letter; from that letter
            // onward the rest of the text becomes State. "1000-001 LISBOA" gives PostalCode
            // "1000-001 " and State "LISBOA".
            string aux = row["PostalCode"].ToString();
            if (!string.IsNullOrEmpty(aux))
            {
                for (int j = 0; j < aux.Length; j++)
                {
                    if (!char.IsLetter(aux[j]))
                        entity.PostalCode += aux[j];
                    else
                    {
                        entity.State = aux.Substring(j, aux.Length - j);
                        break;
                    }
                }

                // Portuguese codes are trimmed, have their spaces removed and get a dash after the
                // fourth digit. Codes from other countries only lose their dashes.
                if (!string.IsNullOrEmpty(entity.PostalCode) && entity.Country == "PT")
                {
                    entity.PostalCode = entity.PostalCode.Trim();
                    entity.PostalCode = entity.PostalCode.Replace(" ", "");
                    // "1000001" becomes "1000-001". A code of four characters or fewer, or one
                    // that already has a dash, is left as it is.
                    if (entity.PostalCode.Length > 4 && !entity.PostalCode.Contains("-"))
                        entity.PostalCode = entity.PostalCode.Insert(4, "-");
                    // A code ending in a dash is completed: "1000-" becomes "1000-000".
                    if (entity.PostalCode.Length > 0 && entity.PostalCode[entity.PostalCode.Length - 1] == '-')
                        entity.PostalCode += "000";
                }
                else if (!string.IsNullOrEmpty(entity.PostalCode))
                {
                    // For other countries, or when the country is unknown, "1234-56" becomes
                    // "123456".
                    entity.PostalCode = entity.PostalCode.Replace("-", "").Trim();
                }
            }
        }
        #endregion

        #region Bancos

        /// <summary>
        /// Passagem das tabelas intermédias para o XDPeople
        /// </summary>
        public int InsertXDBanks(out List<String> errorList)
        {
            // Imports banks as business accounts and gives each one a bank account record. Bank
            // account ids come from a local counter seeded once from the provider, not from the
            // source data.
            try
            {
                errorList = new List<string>();

                int inserst = 0;
                DataTable dtTable = GetAllBanks();
                if (dtTable != null)
                {
                    int rowCount = dtTable.Rows.Count;

                    BusinessAccount account, account2;
                    BusinessAccountProvider provAccount = new BusinessAccountProvider(_currentDb);

                    string bankCountry = "";
                    BankAccountProvider provBankAccount = new BankAccountProvider(_currentDb);
                    // The counter advances only after a new bank account is inserted, so updates
                    // do not use up ids. Ids are handed out in row order during this run.
                    int bankAccountId = provBankAccount.GetNextSugestedBankAccountId();
                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {
                        if (_cancelPending)
                        {
                            break;
                        }

                        DataRow dtRow = dtTable.Rows[i];


                        account2 = null;
                        account = new BusinessAccount();

                        // The whole row, conversions included, is inside this try, so any failure
                        // is reported and the loop continues. When BankId itself fails to convert,
                        // the message shows id 0.
                        try
                        {
                            account.Id = Convert.ToInt32(dtRow["BankId"].ToString());

                            if (GlobalVars.GlobalListBusinessAccount != null)
                            {
                                account2 = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == account.Id);
                                // Skips banks already present in the preloaded list when only new
                                // data is wanted. When the list is null, every bank is treated as
                                // new.
                                if (account2 != null && _config.ImportDataJustIfNotExist)
                                {
                                    _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                                    if (ProgressChanged != null)
                                        ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                                    continue;
                                }
                            }

                            account.Type = 2;
                            account.Name = dtRow["Name"].ToString();
                            // Names longer than 50 characters are cut to their first 50.
                            if (!string.IsNullOrEmpty(account.Name) && account.Name.Length > 50)
                                account.Name = account.Name.Substring(0, 50);
                            account.Description = dtRow["Description"].ToString();

                            account.CreditorSchemeId = "";

                            // Existing accounts keep their matched id and are saved with false;
                            // new ones are saved with true. The count grows here, before the bank
                            // account is written, so a later bank account failure still leaves the
                            // row counted.
                            if (account2 != null)
                            {
                                account.Id = account2.Id;
                                provAccount.Save(account, false);
                                inserst++;
                            }
                            else
                            {
                                provAccount.Save(account, true);
                                inserst++;
                            }

                            bankCountry = "";

                            BankAccount bankAccount = new BankAccount();
                            bankAccount.Id = bankAccountId;
                            bankAccount.BankAccountType = BankAccountType.Account;
                            // The bank account is tied to the bank by the raw BankId text.
                            bankAccount.EntityKeyId = dtRow["BankId"].ToString();
                            bankAccount.Description = dtRow["Description"].ToString();
                            bankCountry = dtRow["CountryId"].ToString();
                            // Only the three-letter code "PRT", in any letter case, is turned into
                            // "PT". Other country codes are stored unchanged.
                            if (bankCountry.Equals("PRT", StringComparison.InvariantCultureIgnoreCase))
                                bankAccount.Country = "PT";
                            else
                                bankAccount.Country = bankCountry;

                            bankAccount.CABank = dtRow["BankCode"].ToString();
                            bankAccount.CAAgency = dtRow["BranchCode"].ToString();
                            bankAccount.CASimpleAccount = dtRow["AccountNumber"].ToString();

                            bankAccount.CheckDigit = dtRow["AccountCheckDigit"].ToString();
                            bankAccount.IBAN = dtRow["FormattedIBAN"].ToString();
                            bankAccount.BankName = dtRow["BankName"].ToString();
                            bankAccount.SwiftCode = dtRow["BankSwift"].ToString();
                            bankAccount.Holder = "";

                            // For a new bank, a bank account is always inserted with the next
                            // counter value.
                            if (account2 == null)
                            {
                                provBankAccount.Save(bankAccount, true);
                                bankAccountId++;
                            }
                            else
                            {
                                // For an existing bank, the first stored account of the Account
                                // type is overwritten. When none exists, a new one is inserted and
                                // the counter advances.
                                var baList = provBankAccount.GetAll(bankAccount.EntityKeyId, BankAccountType.Account);
                                if (baList != null && baList.Count > 0)
                                {
                                    bankAccount.Id = baList[0].Id;
                                    provBankAccount.Save(bankAccount, false);
                                }
                                else
                                {
                                    provBankAccount.Save(bankAccount, true);
                                    bankAccountId++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errorList.Add(string.Format("Banco {0} : {1}", account.Id, ex.Message));
                        }
                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }
                return inserst;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion Bancos

        #region CustomerBalance

        /// <summary>
        /// Passagem das tabelas intermédias para o XDPeople
        /// </summary>
        public int InsertCustomerBalance(out List<String> errorList)
        {
            // Turns each open customer document into a manual checking-account document holding
            // its pending amount. One manager instance is reused for all rows. The two document
            // types it needs are created once when missing.
            try
            {
                errorList = new List<string>();
                int inserts = 0;

                DataTable dtTablePending = GetCustomerBalance();
                if (dtTablePending != null)
                {
                    DocumentTypeProvider dtProv = new DocumentTypeProvider(_currentDb);
                    // If "CCC" is missing, the update script is run and the type is read again.
                    // "CCD" is handled below with a second script in the same way.
                    XConfigDocumentsTypesBE debitPending = dtProv.Get("CCC");
                    if (debitPending == null)
                    {
                        UpdateScripts.CreateManualCheckingAccountDocTypes(this._currentDb);
                        debitPending = dtProv.Get("CCC");
                    }

                    XConfigDocumentsTypesBE debitReceived = dtProv.Get("CCD");
                    if (debitReceived == null)
                    {
                        RalnoRa.Utils.UpdateScripts.CreateMoreManualCheckingAccountDocTypes(_currentDb);
                        debitReceived = dtProv.Get("CCD");
                    }

                    EntityProvider prov = new EntityProvider(_currentDb);
                    // A single manager serves every row. Init must be called before each row so
                    // values from the previous document do not carry over.
                    ManualCheckingAccountManager cca = new ManualCheckingAccountManager();

                    DataRow dtRow;
                    string docType, serie, docNumber;
                    DateTime createDate;
                    string custContDocRef;
                    int totalAccountSign;
                    string partyId;
                    int salesmanId;
                    DateTime paymentDate;
                    decimal totalAmount, pendingAmount, retentionPendingAmount;
                    Entity customer;
                    int rowCount = dtTablePending.Rows.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (_cancelPending)
                        {
                            break;
                        }

                        dtRow = dtTablePending.Rows[i];

                        docType = dtRow["TransDocument"].ToString();
                        serie = dtRow["TransSerial"].ToString();
                        docNumber = dtRow["TransDocNumber"].ToString();
                        // These conversions sit outside the per-row try, so an unreadable date or
                        // salesman id ends the whole import through the outer catch.
                        createDate = Convert.ToDateTime(dtRow["CreateDate"].ToString());
                        custContDocRef = dtRow["ContractReferenceNumber"].ToString();
                        totalAccountSign = Convert.ToInt32(dtRow["TotalAccountSign"].ToString());
                        partyId = dtRow["PartyId"].ToString();
                        salesmanId = Convert.ToInt32(dtRow["SalesmanID"].ToString());
                        paymentDate = Convert.ToDateTime(dtRow["DeferredPaymentDate"].ToString());
                        totalAmount = StringUtils.StringToDecimal(dtRow["TotalAmount"].ToString());
                        pendingAmount = StringUtils.StringToDecimal(dtRow["TotalPendingAmount"].ToString());
                        retentionPendingAmount = StringUtils.StringToDecimal(dtRow["RetentionPendingAmount"].ToString());

                        // Source reference as "type serie/number", for example "FT A/12", used in
                        // messages, in the observation and as a fallback reference.
                        string origDoc = string.Format("{0} {1}/{2}", docType, serie, docNumber);

                        // Active customers are looked up first and inactive ones second. If both
                        // lookups fail, an error is recorded but the row is not skipped here.
                        customer = prov.Get(partyId);
                        if (customer == null)
                        {
                            customer = GetInactiveCustomer(partyId);
                            if(customer == null)
                            {
                                errorList.Add(string.Format("Pendentes Cliente {0} : {1}", origDoc, "Cliente não encontrado!"));
                            }
                        }

                        // Resets the shared manager for this document before its type and values
                        // are set.
                        cca.Init();

                        // For sign 2, a positive pending amount gives the pending-debit type and
                        // zero or a negative amount gives the received type. For sign 3, only a
                        // negative amount gives the received type and zero or a positive amount
                        // gives the pending type. Any other sign leaves the type set by Init.
                        if (totalAccountSign == 2)
                        {
                            if (pendingAmount > 0)
                                cca.SetType(debitPending.Id);
                            else
                                cca.SetType(debitReceived.Id);
                        }
                        else if (totalAccountSign == 3)
                        {
                            if (pendingAmount < 0)
                                cca.SetType(debitReceived.Id);
                            else
                                cca.SetType(debitPending.Id);
                        }

                        cca.SetCustomer(customer);
                        cca.CurrentDocument.SalesmanId = salesmanId;
                        cca.SetCreateDate(createDate);
                        // Amounts are stored without sign. For total 100, pending 60 and retention
                        // 5, this gives TotalAmount 60, DueValue |60 - 5| = 55 and PaidAmount |100
                        // - 60| = 40.
                        cca.SetTotalAmount(Math.Abs(pendingAmount));
                        cca.CurrentDocument.HoldingTaxAmount = retentionPendingAmount;
                        cca.CurrentDocument.DueDate = paymentDate;
                        cca.CurrentDocument.DueValue = Math.Abs(pendingAmount - retentionPendingAmount);
                        cca.CurrentDocument.PaidAmount = Math.Abs(totalAmount - pendingAmount);
                        cca.CurrentDocument.Observation = "Importado de " + origDoc;
                        // The contract reference is preferred; when it is empty, the composed
                        // source reference is used.
                        if (!string.IsNullOrEmpty(custContDocRef))
                        {
                            cca.CurrentDocument.ExtraDocReference = custContDocRef;
                        }
                        else
                        {
                            cca.CurrentDocument.ExtraDocReference = origDoc;
                        }

                        // When the default payment type does not post to the checking account, the
                        // first global payment type that does is taken instead.
                        if (!cca.CurrentDocument.PaymentType.SendToCheckingAccount)
                        {
                            cca.CurrentDocument.PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount == true);
                        }

                        // Validation and saving are the only steps caught per row. A failure is
                        // reported with the source reference and the next row follows.
                        try
                        {
                            cca.Validate();
                            cca.Save();
                            inserts++;
                        }
                        catch (Exception ex)
                        {
                            errorList.Add(string.Format("Pendentes Cliente {0} : {1}", origDoc, ex.Message));
                        }

                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }

                return inserts;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion CustomerBalance

        #region SupplierBalance
        /// <summary>
        /// Passagem das tabelas intermédias para o XDPeople
        /// </summary>
        public int InsertSupplierBalance(out List<String> errorList)
        {
            // Does the same import as the customer balance, but for suppliers. It uses its own
            // pair of document types and prefixed supplier codes, and it has no retention or
            // salesman handling.
            try
            {
                errorList = new List<string>();

                int inserts = 0;

                DataTable dtTablePending = GetSupplierBalance();

                if (dtTablePending != null)
                {
                    DocumentTypeProvider dtProv = new DocumentTypeProvider(_currentDb);

                    // If "CCF" is missing, the update script is run and the type is read again.
                    // "CFC" is handled below with the second script in the same way.
                    XConfigDocumentsTypesBE creditPending = dtProv.Get("CCF");
                    if (creditPending == null)
                    {
                        UpdateScripts.CreateManualCheckingAccountDocTypes(this._currentDb);
                        creditPending = dtProv.Get("CCF");
                    }

                    XConfigDocumentsTypesBE creditReceived = dtProv.Get("CFC");
                    if (creditReceived == null)
                    {
                        RalnoRa.Utils.UpdateScripts.CreateMoreManualCheckingAccountDocTypes(_currentDb);
                        creditReceived = dtProv.Get("CFC");
                    }

                    EntityProvider prov = new EntityProvider(_currentDb);
                    ManualCheckingAccountManager cca = new ManualCheckingAccountManager();

                    DataRow dtRow;
                    string docType, serie, docNumber;
                    DateTime createDate;
                    string custContDocRef;
                    int totalAccountSign;
                    string partyId;
                    string code;
                    DateTime paymentDate;
                    decimal totalAmount, pendingAmount;
                    Entity entity;
                    int rowCount = dtTablePending.Rows.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (_cancelPending)
                        {
                            break;
                        }

                        dtRow = dtTablePending.Rows[i];

                        docType = dtRow["TransDocument"].ToString();
                        serie = dtRow["TransSerial"].ToString();
                        docNumber = dtRow["TransDocNumber"].ToString();
                        createDate = Convert.ToDateTime(dtRow["CreateDate"].ToString());
                        custContDocRef = dtRow["ContractReferenceNumber"].ToString();
                        totalAccountSign = Convert.ToInt32(dtRow["TotalAccountSign"].ToString());
                        partyId = dtRow["PartyId"].ToString();
                        // Party id "0" is kept as it is; any other id gets the supplier prefix, so
                        // "25" becomes the prefix followed by "25".
                        if(partyId == "0")
                        {
                            code = partyId;
                        }
                        else
                        {
                            code = Utils.Utils.SUPPLIER_PREFIX + partyId;
                        }
                        paymentDate = Convert.ToDateTime(dtRow["DeferredPaymentDate"].ToString());
                        totalAmount = StringUtils.StringToDecimal(dtRow["TotalAmount"].ToString());
                        pendingAmount = StringUtils.StringToDecimal(dtRow["TotalPendingAmount"].ToString());

                        string origDoc = string.Format("{0} {1}/{2}", docType, serie, docNumber);

                        entity = prov.Get(code);
                        if (entity == null)
                        {
                            // The inactive-supplier lookup receives the raw party id, not the
                            // prefixed code used for the active lookup.
                            entity = GetInactiveSupplier(partyId);
                            if(entity == null)
                            {
                                errorList.Add(string.Format("Pendentes Fornecedor {0} : {1}", origDoc, "Fornecedor não encontrado!"));
                            }
                        }

                        cca.Init();

                        // The type depends only on the sign, not on whether the pending amount is
                        // positive. Any other sign leaves the type set by Init.
                        if (totalAccountSign == 2) // Creditos a Receber
                            cca.SetType(creditReceived.Id);
                        else if (totalAccountSign == 3) //Creditos a Pagar
                            cca.SetType(creditPending.Id);

                        cca.SetCustomer(entity);
                        cca.SetCreateDate(createDate);
                        // With no retention column, DueValue equals the unsigned pending amount.
                        // For total 100 and pending 60, this gives TotalAmount 60, DueValue 60 and
                        // PaidAmount 40.
                        cca.SetTotalAmount(Math.Abs(pendingAmount));
                        cca.CurrentDocument.DueDate = paymentDate;
                        cca.CurrentDocument.DueValue = Math.Abs(pendingAmount);
                        cca.CurrentDocument.PaidAmount = Math.Abs(totalAmount - pendingAmount);
                        cca.CurrentDocument.Observation = "Importado de " + origDoc;
                        if (!string.IsNullOrEmpty(custContDocRef))
                        {
                            cca.CurrentDocument.ExtraDocReference = custContDocRef;
                        }
                        else
                        {
                            cca.CurrentDocument.ExtraDocReference = origDoc;
                        }
                        try
                        {
                            cca.Validate();
                            cca.Save();
                            inserts++;

                        }
                        catch (Exception ex)
                        {
                            errorList.Add(string.Format("Pendentes Fornecedor {0} : {1}", origDoc, ex.Message));
                        }
                        _detailProgress = string.Format("{0} de {1}", i + 1, rowCount);
                        if (ProgressChanged != null)
                            ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100 / rowCount), null));
                    }
                }

                return inserts;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion SupplierBalance
    }
}
