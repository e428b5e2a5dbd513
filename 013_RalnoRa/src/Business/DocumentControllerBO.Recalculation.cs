/*
 * Keeps the board's document in step with the temporary line tables. ReloadAndRecalculateAll
 * clears the controller's lists, reprices and retaxes the lines sent to the board
 * (TmpDocumentsTables), then those of this terminal's current order (TmpDocumentsBodys plus
 * terminal number), writes changed lines back, reloads both into the controller and stores the
 * board's total. ReloadAndRecalculateTaxes follows the same path but changes only taxes, and only
 * when the customer's region differs from the installation's. Orders can also be held aside
 * through TmpBodyBO and restored onto any board later, and AddBody is where each new line of the
 * order is inserted and, for menus, linked to its cancellations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using System.Xml.Serialization;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;
using System.Xml.Linq;
using NLog;

namespace RalnoRa.Business
{
    /// <summary>
    /// Handles the current document body + its content on the board.
    ///
    /// Notes: This class loads all items in memory and keep the list in sync with the database. So use it directly
    /// on places where it is necessary (for example on the main form) and uses other structures to pass the list around.
    /// Prefer writing DB directly when needed.
    /// Use this class as the default to manipulate the board's document.
    /// </summary>
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        #region Methods

        /// <summary>
        /// Save the <see cref="_groupedList"/> to <see cref="TmpBodyBE"/> class
        /// </summary>
        public void SaveNewToTemporaryOrders()
        {
            // The user comes from CurrentUserId and the customer from CurrentCustomer, and both
            // are copied onto the held order. SingleOrDefault throws if two employees share the
            // same Id.
            UserBE user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == this.CurrentUserId);
            Entity customer = this.CurrentCustomer;

            TmpBodyBE saveObject = new TmpBodyBE();

            // This new Uid is how LoadNewFromTemporaryOrders and RemoveTemporaryOrder find the
            // held order later.
            saveObject.Uid = Guid.NewGuid();
            saveObject.OrderDate = DbUtil.GetSessionDateTime();

            saveObject.UserId = user.Id;
            saveObject.UserName = user.Name;

            saveObject.CustomerKeyId = customer.KeyId;
            saveObject.CustomerName = customer.Name;
            saveObject.GlobalDiscount = GlobalVars.GlobalDiscountPercentage;
            // Total starts at zero and collects only the lines that the loop below keeps.
            saveObject.Total = 0;

            saveObject.BodiesList = new List<DocumentBodyBE>();

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

            foreach (DocumentBodyBE body in _groupedList)
            {
                // Lines with a negative quantity (cancellations) are left out of both the total
                // and the stored list.
                if (body.Quantity >= 0)
                {
                    saveObject.Total += body.Total;
                    // A clone is stored, and Parent is cleared on that copy only. The line still
                    // in _groupedList keeps its link to its parent.
                    saveObject.BodiesList.Add(body.Clone());
                    saveObject.BodiesList[saveObject.BodiesList.Count - 1].Parent = null;
                    // The detail attributes of each kept line are deleted by the line's Guid.
                    salesDocumentProvider.DeleteDetailAttributes(body.Guid);
                }
            }

            // The header discount is applied once to the summed total. Example: lines worth 50
            // with a 10% discount give 50 - 50 * (10 / 100) = 45, and decimal division keeps 0.1
            // exact.
            if (saveObject.GlobalDiscount > 0)
            {
                saveObject.Total = saveObject.Total - saveObject.Total * (saveObject.GlobalDiscount / 100);
            }

            // Add registers the order with TmpBodyBO and SaveAll persists it.
            TmpBodyBO tmpBodyBO = new TmpBodyBO();
            tmpBodyBO.Add(saveObject);
            tmpBodyBO.SaveAll();
        }

        /// <summary>
        /// Restores a temporary order from the disk
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="destinationBoardId"></param>
        public void LoadNewFromTemporaryOrders(Guid uid, int destinationBoardId)
        {
            TmpBodyBO tmpBodyBO = new TmpBodyBO();
            // The held order is loaded by its uid, and the controller's lists are cleared before
            // its lines are added again.
            TmpBodyBE order = tmpBodyBO.Load(uid);

            ClearListsAndVars();

            foreach (DocumentBodyBE body in order.BodiesList)
            {
                // A line whose item is no longer in GlobalDictionaryItems is dropped. When the
                // dictionary is null, every line is accepted.
                bool isValid = GlobalVars.GlobalDictionaryItems == null ? true : GlobalVars.GlobalDictionaryItems.ContainsKey(body.ItemKeyId);
                if (isValid == false) continue;

                // Id is reset to 0 and the board is set to destinationBoardId, so each line goes
                // in as a new line on the chosen board, whatever board it was saved from.
                body.Id = 0;
                body.SaleZoneAreaObjectId = destinationBoardId;

                // Exceptionally, if we just saved a menu this technique will duplicate the menu header, since we are not saving the entire menu
                if (body.ItemType != (int)ItemType.EcoTax)
                {
                    // EcoTax lines are not re-added here. Every other accepted line goes through
                    // AddDocumentBody with a null second argument.
                    this.AddDocumentBody(body, null);
                }
            }

            // The held order is removed only after all its lines were added. If AddDocumentBody
            // throws, execution stops first and the order stays stored.
            tmpBodyBO.Remove(uid);
            tmpBodyBO.SaveAll();

            // Only a positive saved discount is restored. With a zero discount, the current
            // GlobalDiscountPercentage is left as it is.
            if (order.GlobalDiscount > 0)
            {
                GlobalVars.GlobalDiscountPercentage = order.GlobalDiscount;
            }
        }

        /// <summary>
        /// Clear a temporary order from disk
        /// </summary>
        /// <param name="uid"></param>
        public void RemoveTemporaryOrder(Guid uid)
        {
            TmpBodyBO tmpBodyBO = new TmpBodyBO();
            // The full set of held orders is loaded before Remove, and SaveAll then writes that
            // set without uid.
            tmpBodyBO.LoadAll();
            tmpBodyBO.Remove(uid);
            tmpBodyBO.SaveAll();
        }

        /// <summary>
        /// Returns true if the newest groupedBody have been printed to the document (by the Visualization)
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public bool HasNew(DocumentBodyBE body)
        {
            // Only lines of the same item with a positive quantity count, so a cancellation in
            // _newList does not make this true.
            List<DocumentBodyBE> list = _newList.Where(o => o.ItemKeyId == body.ItemKeyId && o.Quantity > 0).ToList();
            if (list != null && list.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reload and recalculate all printed documents on the screen
        /// </summary>
        public void ReloadAndRecalculateAll(Entity customer, bool force = false)
        {
            // With no customer given, the entity whose KeyId is "0" is taken. Either way a clone
            // is stored, so later changes to CurrentCustomer do not touch the global entity list.
            this.CurrentCustomer = customer != null ? customer.Clone() : GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == "0").Clone();
            this.ReloadAndRecalculateAll(force);
        }

        /// <summary>
        /// Reload and recalculate all printed documents on the screen
        /// </summary>
        /// <param name="forceBodyRecalculation"></param>
        /// <param name="skipCustomerDiscountApplication"></param>
        public void ReloadAndRecalculateAll(bool forceBodyRecalculation = false, bool skipCustomerDiscountApplication = false, DbUniversal dbContext = null)
        {
            // The lists are cleared before the board check. In terminal mode (no board, number <=
            // 0) the method returns leaving them empty.
            this.ClearListsAndVars();

            // Terminal Mode:
            if (GlobalVars.GlobalBoardNumber <= 0) return;

            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            // The resetter starts with region, price line and line discount at 0.
            // FillWithCurrentSettings then fills them from the configuration, the customer and the
            // default price line.
            DocumentCalculationResetter rsVars = new DocumentCalculationResetter();

            rsVars.CurrentRegionId = 0;
            rsVars.CurrentPriceLine = 0;
            rsVars.CurrentLineDiscount = 0;

            rsVars.SkipCustomerDiscountApplication = skipCustomerDiscountApplication;
            rsVars.ForceBodyRecalculation = forceBodyRecalculation;
            rsVars.CurrentDocumentDiscount = GlobalVars.GlobalDiscountPercentage;

            PriceTableManager priceTableMulti = new PriceTableManager(dbContext);
            int currentDefaultPriceLine = priceTableMulti.GetCurrentDefaultPriceLine();

            rsVars.FillWithCurrentSettings(GlobalVars.GlobalXConfigBE, this.CurrentCustomer, currentDefaultPriceLine);
            // FillWithCurrentSettings may change CurrentDocumentDiscount, so the global discount
            // is taken back from it before any line uses GlobalDiscountPercentage.
            GlobalVars.GlobalDiscountPercentage = rsVars.CurrentDocumentDiscount; //in case '__ freeValue' has been given;

            DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);
            // The order matters: first the sent table lines are recalculated and loaded, then this
            // terminal's lines, and only then is VirtualTotal read for the board's stored total.
            RecalculateTableBodies(rsVars, documentBodyBO);

            RecalculateTerminalBodies(rsVars, documentBodyBO);

            this.RecalculateTableTotal(dbContext);
        }

        private void RecalculateTableTotal(DbUniversal dbContext)
        {
            // The board's record gets the controller's VirtualTotal. Nothing is saved when the
            // board is not found.
            SaleZoneAreaObjectProvider p = new SaleZoneAreaObjectProvider(dbContext);
            SaleZoneAreaObjectBE table = p.Get(GlobalVars.GlobalBoardNumber);
            if (table != null)
            {
                table.Total = VirtualTotal;
                DataOperationsManager.Save(p, table);
            }
        }

        private void RecalculateTerminalBodies(DocumentCalculationResetter rsVars, DocumentBodyBO documentBodyBO)
        {
            // Only this terminal's temporary table is read, filtered by the current board.
            List<DocumentBodyBE> listBodys = new SalesDocumentProvider(documentBodyBO.CurrentDb).GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), GlobalVars.GlobalBoardNumber);
            if (listBodys != null && listBodys.Count > 0)
            {
                Clear();
                // GetDocumentsBodyMountList links children to parents on the same objects that the
                // recalculation then changes. As a result, groupedList passed to LoadCurrentOrder
                // carries the new prices and taxes.
                List<DocumentBodyBE> groupedList = documentBodyBO.GetDocumentsBodyMountList(listBodys);
                this.RecalculateOpenDocumentList(documentBodyBO, "TmpDocumentsBodys" + IniFile.Terminal.ToString(), listBodys, rsVars);
                LoadCurrentOrder(groupedList, documentBodyBO.CurrentDb, true);
            }
        }

        private void RecalculateTableBodies(DocumentCalculationResetter rsVars, DocumentBodyBO documentBodyBO)
        {
            // The sent lines of the current board, as stored in TmpDocumentsTables.
            List<DocumentBodyBE> documents = new SalesDocumentProvider(documentBodyBO.CurrentDb).GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber);

            #region Load Open Documents

            if (documents != null && documents.Count > 0)
            {
                // Mounting resets each line's ChildrenMenu and sets Parent on these same objects
                // before they are recalculated and handed to LoadSentOrders.
                List<DocumentBodyBE> groupedList = documentBodyBO.GetDocumentsBodyMountList(documents);
                this.RecalculateOpenDocumentList(documentBodyBO, "TmpDocumentsTables", documents, rsVars);
                LoadSentOrders(documents, documentBodyBO.CurrentDb);
            }

            #endregion
        }

        /// <summary>
        /// Cleans all list and reset some props related to the grand values
        /// </summary>
        public void ClearListsAndVars()
        {
            Clear();
            ClearGrandValues();
        }

        /// <summary>
        /// Reload and recalculate all taxes on printed documents on the screen
        /// </summary>
        public void ReloadAndRecalculateTaxes(DbUniversal dbContext = null)
        {
            this.ClearListsAndVars();
            // The region is resolved as follows: no customer gives 0, and a customer without a
            // region falls back to the installation's region. Both cases make the check below
            // false.
            int currentRegionId = 0;
            // Terminal Mode:
            if (GlobalVars.GlobalBoardNumber <= 0) return;

            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            if (CurrentCustomer != null)
            {
                currentRegionId = CurrentCustomer.RegionId;
                if (currentRegionId <= 0)
                {
                    // Cliente por defeito do posto de venda:
                    currentRegionId = GlobalVars.GlobalXConfigBE.RegionId;
                }
            }

            // Example: installation region 1 and customer region 2 means the lines are retaxed and
            // reloaded. With customer region 0 or 1, nothing is reloaded and the lists stay empty
            // after the clear at the start.
            if (currentRegionId > 0 && GlobalVars.GlobalXConfigBE.RegionId != currentRegionId)
            {
                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbContext);
                DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);

                List<DocumentBodyBE> documents = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber);
                if (documents != null && documents.Count > 0)
                {
                    this.RecalculateOpenDocumentListTaxes(documentBodyBO, "TmpDocumentsTables", documents, currentRegionId);
                    LoadSentOrders(documents, dbContext);
                }

                // The terminal's lines are reloaded flat into LoadCurrentOrder; they are not
                // mounted into menus first.
                List<DocumentBodyBE> documentsTerminal = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), GlobalVars.GlobalBoardNumber);
                if (documentsTerminal != null && documentsTerminal.Count > 0)
                {
                    Clear();
                    this.RecalculateOpenDocumentListTaxes(documentBodyBO, "TmpDocumentsBodys" + IniFile.Terminal.ToString(), documentsTerminal, currentRegionId);
                    LoadCurrentOrder(documentsTerminal, dbContext, true);
                }

                // Same as RecalculateTableTotal: the board's stored total takes the reloaded
                // VirtualTotal.
                SaleZoneAreaObjectProvider p = new SaleZoneAreaObjectProvider(dbContext);
                SaleZoneAreaObjectBE table = p.Get(GlobalVars.GlobalBoardNumber);
                if (table != null)
                {
                    table.Total = VirtualTotal;
                    DataOperationsManager.Save(p, table);
                }
            }
        }

        public void ChangeEmployeeOnCurrentTempOrders(int employeeId)
        {
            // Every line in this terminal's temporary table, on all boards, gets both its close
            // user and creation user set to employeeId.
            Db.CurrentDatabase.ExecuteCommand($"update tmpdocumentsbodys{IniFile.Terminal.ToString()} set CloseUserId = {employeeId.ToString()}, CreationUserId = {employeeId.ToString()};");
        }

        /// <summary>
        /// Recalculate the current open list of board's documents
        /// </summary>
        /// <param name="documentBodyBO"></param>
        /// <param name="listBodys"></param>
        private void RecalculateOpenDocumentList(DocumentBodyBO documentBodyBO, string tableName, List<DocumentBodyBE> listBodys, DocumentCalculationResetter rsVars)
        {
            if (listBodys != null)
            {
                // For each line, a price is chosen (either the one a matching campaign keeps, or
                // the one from the price line), taxes are chosen by region, and the line is
                // rewritten only when recalculation is forced. Menu lines are handed to
                // RecalculateOpenDocumentListMenu.
                PriceTableManager priceTableManager = new PriceTableManager(documentBodyBO.CurrentDb);

                decimal newPrice = decimal.Zero;

                bool hasMenu = false;

                // When the customer's region differs from the installation's, recalculation is
                // forced even if the caller did not ask for it, so prices and taxes are rewritten.
                if (rsVars.CurrentRegionId > 0 && GlobalVars.GlobalXConfigBE.RegionId != rsVars.CurrentRegionId)
                {
                    // forca calculo
                    rsVars.ForceBodyRecalculation = true;
                }

                // The board is found from the first line's SaleZoneAreaObjectId. listBodys[0]
                // needs a non-empty list, and both callers in this file check Count > 0 first.
                SaleZoneAreaObjectBE currentTable = GlobalVars.GlobalListBoardsBD.Find(
                    delegate (SaleZoneAreaObjectBE o)
                    {
                        return o.Id == listBodys[0].SaleZoneAreaObjectId;
                    });

                // When the board is not in GlobalListBoardsBD, a new SaleZoneAreaObjectBE is built
                // so the document type lookup still gets a table object.
                if (currentTable == null)
                {
                    //Criar Mesa
                    currentTable = new SaleZoneAreaObjectBE();
                    currentTable.Id = listBodys[0].Id;
                }

                UserBE user = GlobalVars.GlobalListEmployee.Find(
                    delegate (UserBE o)
                    {
                        return o.Id == GlobalVars.GlobalEmployeeNumber;
                    });
                // The document type depends on the board and the current employee. Without one,
                // the whole recalculation stops with a translated error.
                XConfigDocumentsTypesBE currentDocumentObjectType = this.GetDocumentTypeObjectToApply(currentTable, user);

                if (currentDocumentObjectType == null)
                {
                    throw new Exception(RalnoRa.Utils.Localization.Language.Translate(5014));
                }

                // A document type whose InvoiceType is "NC" leaves every line as stored.
                if (currentDocumentObjectType.InvoiceType == "NC")
                {
                    return;
                }


                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
                for (int i = 0; i < listBodys.Count; i++)
                {
                    // Menu headers, and any line placed in a menu (SortLevel > 1), only get their
                    // taxes reworked. hasMenu triggers the header totals at the end.
                    if (listBodys[i].ItemType == (int)ItemTypeEnum.Menu || listBodys[i].SortLevel > 1)  //Se for Menu
                    {
                        hasMenu = true;
                        this.RecalculateOpenDocumentListMenu(documentBodyBO, tableName, listBodys[i], rsVars.CurrentRegionId);
                        continue;
                    }


                    ItemBE item;
                    // A line whose item is not in GlobalDictionaryItems is skipped and keeps its
                    // stored price and taxes.
                    if (!GlobalVars.GlobalDictionaryItems.TryGetValue(listBodys[i].ItemKeyId, out item)) continue;

                    // Combos, lines with a negative SortLevel, the "9017" key and eco tax items
                    // are skipped here, so their stored values are kept.
                    if (listBodys[i].ItemType == (int)ItemTypeEnum.Combo) continue;
                    if (listBodys[i].SortLevel < 0) continue;
                    if (listBodys[i].ItemKeyId == "9017") continue; //Não é arredondamento do documento (não se aplica nas regras de descontos)
                    if (item.IsInformativeEcoTax() || item.IsUndeductableEcoTax()) continue; //É informativa não deve aplicar descontos de campanha

                    bool isCampaignByProductAndPrice = false;
                    bool isCampaignByPercentage = false;


                    CampaignManager campaignManager = new CampaignManager(documentBodyBO.CurrentDb, this);

                    PromoItemBE campaign = campaignManager.GetActiveCampaignForItem(item);


                    // When the document is not an invoice, or the item has no active campaign, the
                    // line takes the document discount. It takes the line discount only if that is
                    // non-zero, with any comma turned to a dot (5,5 becomes "5.5"). Both campaign
                    // flags stay false, so the price comes from the price line below.
                    if (!currentDocumentObjectType.IsInvoice() || campaign == null)
                    {
                        newPrice = 0;
                        listBodys[i].DiscountValue = GlobalVars.GlobalDiscountPercentage;
                        listBodys[i].Discount = rsVars.CurrentLineDiscount != decimal.Zero ? rsVars.CurrentLineDiscount.ToString().Replace(",", ".") : listBodys[i].Discount;
                    }
                    else
                    {
                        isCampaignByProductAndPrice = false;
                        isCampaignByPercentage = false;

                        decimal discountPercentage;
                        // The campaign counts as still applied in three cases: for a percentage
                        // campaign, when the line's discount parses to exactly the campaign's
                        // percentage; for a line discount campaign, when the retail price equals
                        // the item's current tax-included price; for a fixed price campaign, when
                        // the retail price equals the campaign price (3.50 against 3.50 matches).
                        if (campaign.DiscountType == CampaignsDiscountType.Percentage && decimal.TryParse(listBodys[i].Discount, out discountPercentage))
                        {
                            isCampaignByPercentage = discountPercentage == campaign.Percentage;
                        }
                        else if (campaign.DiscountType == CampaignsDiscountType.LineDiscount)
                        {
                            isCampaignByProductAndPrice = (listBodys[i].RetailPrice == priceTableManager.GetPriceAndDiscounts(listBodys[i].ItemKeyId).Prices.TaxIncludedPrice);
                        }
                        else if (campaign.DiscountType == CampaignsDiscountType.FixedPrice)
                        {
                            isCampaignByProductAndPrice = (campaign.CampaignFixedPrice == listBodys[i].RetailPrice);
                        }
                    }

                    // A line still under its campaign keeps its price. In another region its net
                    // price is taken, because the region's tax is added further down.
                    if (isCampaignByProductAndPrice || isCampaignByPercentage)
                    {
                        if (GlobalVars.GlobalXConfigBE.RegionId != rsVars.CurrentRegionId && rsVars.CurrentRegionId > 0)
                        {
                            newPrice = listBodys[i].NetPrice;
                        }
                        else
                        {
                            newPrice = listBodys[i].RetailPrice;
                        }
                    }
                    else
                    {
                        // Otherwise, price and discount come from rsVars.CurrentPriceLine. A zero
                        // discount percentage keeps the line's own discount, and a zero price
                        // keeps the line's own price.
                        PriceAndDiscounts priceAndDiscount = priceTableManager.GetPriceAndDiscounts(rsVars.CurrentPriceLine, listBodys[i].ItemKeyId);
                        listBodys[i].Discount = priceAndDiscount.Discounts.TotalPercentage != decimal.Zero ? priceAndDiscount.Discounts.TotalPercentage.ToString().Replace(",", ".") : listBodys[i].Discount;

                        if (GlobalVars.GlobalXConfigBE.RegionId != rsVars.CurrentRegionId && rsVars.CurrentRegionId > 0)
                        {
                            newPrice = priceAndDiscount.Prices.NetPrice != decimal.Zero ? priceAndDiscount.Prices.NetPrice : listBodys[i].NetPrice;
                        }
                        else
                        {
                            newPrice = priceAndDiscount.Prices.TaxIncludedPrice != decimal.Zero ? priceAndDiscount.Prices.TaxIncludedPrice : listBodys[i].RetailPrice;
                        }
                    }
                    TaxCodeProvider taxes = new TaxCodeProvider(documentBodyBO.CurrentDb);
                    XConfigTaxesBE primaryTax;
                    XConfigTaxesBE secondaryTax;

                    // A failure in the tax lookup is logged and rethrown, which ends the
                    // recalculation of the whole list.
                    try
                    {
                        primaryTax = taxes.GetPrimaryTax(item.Tax1, rsVars.CurrentRegionId);
                        secondaryTax = taxes.GetSecondaryTax(item.Tax1, rsVars.CurrentRegionId);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw;
                    }

                    // The board's alternative tax is looked up only when customer and installation
                    // share the same region (> 0). When there is one, it replaces the primary tax
                    // and drops the secondary.
                    if (GlobalVars.GlobalXConfigBE.RegionId == rsVars.CurrentRegionId && rsVars.CurrentRegionId > 0)
                    {
                        // Caso o cliente não tenha Zona de Cliente definida que seja de PT, Verificar se a mesa tem uma alternativa ...
                        // Ex: Mesa Esplanada -> Taxa Zero
                        XConfigTaxesBE itemAlternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(listBodys[i].SaleZoneAreaObjectId, item);
                        if (itemAlternativeTax != null)
                        {
                            // Tem a Taxa alternativa definida, elimina a taxa secundaria que possa existir
                            primaryTax = itemAlternativeTax;
                            secondaryTax = null;
                        }
                    }

                    // In another region, both tax rates are added to the net price, rounded to the
                    // currency's decimals away from zero. Example: 1.25 at 23% gives 0.2875, which
                    // rounds to 0.29, so the price is 1.54.
                    if (GlobalVars.GlobalXConfigBE.RegionId != rsVars.CurrentRegionId && rsVars.CurrentRegionId > 0)
                    {
                        decimal taxValue = 0;
                        decimal taxCalculated = 0;

                        if (primaryTax != null)
                        {
                            taxValue += primaryTax.Tax;
                        }

                        if (secondaryTax != null)
                        {
                            taxValue += secondaryTax.Tax;
                        }

                        taxCalculated = Math.Round(newPrice * taxValue / 100, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        newPrice += taxCalculated;

                    }

                    // The line is changed and written only when recalculation is forced and a
                    // primary tax exists. Otherwise the computed price is dropped, and the
                    // discount set above stays in memory without being saved.
                    if (primaryTax != null && rsVars.ForceBodyRecalculation)
                    {
                        listBodys[i].TaxId = primaryTax.Id;
                        listBodys[i].TaxValue = primaryTax.Tax;

                        // No menus não alterar sempre o preço, para respeitar os preços que estavam antes
                        if (listBodys[i].ItemType != (int)ItemTypeEnum.Menu)
                        {
                            listBodys[i].RetailPrice = newPrice;
                        }

                        if (secondaryTax != null)
                        {
                            listBodys[i].SecondTaxId = secondaryTax.Id;
                            listBodys[i].SecondTaxValue = secondaryTax.Tax;
                        }

                        // RecalculateBody works out any menu children and then the line, and the
                        // result is written back to the table it came from.
                        documentBodyBO.RecalculateBody(listBodys[i]);
                        salesDocumentProvider.DocumentBodyUpdate(listBodys[i], tableName);
                    }
                }

                // Outside Brazil, each menu header's Total and TotalTaxes are set to the sum of
                // the non-menu lines at its SortLevel. This is in memory only. Example: lines of
                // 4.00 and 2.50 at level 3 give the header 6.50.
                if (hasMenu && !GlobalVars.GlobalIsBrazil)
                {
                    for (int i = 0; i < listBodys.Count; i++)
                    {
                        if (listBodys[i].ItemType == (int)ItemTypeEnum.Menu)
                        {
                            listBodys[i].Total = listBodys.Where(o => o.ItemType != (int)ItemTypeEnum.Menu && o.SortLevel == listBodys[i].SortLevel).Sum(o => o.Total);
                            listBodys[i].TotalTaxes = listBodys.Where(o => o.ItemType != (int)ItemTypeEnum.Menu && o.SortLevel == listBodys[i].SortLevel).Sum(o => o.TotalTaxAmount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recalculate a menu 
        /// </summary>
        /// <param name="documentBodyBO"></param>
        /// <param name="body"></param>
        private void RecalculateOpenDocumentListMenu(DocumentBodyBO documentBodyBO, string tableName, DocumentBodyBE body, int currentRegionId)
        {

            // A menu header is recalculated but not written here. Outside Brazil its unit price is
            // zeroed first, so its own totals come out as zero.
            if (body.ItemType == (int)ItemTypeEnum.Menu)
            {
                /*Se for um menu, valor unitário = 0 (Total recalculado posteriormente)*/
                if (!GlobalVars.GlobalIsBrazil)
                {
                    body.RetailPrice = 0;
                }
                documentBodyBO.RecalculateBody(body);
                return;
            }
            // The menu's header line is found in _originalList by SortLevel; the first match is
            // used.
            DocumentBodyBE header = _originalList.Find(delegate (DocumentBodyBE o) { return o.SortLevel == body.SortLevel; });

            // Items are matched by key ignoring case. SingleOrDefault throws if two keys differ
            // only in case.
            ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.ToUpper() == body.ItemKeyId.ToUpper());

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            TaxCodeProvider taxes = new TaxCodeProvider(documentBodyBO.CurrentDb);

            XConfigTaxesBE primaryTax;
            XConfigTaxesBE secondaryTax;

            // Caso o cliente não tenha Zona de Cliente definida que seja de PT, Verificar se a mesa tem uma alternativa ...
            // Ex: Mesa Esplanada -> Taxa Zero
            XConfigTaxesBE itemAlternativeTax = item != null ? BoardZoneBO.GetInstance().GetItemAlternativeTax(body.SaleZoneAreaObjectId, item) : null;

            // The board's alternative tax applies whatever the region, and the line's second tax
            // is left as stored. When the item is not found, the taxes stay unchanged but the line
            // is still recalculated and saved.
            if (itemAlternativeTax != null)
            {
                body.TaxId = itemAlternativeTax.Id;
                body.TaxValue = itemAlternativeTax.Tax;
            }
            else if (item != null)
            {
                primaryTax = taxes.GetPrimaryTax(item.Tax1, currentRegionId);
                secondaryTax = taxes.GetSecondaryTax(item.Tax1, currentRegionId);

                if (primaryTax != null)
                {
                    body.TaxId = primaryTax.Id;
                    body.TaxValue = primaryTax.Tax;
                }

                if (secondaryTax != null)
                {
                    body.SecondTaxId = secondaryTax.Id;
                    body.SecondTaxValue = secondaryTax.Tax;
                }
            }

            // Menu lines keep their stored price; only their taxes and the totals derived from
            // them change.
            documentBodyBO.RecalculateBody(body);
            salesDocumentProvider.DocumentBodyUpdate(body, tableName);

            if (header != null)
            {
                // The header in _originalList accumulates the line's new total, so calling this
                // again for the same line adds it twice.
                header.Total += body.Total;
            }
        }

        /// <summary>
        ///  Returns true if the customer selected and this workstation have the same region id
        /// </summary>
        public bool SameRegion
        {
            get
            {
                // The region is resolved as in ReloadAndRecalculateTaxes: no customer, or a
                // customer without a region, counts as the same region.
                bool isSameRegion = true;
                int currentRegionId = 0;
                if (CurrentCustomer != null)
                {
                    currentRegionId = CurrentCustomer.RegionId;
                    if (currentRegionId <= 0)
                    {
                        // Cliente por defeito do posto de venda:
                        currentRegionId = GlobalVars.GlobalXConfigBE.RegionId;
                    }
                }
                if (currentRegionId > 0 && GlobalVars.GlobalXConfigBE.RegionId != currentRegionId)
                {
                    isSameRegion = false;
                }

                return isSameRegion;
            }
        }

        private void RecalculateOpenDocumentListTaxes(DocumentBodyBO documentBodyBO, string tableName, List<DocumentBodyBE> listBodys, int currentRegionId)
        {
            // Only taxes are reworked here, never prices or discounts. Any line with a primary tax
            // found is written back, whatever the force flag says.
            if (listBodys != null)
            {
                bool hasMenu = false;

                /*Zona de Venda (Mesa)*/
                SaleZoneAreaObjectBE currentTable = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == listBodys[0].SaleZoneAreaObjectId);
                if (currentTable == null)
                {
                    //Criar Mesa
                    currentTable = new SaleZoneAreaObjectBE();
                    currentTable.Id = listBodys[0].Id;
                }

                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
                XConfigDocumentsTypesBE currentDocumentObjectType = this.GetDocumentTypeObjectToApply(currentTable, user);

                if (currentDocumentObjectType == null)
                {
                    throw new Exception(RalnoRa.Utils.Localization.Language.Translate(5014));
                }

                if (currentDocumentObjectType.InvoiceType == "NC")
                {
                    return;
                }


                if (listBodys != null && listBodys.Count > 0)
                {
                    SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
                    TaxCodeProvider taxes = new TaxCodeProvider(documentBodyBO.CurrentDb);

                    for (int i = 0; i < listBodys.Count; i++)
                    {
                        if (listBodys[i].ItemType == (int)ItemTypeEnum.Menu || listBodys[i].SortLevel > 1)  //Se for Menu
                        {
                            hasMenu = true;
                            this.RecalculateOpenDocumentListMenu(documentBodyBO, tableName, listBodys[i], currentRegionId);
                            continue;
                        }

                        if (listBodys[i].ItemType == (int)ItemTypeEnum.Combo) continue;
                        if (listBodys[i].SortLevel < 0) continue;
                        if (listBodys[i].ItemKeyId == "9017") continue; //Não é arredondamento do documento
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(listBodys[i].ItemKeyId) && (
                            GlobalVars.GlobalDictionaryItems[listBodys[i].ItemKeyId].IsInformativeEcoTax() ||
                            GlobalVars.GlobalDictionaryItems[listBodys[i].ItemKeyId].IsUndeductableEcoTax()
                            )
                        )
                        {
                            continue; //É informativa não deve aplicar descontos de campanha
                        }

                        // The item is matched by exact key. A line without a matching item keeps
                        // its taxes.
                        ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == listBodys[i].ItemKeyId);
                        if (item != null)
                        {
                            XConfigTaxesBE primaryTax;
                            XConfigTaxesBE secondaryTax;

                            try
                            {
                                primaryTax = taxes.GetPrimaryTax(item.Tax1, currentRegionId);
                                secondaryTax = taxes.GetSecondaryTax(item.Tax1, currentRegionId);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                throw;
                            }

                            // Without a primary tax the line is neither changed nor saved. When
                            // the primary tax exists but no secondary one does, the second tax
                            // already stored on the line stays.
                            if (primaryTax != null)
                            {
                                listBodys[i].TaxId = primaryTax.Id;
                                listBodys[i].TaxValue = primaryTax.Tax;

                                if (secondaryTax != null)
                                {
                                    listBodys[i].SecondTaxId = secondaryTax.Id;
                                    listBodys[i].SecondTaxValue = secondaryTax.Tax;
                                }
                                documentBodyBO.RecalculateBody(listBodys[i]);
                                salesDocumentProvider.DocumentBodyUpdate(listBodys[i], tableName);
                            }
                        }
                    }
                    // Same header totals as in RecalculateOpenDocumentList, held in memory only.
                    if (hasMenu && !GlobalVars.GlobalIsBrazil)
                    {
                        for (int i = 0; i < listBodys.Count; i++)
                        {
                            if (listBodys[i].ItemType == (int)ItemTypeEnum.Menu)
                            {
                                listBodys[i].Total = listBodys.Where(o => o.ItemType != (int)ItemTypeEnum.Menu && o.SortLevel == listBodys[i].SortLevel).Sum(o => o.Total);
                                listBodys[i].TotalTaxes = listBodys.Where(o => o.ItemType != (int)ItemTypeEnum.Menu && o.SortLevel == listBodys[i].SortLevel).Sum(o => o.TotalTaxAmount);
                            }
                        }
                    }
                }
            }
        }

        private void CleanUp()
        {
            // New lists are assigned rather than cleared, so any other reference to the old lists
            // keeps the old lines.
            this._groupedList = new List<DocumentBodyBE>();
            this._newList = new List<DocumentBodyBE>();

            this._lastGroupedBody = null;
        }

        /// <summary>
        /// Adds a body to the list and inserts it into the terminal's temporary bodies table
        /// </summary>
        /// <param name="body"></param>
        private void AddBody(DocumentBodyBE body, DocumentBodyBO documentBodyBO)
        {
            // Id 0 makes the insert create a new row. Bar comes from GlobalBar when it is set (>
            // 0), and from the terminal's configuration otherwise.
            body.Id = 0;
            body.Terminal = IniFile.Terminal;

            if (GlobalVars.GlobalBar > 0)
            {
                body.Bar = GlobalVars.GlobalBar;
            }
            else
            {
                body.Bar = IniFile.TerminalConfiguration.Bar;
            }

            // The creation user is always overwritten with the controller's current user.
            body.CreationUserId = CurrentUserId;

            // An existing SortKey is kept, and a line without one (0) gets a new unique id.
            if (body.SortKey == 0)
            {
                body.SortKey = StringUtils.GetUniqueId();
            }

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            // The line is stored in this terminal's temporary table before the menu data and
            // before _newList, so everything after this refers to a saved row.
            salesDocumentProvider.DocumentBodyInsert(body, "TmpDocumentsBodys" + IniFile.Terminal.ToString());



            //Sistema de Menus
            if (body.SortLevel > 1)
            {
                try
                {
                    // For a line inside a menu with a positive quantity, its original retail price
                    // is saved keyed by Guid and board. A failure is logged and swallowed, and the
                    // inserted line stays.
                    if (body.Quantity > 0)
                    {
                        MenuAuxiliaryDataProvider macip = new MenuAuxiliaryDataProvider(documentBodyBO.CurrentDb);
                        MenuAuxiliaryData macib = new MenuAuxiliaryData();
                        macib.Guid = body.Guid;
                        macib.Price = new RalnoRa.Entities.CommonStructures.Price();
                        macib.Price.TaxIncludedPrice = body.OriginalRetailPrice;
                        macib.TableId = body.SaleZoneAreaObjectId;

                        macip.Save(macib, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            // _newList holds the lines added since the last load; HasNew reads it.
            _newList.Add(body);

            // A negative menu or combo line also cancels its sent menu lines in proportion.
            // Example: a menu of 2 with a sent line of quantity 2 is cancelled by -1. That is 2 /
            // 2 = 1 per menu, times |-1| = 1, so a line of -1 is inserted.
            if (body.Quantity < 0) // Cancelamento dos itens
            {
                if (body.ItemType == (int)ItemTypeEnum.Menu || body.ItemType == (int)ItemTypeEnum.Combo)
                {
                    documentBodyBO.CancelSentMenuItemsByQuantity(body.SortLevel, IniFile.Terminal, body.Quantity);
                }
            }
        }

        #endregion
    }
}
