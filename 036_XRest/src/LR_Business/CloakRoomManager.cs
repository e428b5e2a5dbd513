/*
 * Keeps cloak room records in step with the sale lines that charge for them. CloakIn builds one
 * priced line for the item with key 9014, calculates it and writes it to the terminal's own
 * TmpDocumentsBodys table, then inserts the cloak record. CloakCancel deletes the record and looks
 * for the matching line, first in the terminal table and then in TmpDocumentsTables. Only a line
 * removed from TmpDocumentsTables is archived and can lead to a credit on the card. CloakTransfer
 * moves a card's 9014 lines to another card, and GetCloakItem supplies the item to CloakIn and
 * CloakCancel, creating it when it is missing.
 */
using System;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business
{
    public class CloakRoomManager
    {
        private readonly CloakRoomProvider _cloakProvider;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// All three fields share the context passed in here, so provider writes and the raw
        /// queries below go to the same database.
        /// </summary>
        public CloakRoomManager(DbUniversal dbContext)
        {
            _cloakProvider = new CloakRoomProvider(dbContext);
            _salesDocumentProvider = new SalesDocumentProvider(dbContext);
            _currentDb = dbContext;
        }

        /// <summary>
        /// Returns the stored item 9014. When there is none, it creates a reserved item with a
        /// translated description and price 0, so callers always receive an item unless creation
        /// itself fails.
        /// </summary>
        public ItemBE GetCloakItem()
        {
            var cloakItem = new ItemProvider(_currentDb).Get("9014");

            if (cloakItem != null) return cloakItem;
            
            var taxProvider = new TaxCodeProvider(_currentDb);

            // Prefers a tax with value 0 in the configured region and falls back to the region's
            // first tax when no zero tax exists.
            var tax = taxProvider.GetTaxByValue(0, GlobalVars.GlobalXConfigBE.RegionId)
                      ?? taxProvider.GetFirstTaxFromRegion(GlobalVars.GlobalXConfigBE.RegionId);

            cloakItem = ItemProvider.CreateOrUpdateReservedItem(_currentDb, "9014",
                                                                Language.Translate(14087), 0, tax);

            return cloakItem;
        }

        /// <summary>
        /// Inserts the line before the cloak record, so an exception while writing the line leaves
        /// no cloak record behind.
        /// </summary>
        public void CloakIn(CloakRoomBE cloak)
        {
            if (cloak == null) return;

            // The stored config supplies the session, shift, order counter and session date copied
            // into the line.
            var xconfig = new XConfigMemoryHelper(_currentDb).Get(IniFile.ConfigID);
            var cloakItem = GetCloakItem();

            // One unit at the item's RetailPrice1. The description is prefixed with the cloak id
            // in brackets: cloak 12 and description "Coat" give "[12]Coat".
            var docBody = new DocumentBodyBE
            {
                Session = xconfig.Session,
                Shift = xconfig.Shift,
                SaleZoneAreaObjectId = GlobalVars.GlobalBoardNumber,
                IdShop = IniFile.TerminalConfiguration.IdShop,
                OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId,
                SerieId = 1,
                Terminal = IniFile.Terminal,
                NumDocCX = IniFile.TerminalConfiguration.NumDocCX,
                Number = 1,
                OrderNumber = xconfig.OrderCounter,
                SessionDate = xconfig.SessionDate,
                CreationUserId = GlobalVars.GlobalEmployeeNumber,
                CreationDate = xconfig.SessionDate,
                SortNumber = 1,
                SortLevel = 1,
                EntityKeyId = 0.ToString(),
                ItemKeyId = cloakItem.KeyId,
                ItemGroupId = cloakItem.GroupId,
                ItemDescription = "[" + cloak.Id + "]" + cloakItem.Description,
                ItemType = cloakItem.ItemType,
                Quantity = 1,
                RetailPrice = cloakItem.RetailPrice1
            };

            // The customer's region replaces the configured one only when it is greater than zero.
            // Otherwise the configured region stays.
            var regionId = GlobalVars.GlobalXConfigBE.RegionId;
            if(GlobalVars.GlobalCustomer is Entity customer) 
                if (customer.RegionId > 0) regionId = GlobalVars.GlobalCustomer.RegionId;
            var taxProvider = new TaxCodeProvider(_currentDb);
            var primaryTax = taxProvider.GetPrimaryTax(cloakItem.Tax1, regionId);
            var secondaryTax = taxProvider.GetSecondaryTax(cloakItem.Tax1, regionId);
            // A board zone alternative tax is looked up only when the customer has no positive
            // region. If one is found, it replaces both the primary tax and the secondary tax.
            if (GlobalVars.GlobalCustomer.RegionId <= 0)
            {
                var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(GlobalVars.GlobalBoardNumber, cloakItem);

                if (alternativeTax != null)
                {
                    primaryTax = alternativeTax;
                    secondaryTax = alternativeTax;
                }
            }
            // With no primary tax, only the first tax fields are set to zero. The second tax
            // fields are left as the object initialiser left them.
            if (primaryTax != null)
            {
                docBody.TaxId = primaryTax.Id;
                docBody.TaxValue = primaryTax.Tax;
                if (secondaryTax != null)
                {
                    docBody.SecondTaxId = secondaryTax.Id;
                    docBody.SecondTaxValue = secondaryTax.Tax;
                }
                else
                {
                    docBody.SecondTaxId = 0;
                    docBody.SecondTaxValue = 0;
                }
            }
            else
            {
                docBody.TaxId = 0;
                docBody.TaxValue = 0;
            }
            // With the global offer flag set, the line carries discount "100" and the
            // WITHOUT_DISCOUNT offer method. Otherwise it carries discount "0" and NONE.
            if (GlobalVars.GlobalItemOffer)
            {
                docBody.Discount = "100";
                docBody.IsOffer = OfferMethod.WITHOUT_DISCOUNT;
            }
            else
            {
                docBody.Discount = "0";
                docBody.IsOffer = OfferMethod.NONE;
            }
            docBody.PaymentType = 1;
            docBody.Deleted = false;
            docBody.Bar = IniFile.TerminalConfiguration.Bar;
            docBody.Observation = "";
            docBody.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            docBody.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            // SortKey holds the cloak id, which is what CloakCancel later matches on together with
            // the item key and card.
            docBody.SortKey = cloak.Id;
            docBody.Bar = IniFile.Terminal;

            var docBodyBo = new DocumentBodyBO(_currentDb);
            // The body is calculated before the insert, so the stored line already carries its
            // computed values.
            docBodyBo.CalculateBody(docBody, true);

            // The table name is built from the terminal, so each terminal writes to its own table
            // of pending lines.
            _salesDocumentProvider.DocumentBodyInsert(docBody, $"TmpDocumentsBodys{IniFile.Terminal}");
            _cloakProvider.Insert(cloak);
        }

        /// <summary>
        /// Removes only the cloak record and leaves any sale line for it untouched.
        /// </summary>
        public void CloakOut(CloakRoomBE cloak)
        {
            _cloakProvider.Delete(cloak);
        }

        public void CloakCancel(CloakRoomBE cloak)
        {
            // The item is read before anything is deleted, because its description and
            // RetailPrice1 are the text and amount of any credit registered below.
            var cloakItem = GetCloakItem();
            _cloakProvider.Delete(cloak);

            DocumentBodyBE docBody;
            var docbodyId = 0;
            var deleted = false;

            // Matches the line by item key 9014, SortKey equal to the cloak id, and
            // SaleZoneAreaObjectId equal to the card number.
            var result = _currentDb.GetDataRow($"select id from TmpDocumentsBodys{IniFile.Terminal} where ItemKeyId = " +
                                               $"'9014' and SortKey = {cloak.Id} and SaleZoneAreaObjectId = {cloak.CardNumber};");

            // A missing row or an id that does not parse leaves docbodyId at 0, which sends the
            // search on to the shared table.
            if (result != null)
                int.TryParse(result[0].ToString(), out docbodyId);

            // A line still in the terminal table is deleted without archiving. In that case
            // deleted stays false, so no credit is registered.
            if (docbodyId > 0)
            {
                docBody = _salesDocumentProvider.DocumentBodySelect(docbodyId, $"TmpDocumentsBodys{IniFile.Terminal}");
                _salesDocumentProvider.DocumentBodyDelete(docBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                
            }
            else
            {
                // Same match as above, run against the shared TmpDocumentsTables.
                result = _currentDb.GetDataRow($"select id from TmpDocumentsTables where ItemKeyId = " +
                                               $"'9014' and SortKey = {cloak.Id} and SaleZoneAreaObjectId = {cloak.CardNumber};");
                if (result != null)
                    int.TryParse(result[0].ToString(), out docbodyId);

                if (docbodyId > 0)
                {
                    docBody = _salesDocumentProvider.DocumentBodySelect(docbodyId, "TmpDocumentsTables");
                    // The line is copied to DocumentsBodysDeleted with its deletion date and user
                    // before it is removed. This is the only case that sets deleted and goes on to
                    // the credit check.
                    if (docBody != null)
                    {
                        docBody.Deleted = true;
                        docBody.DeletedDate = Function.GetSessionDateTime();
                        docBody.CloseUserId = GlobalVars.GlobalEmployeeNumber;
                        _salesDocumentProvider.DocumentBodyInsert(docBody, "DocumentsBodysDeleted");
                        _salesDocumentProvider.DocumentBodyDelete(docBody, "TmpDocumentsTables");
                        deleted = true;
                    }
                }
            }

            if (!deleted)
                return;

            var szao = new SaleZoneAreaObjectProvider(_currentDb).Get(cloak.CardNumber);
            var seriesDiscountProvider = new SeriesDiscountProvider(_currentDb);
            SeriesDiscountBE serie;

            //If the card is found its series (CardSerieId) is used, otherwise the series range (StartSerie and EndSerie) is used.
            //This step is a solution for issue 67922
            if(szao != null && szao.CardSerieId > 0)
            {
                // When several series share the card's series id, LastOrDefault picks the last one
                // returned by GetAll.
                serie = seriesDiscountProvider.GetAll().LastOrDefault(o => o.Id == szao.CardSerieId);
            }
            else
            {
                // The bounds are inclusive, so card 150 matches a series with StartSerie 100 and
                // EndSerie 200, as does card 200. When several ranges overlap, the last one wins.
                serie = seriesDiscountProvider.GetAll().LastOrDefault(o => cloak.CardNumber >= o.StartSerie && cloak.CardNumber <= o.EndSerie);
            }

            // With a series found, the card is credited only when that series is for prepaid
            // cards. A non-prepaid series ends the method with no credit.
            if (serie != null)
            {
                if (serie.PrepaidCards)
                {
                    new CheckingAccountCardsBO(_currentDb).RegisterCredit(cloak.CardNumber, GlobalVars.SessionDate,
                                                                          cloakItem.Description,
                                                                          cloakItem.RetailPrice1);
                    return;
                }
            }
            else
            {
                // Without a series, the card is credited only when the card exists and its Status
                // is not 2.
                if (szao != null && szao.Status != 2)
                {
                    new CheckingAccountCardsBO(_currentDb).RegisterCredit(cloak.CardNumber, GlobalVars.SessionDate,
                                                                          cloakItem.Description,
                                                                          cloakItem.RetailPrice1);
                    return;
                }
            }
        }

        /// <summary>
        /// Transfer the guarda objects sold on from a card to another.
        /// </summary>
        /// <param name="cloak">Guarda object that will have the card transfered.</param>
        /// <param name="destinationCard">Card that will will receive the guarda object. (it can be empty)</param>
        /// <returns><i>True</i> if the card was changed or <i>False</i> if the destination card already has cloak room products.</returns>
        public bool CloakTransfer(CloakRoomBE cloak, SaleZoneAreaObjectBE destinationCard)
        {
            //first perform a check to see if the destination card already has any 9014 products
            var str =
                "select 1 from TmpDocumentsTables where itemKeyId = '9014' and SaleZoneAreaObjectId = <<CARD>>;"
                    .Replace("<<CARD>>", destinationCard.Id.ToString());

            // Only TmpDocumentsTables is checked, so lines still in a terminal's TmpDocumentsBodys
            // table do not block the transfer.
            var destTableResult = _currentDb.GetDataTable(str);
            // A null result or null Rows counts as an empty destination, and the transfer goes
            // ahead.
            if (destTableResult?.Rows is DataRowCollection rows)
                if (rows.Count > 0)
                    return false;

            //perform transfer with an update query
            _currentDb.ExecuteCommand(
                ("update TmpDocumentsTables set SaleZoneAreaObjectId = <<DESTINATION>> where " +
                "ItemKeyId = '9014' and SaleZoneAreaObjectId = <<SOURCE>>;")
                    .Replace("<<DESTINATION>>", destinationCard.Id.ToString())
                    .Replace("<<SOURCE>>", cloak.CardNumber.ToString()));

            // The update moves every 9014 line of the source card in one statement. Only this
            // cloak record then gets the new card number and is saved.
            cloak.CardNumber = destinationCard.Id;
            _cloakProvider.Update(cloak);
            return true;
        }

    }
}
