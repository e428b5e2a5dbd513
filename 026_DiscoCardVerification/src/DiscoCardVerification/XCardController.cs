/*
 * Manages card rows in XConfigSaleZonesAreaObjects, keyed by card id, through their status values.
 * Activation inserts a row with status 4, CloseCard sets status 2, RemovePayedCard deletes a row
 * in a given status (2 by default), and ActivateCurrentCardStatus moves a row from a given status
 * back to 4. When an activated card's series has an entry price, the entry-price region writes the
 * reserved item "9016", inserts a document body for it into TmpDocumentsTables and adds its price
 * to the card total. Most methods wrap the shared connection around one statement and report
 * failure as -1, null or a default value.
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

namespace DiscoCardVerification
{
    public class XCardController
    {
        private readonly Database database;
        /// <summary>
        /// Holds the "9016" item found in ProcessEntryPriceForBoard, which
        /// CreateDocumentBodyForEntryPrice reads. It must be set before the body is built.
        /// </summary>
        private ItemBE item = new ItemBE();

        public XCardController(Database database)
        {
            this.database = database;
        }

        public SaleZoneAreaObjectBE RetrieveXBar(int cardId)
        {
            SaleZoneAreaObjectBE saleZoneAreaObjectBE = new SaleZoneAreaObjectBE();
            DataTable dataTable = new DataTable();
            try
            {
                database.OpenConnection();
                // When no row matches, an empty table comes back rather than null. Rows[0] then
                // throws, and the catch turns that into a null result.
                dataTable = database.GetDataTable("SELECT Status,Total FROM XConfigSaleZonesAreaObjects WHERE Id = " + cardId);
                if (dataTable != null)
                {
                    saleZoneAreaObjectBE.Id = cardId;
                    // The area id is set to the card id here, while the insert in ActivateXBarCard
                    // stores 1.
                    saleZoneAreaObjectBE.SaleZoneAreaId = cardId;
                    saleZoneAreaObjectBE.Status = (BoardStatus)Convert.ToInt32(dataTable.Rows[0]["Status"].ToString());
                    saleZoneAreaObjectBE.Total = Convert.ToDecimal(dataTable.Rows[0]["Total"].ToString());
                }
                else
                {
                    saleZoneAreaObjectBE = null;
                }
                database.CloseConnection();
            }
            catch (Exception exception)
            {
                database.CloseConnection();
                saleZoneAreaObjectBE = null;
            }
            return saleZoneAreaObjectBE;
        }

        public int ActivateXBarCard(int cardId, SeriesDiscountBE seriesDiscountBE = null)
        {
            int result = -1;

            try
            {
                database.OpenConnection();
                // The description is the card id as text, and the total starts at 0.00. If the
                // insert fails, result is -1 but the entry-price steps below still run.
                result = database.ExecuteCommand("INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, Status, Total) VALUES  (" + cardId + ",1,'" + cardId + "'," +
                                                 4 + ",0.00)");
                // The connection is closed before the entry-price steps, and GetMinimumTerminalId
                // and GetTaxRateById reopen it themselves.
                database.CloseConnection();
                if (seriesDiscountBE != null && seriesDiscountBE.EntryPrice > 0)
                {
                    // This sets the global terminal to 1. ProcessEntryPriceForBoard uses it to
                    // load TerminalConfiguration when none is loaded yet.
                    IniFile.Terminal = 1;
                    // The reserved item is written first, because ProcessEntryPriceForBoard then
                    // looks that item up by key.
                    InsertEntryPriceForConsumption(cardId, seriesDiscountBE);
                    ProcessEntryPriceForBoard(cardId);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }

            return result;
        }

        public int ActivateCurrentCardStatus(int cardId)
        {
            return ActivateCurrentCardStatus(cardId, BoardStatus.Close);
        }
        
        public int ActivateCurrentCardStatus(int cardId, BoardStatus status)
        {
            int result = -1;

			try
			{
                database.OpenConnection();
				// Only a row currently in the given status changes. A card in any other status
				// gives 0 affected rows, not an error.
				result = database.ExecuteCommand(string.Format("UPDATE XConfigSaleZonesAreaObjects SET status = 4 WHERE Id = {0} AND status = {1}", cardId, (int) status));
                database.CloseConnection();
			}
			catch (Exception exception)
			{
			}

			return result;
        }

        public DateTime GetSessionDate()
        {
            DataTable dataTable = new DataTable();
            // The current time is returned if the query fails. An empty XConfig makes Rows[0]
            // throw, which is caught and also leaves the current time.
            DateTime sessionDate = DateTime.Now;

			try
			{
                database.OpenConnection();
				dataTable = database.GetDataTable("SELECT SessionDate FROM XConfig");
                if (dataTable != null)
                {
                    sessionDate = Convert.ToDateTime(dataTable.Rows[0]["SessionDate"].ToString());
                    // Keeps the session's calendar day but takes the current clock time. A session
                    // day read after midnight therefore yields that earlier day with the current
                    // hour, minute and second.
                    sessionDate = new DateTime(sessionDate.Year, sessionDate.Month, sessionDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                database.CloseConnection();
            }
			catch (Exception exception)
			{
			}

			return sessionDate;
        }

        public int RemovePayedCard(int cardId, int status = -1)
        {
            int result = -1;

			try
			{
                database.OpenConnection();
                // A status of -1 means 2, the value CloseCard writes. RemovePayedCard(7) deletes
                // card 7 only once it is closed, while RemovePayedCard(7, 4) deletes it only in
                // status 4.
                result = database.ExecuteCommand("DELETE FROM XConfigSaleZonesAreaObjects WHERE Id = " + cardId + " AND status = " + (status == -1 ? 2 : status) + ";");
                database.CloseConnection();
			}
			catch (Exception exception)
			{
			}

			return result;
        }

        public int CloseCard(int cardId)
        {
            int result = -1;
            try
            {
                database.OpenConnection();
                // Sets status 2 whatever the current status is. The result is 0 when no row has
                // this id.
                result = database.ExecuteCommand("update XConfigSaleZonesAreaObjects set status = 2 WHERE Id = " + cardId);
                database.CloseConnection();
            }
            catch (Exception exception)
            {
            }
            return result;
        }

        #region Entry Price
        private void InsertEntryPriceForConsumption(int boardNumber, SeriesDiscountBE seriesDiscountBE)
        {
            SeriesDiscountProvider seriesDiscountProvider = new SeriesDiscountProvider();
            // The price is written only when it is positive, EntryPriceAsConsumption is false, and
            // the provider's check for this board and prepaid flag returns false.
            if (seriesDiscountBE.EntryPrice > 0 && !seriesDiscountBE.EntryPriceAsConsumption && !seriesDiscountProvider.VerifyEntryPrice(boardNumber, seriesDiscountBE.PrepaidCards))
            {
                SetEntryPriceForConsumption(seriesDiscountBE.EntryPrice);
            }

        }

        private void SetEntryPriceForConsumption(decimal newPrice)
        {
            // The discount tax is the default. It is replaced by a bare XConfigTaxesBE carrying
            // only the Id from item 9016's Tax1 when that item is already in the global
            // dictionary.
            XConfigTaxesBE discountTaxId = new TaxProvider().GetDiscountTaxes();

            if (GlobalVars.GlobalDictionaryItems.ContainsKey("9016"))
            {
                discountTaxId = new XConfigTaxesBE();
                discountTaxId.Id = GlobalVars.GlobalDictionaryItems["9016"].Tax1;
            }
            ItemProvider.CreateOrUpdateReservedItem(Db.CurrentDatabase, "9016", "VALOR DE ENTRADA", newPrice, discountTaxId);
        }

        private void ProcessEntryPriceForBoard(int cardId)
        {
            try
            {
                // If "9016" is missing, item stays null. Building the body then fails inside
                // CreateDocumentBodyForEntryPrice, which returns null.
                item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == "9016");

                RalnoRa.Entities.DocumentBodyBE body = CreateDocumentBodyForEntryPrice(cardId);

                DocumentBodyBO.GetInstance().CalculateBody(body, true);


                // The exception thrown here is caught below. The card then keeps its inserted row
                // without an entry price.
                if (body == null)
                    throw new Exception(Language.Translate(46824));

                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(Db.CurrentDatabase);
                salesDocumentProvider.DocumentBodyInsert(body, "TmpDocumentsTables");

                if (IniFile.TerminalConfiguration == null)
                {
                    IniFile.TerminalConfiguration = new TerminalProvider(Db.CurrentDatabase).Get(IniFile.Terminal);
                }

                SaleZoneAreaObjectProvider saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider();
                RalnoRa.Entities.SaleZoneAreaObjectBE saleZoneAreaObjectBE = saleZoneAreaObjectProvider.Get(cardId);
                saleZoneAreaObjectBE.Status = 1;
                // The global item's RetailPrice1 is added, so a total of 0.00 with a price of
                // 10.00 becomes 10.00, and the status becomes 1.
                saleZoneAreaObjectBE.Total += item.RetailPrice1;
                saleZoneAreaObjectProvider.Save(saleZoneAreaObjectBE, false);
            }
            catch (Exception ex)
            {
                // Errors are only printed, so ActivateXBarCard still returns the insert result.
                Console.WriteLine(ex);
            }
        }

        private RalnoRa.Entities.DocumentBodyBE CreateDocumentBodyForEntryPrice(int cardId)
        {
            try
            {
                // Every body uses fixed user, shop, series and currency ids of 1 and a quantity of
                // 1.
                int adminId = 1;
                int terminalId = GetMinimumTerminalId();
                decimal retailPrice = item.RetailPrice1;
                decimal taxValue = GetTaxRateById(item.Tax1);
                RalnoRa.Entities.DocumentBodyBE body = new RalnoRa.Entities.DocumentBodyBE
                {
                    SaleZoneAreaObjectId = cardId,
                    IdShop = 1,
                    SerieId = 1,
                    Discount = "0",
                    CreationUserId = adminId,
                    CloseUserId = adminId,
                    SortNumber = 1,
                    SortLevel = 1,
                    EntityKeyId = "1",
                    ItemKeyId = item.KeyId,
                    ItemGroupId = item.GroupId,
                    ItemDescription = item.Description,
                    ItemType = 0, //ARTIGO
                    Quantity = 1,
                    RetailPrice = retailPrice,
                    TaxId = item.Tax1,
                    TaxValue = taxValue,
                    TotalTaxes = CalculateTotalTaxes(retailPrice, 1, taxValue),
                    TotalDiscounts = 0,
                    PaymentType = 1,
                    Deleted = false,
                    Terminal = terminalId,
                    NumDocCX = 0,
                    Bar = 0,
                    DiscountValue = 0,
                    Total = retailPrice,
                    TotalIncome = retailPrice - CalculateTotalTaxes(retailPrice, 1, taxValue),
                    IsOffer = 0,
                    CurrencyId = 1,
                    CurrencyRate = 1,
                    SortKey = GenerateSortKey(terminalId),
                };
                return body;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Extracts the tax from a tax-inclusive price, with taxValue taken as a fraction. For
        /// example, 12.30 at 0.23 gives 12.30 - 12.30/1.23 = 2.30, and Total minus this 2.30 leaves
        /// 10.00 as TotalIncome.
        /// </summary>
        private decimal CalculateTotalTaxes(decimal price, int quantity, decimal taxValue)
        {
            return price * quantity - price * quantity / (1 + taxValue);
        }

        private int GenerateSortKey(int terminalNumber)
        {
            string datetime = DateTime.Now.Ticks.ToString();
            // Takes tick digits from index 4 onward so that terminal digits plus ticks come to 9
            // characters, which always fits an int. Terminal 3 with the digits "12345678" gives
            // 312345678. A terminal number of more than 9 digits makes the length negative and
            // Substring throw.
            datetime = datetime.Substring(4, 9 - terminalNumber.ToString().Length);

            if (!int.TryParse((terminalNumber.ToString() + datetime), out int keyValue))
            {
                return 0;
            }

            return keyValue;
        }

        private int GetMinimumTerminalId()
        {
            try
            {
                string sql = "SELECT MIN(Id) AS Id FROM XConfigTerminals;";

                this.database.OpenConnection();
                DataTable dt = this.database.GetDataTable(sql);
                this.database.CloseConnection();

                // A failed query gives a null dt, and an empty table gives a NULL MIN. Both throw,
                // are caught, and give 0.
                if (dt.Rows.Count > 0)
                {
                    return Convert.ToInt32(dt.Rows[0]["Id"]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return 0;
        }

        private decimal GetTaxRateById(int taxId)
        {
            try
            {
                // When no row matches, 0 is returned, which makes CalculateTotalTaxes yield no
                // tax.
                string sql = "SELECT * FROM XConfigTaxes " + " WHERE Id = " + taxId + "; ";

                this.database.OpenConnection();
                DataTable dt = this.database.GetDataTable(sql);
                this.database.CloseConnection();

                if (dt.Rows.Count > 0)
                {
                    return Convert.ToDecimal(dt.Rows[0]["Tax"]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return 0;
        }

        #endregion
    }
}
