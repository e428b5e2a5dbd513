/*
 * Inserts one document body line into the SQLite table whose name the caller passes, then writes
 * the row id SQLite gave it back into the same DocumentBodyBE object. A single SQL text holds both
 * the insert and a select of last_insert_rowid(). Named parameters carry the entity's property
 * values into the insert. GetDataRow runs that text, and column 0 of the returned row becomes
 * documentBody.Id. Any exception from building the parameters or from the query is passed to
 * Log.Write and then rethrown, so the caller gets either a return of 0 with Id set or the original
 * exception.
 */
using System;
using System.Data;
using RalnoRa.Utils;
using Mono.Data.Sqlite;
using RalnoRa.Entities;

namespace RalnoRa.Data {
	public partial class SqliteDA {

        /// <summary>
        /// Needs a non-null documentBody and a dataTable naming a table that has every column in
        /// the list below; a null documentBody fails inside the try and leaves through the catch.
        /// On success the return value is 0 and the result is the new row id, stored in
        /// documentBody.Id.
        /// </summary>
        public int DocumentBodyInsert(DocumentBodyBE documentBody, string dataTable)
        {
            // The array is filled at indexes 0 through 73, so its length of 74 must grow with it:
            // a new parameter written at index 74 without enlarging the array throws
            // IndexOutOfRangeException.
            SqliteParameter[] dbParameters = new SqliteParameter[74];
			// dataTable appears once in this text, in the insert; the select that follows reads the
			// rowid this connection just inserted. The column list and the values
			// list must stay in the same order, because SQL pairs them by position.
			string strInsert = "Insert into "+dataTable+
                "(     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate" +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice" +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType" +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey" +
                "    , HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId" +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount "+
                "    , Commission " +
                "    , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3 " +
                ")" +
                "values(" +
                "    @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_sessionDate, @p_creationUserId, @p_creationDate" +
                "    , @p_closeUserId, @p_closeDate, @p_sortNumber, @p_sortLevel, @p_entityKeyId, @p_itemKeyId, @p_itemGroupId, @p_itemDescription" +
                "    , @p_itemType, @p_quantity, @p_retailPrice, @p_taxId, @p_taxValue, @p_discount, @p_discountValue, @p_totalIncome" +
                "    , @p_totalTaxes, @p_totalDiscounts, @p_total, @p_paymentType, @p_deleted, @p_deletedDate, @p_orderNumber, @p_terminal" +
                "    , @p_numDocCX, @p_bar, @p_documentTypeId, @p_idShop, @p_reasonsCancellation, @p_observation, @p_isOffer, @p_sortKey" +
                "    , @p_holdingTaxValue, @p_totalHoldingTaxes, @p_currencyId, @p_currencyRate, @p_paymentDivisionDiscount " +
                "    , @p_serviceTaxValue, @p_serviceTaxUserId" +
                "    , @p_documentGuid, @p_guid, @p_parentGuid, @p_netPrice, @p_originWarehouse, @p_destinationWarehouse, @p_discountPercent1, @p_discountPercent2, @p_discountPercent3 " +
                "    , @p_totalNetAmount, @p_totalTaxAmount, @p_totalAmount, @p_taxPointDate, @p_headerDiscountAmount"+
                "    , @p_commission " +
                "    , @p_stockFlow, @p_stockBehavior, @p_lastCostPrice, @p_averageCostPrice,@p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue, @p_measure1, @p_measure2, @p_measure3 " +
                ");"+
                "select last_insert_rowid() as Id ;";

            // The try covers every step below, from reading the entity's properties to converting
            // the returned id. A failure at any of them reaches the same catch, and
            // documentBody.Id keeps its old value.
            try
            {
                dbParameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                dbParameters[0].Value = documentBody.Id;
                // Each parameter is found by its name in strInsert, not by its place in this
                // array. For example @p_creationDate sits at index 29 here but eighth in the
                // values list. A new column therefore needs a matching "@p_" name in both places,
                // and the index only has to be free and within the array.
                dbParameters[1] = new SqliteParameter("@p_session", DbType.Int32);
                dbParameters[1].Value = documentBody.Session;
                dbParameters[2] = new SqliteParameter("@p_shift", DbType.Int32);
                dbParameters[2].Value = documentBody.Shift;
                dbParameters[3] = new SqliteParameter("@p_saleZoneAreaObjectId", DbType.Int32);
                dbParameters[3].Value = documentBody.SaleZoneAreaObjectId;
                dbParameters[4] = new SqliteParameter("@p_serieId", DbType.Int32);
                dbParameters[4].Value = documentBody.SerieId;
                dbParameters[5] = new SqliteParameter("@p_number", DbType.Int32);
                dbParameters[5].Value = documentBody.Number;
                dbParameters[6] = new SqliteParameter("@p_sessionDate", DbType.DateTime);
                dbParameters[6].Value = documentBody.SessionDate;
                dbParameters[7] = new SqliteParameter("@p_creationUserId", DbType.Int32);
                dbParameters[7].Value = documentBody.CreationUserId;
                dbParameters[8] = new SqliteParameter("@p_closeUserId", DbType.Int32);
                dbParameters[8].Value = documentBody.CloseUserId;
                dbParameters[9] = new SqliteParameter("@p_sortNumber", DbType.Int32);
                dbParameters[9].Value = documentBody.SortNumber;
                dbParameters[10] = new SqliteParameter("@p_sortLevel", DbType.Int32);
                dbParameters[10].Value = documentBody.SortLevel;
                // EntityKeyId and ItemKeyId are bound as text, although most other key-like values
                // here are Int32.
                dbParameters[11] = new SqliteParameter("@p_entityKeyId", DbType.String);
                dbParameters[11].Value = documentBody.EntityKeyId;
                dbParameters[11].Size = 25;
                dbParameters[12] = new SqliteParameter("@p_itemKeyId", DbType.String);
                dbParameters[12].Value = documentBody.ItemKeyId;
                dbParameters[12].Size = 25;
                dbParameters[13] = new SqliteParameter("@p_itemGroupId", DbType.Int32);
                dbParameters[13].Value = documentBody.ItemGroupId;
                dbParameters[14] = new SqliteParameter("@p_itemDescription", DbType.String);
                dbParameters[14].Value = documentBody.ItemDescription;
                dbParameters[14].Size = 40;
                dbParameters[15] = new SqliteParameter("@p_itemType", DbType.Int32);
                dbParameters[15].Value = documentBody.ItemType;
                // Amounts such as Quantity and RetailPrice go out as Decimal parameters. Counts,
                // ids and codes go out as Int32.
                dbParameters[16] = new SqliteParameter("@p_quantity", DbType.Decimal);
                dbParameters[16].Value = documentBody.Quantity;
                dbParameters[16].Size = 12;
                dbParameters[17] = new SqliteParameter("@p_retailPrice", DbType.Decimal);
                dbParameters[17].Value = documentBody.RetailPrice;
                dbParameters[17].Size = 12;
                dbParameters[18] = new SqliteParameter("@p_taxId", DbType.Int32);
                dbParameters[18].Value = documentBody.TaxId;
                dbParameters[19] = new SqliteParameter("@p_taxValue", DbType.Decimal);
                dbParameters[19].Value = documentBody.TaxValue;
                dbParameters[19].Size = 12;
                // Discount is bound as a String, while DiscountValue, bound next, is a Decimal.
                // The text form and the amount go to two separate columns.
                dbParameters[20] = new SqliteParameter("@p_discount", DbType.String);
                dbParameters[20].Value = documentBody.Discount;
                dbParameters[20].Size = 20;
                dbParameters[21] = new SqliteParameter("@p_discountValue", DbType.Decimal);
                dbParameters[21].Value = documentBody.DiscountValue;
                dbParameters[21].Size = 12;
                dbParameters[22] = new SqliteParameter("@p_totalIncome", DbType.Decimal);
                dbParameters[22].Value = documentBody.TotalIncome;
                dbParameters[22].Size = 12;
                dbParameters[23] = new SqliteParameter("@p_totalTaxes", DbType.Decimal);
                dbParameters[23].Value = documentBody.TotalTaxes;
                dbParameters[23].Size = 12;
                dbParameters[24] = new SqliteParameter("@p_totalDiscounts", DbType.Decimal);
                dbParameters[24].Value = documentBody.TotalDiscounts;
                dbParameters[24].Size = 12;
                dbParameters[25] = new SqliteParameter("@p_total", DbType.Decimal);
                dbParameters[25].Value = documentBody.Total;
                dbParameters[25].Size = 12;
                dbParameters[26] = new SqliteParameter("@p_paymentType", DbType.Int32);
                dbParameters[26].Value = documentBody.PaymentType;
                // Deleted is the only Boolean parameter. DeletedDate is bound separately at index
                // 31.
                dbParameters[27] = new SqliteParameter("@p_deleted", DbType.Boolean);
                dbParameters[27].Value = documentBody.Deleted;
                dbParameters[28] = new SqliteParameter("@p_orderNumber", DbType.Int32);
                dbParameters[28].Value = documentBody.OrderNumber;
                // The three timestamps are set here, after the other fields, but they still land
                // in CreationDate, CloseDate and DeletedDate because binding is by name.
                dbParameters[29] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                dbParameters[29].Value = documentBody.CreationDate;
                // The entity property is ClosedDate, while the placeholder and the column are
                // named closeDate and CloseDate. Renaming either side means keeping this mapping
                // in step.
                dbParameters[30] = new SqliteParameter("@p_closeDate", DbType.DateTime);
                dbParameters[30].Value = documentBody.ClosedDate;
                dbParameters[31] = new SqliteParameter("@p_deletedDate", DbType.DateTime);
                dbParameters[31].Value = documentBody.DeletedDate;
                dbParameters[32] = new SqliteParameter("@p_terminal", DbType.Int32);
                dbParameters[32].Value = documentBody.Terminal;
                dbParameters[33] = new SqliteParameter("@p_numDocCX", DbType.Int32);
                dbParameters[33].Value = documentBody.NumDocCX;
                dbParameters[34] = new SqliteParameter("@p_bar", DbType.Int32);
                dbParameters[34].Value = documentBody.Bar;
                dbParameters[35] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                dbParameters[35].Value = documentBody.DocumentTypeId;
                dbParameters[36] = new SqliteParameter("@p_idShop", DbType.Int32);
                dbParameters[36].Value = documentBody.IdShop;
                dbParameters[37] = new SqliteParameter("@p_reasonsCancellation", DbType.Int32);
                dbParameters[37].Value = documentBody.ReasonsCancellation;
                dbParameters[38] = new SqliteParameter("@p_observation", DbType.String);
                dbParameters[38].Value = documentBody.Observation;
                dbParameters[39] = new SqliteParameter("@p_isOffer", DbType.Int32);
                // IsOffer is cast to int so the Int32 parameter holds a plain number, which the
                // IsOffer column then stores.
                dbParameters[39].Value = (int)documentBody.IsOffer;
                dbParameters[40] = new SqliteParameter("@p_sortKey", DbType.Int32);
                dbParameters[40].Value = documentBody.SortKey;
                dbParameters[41] = new SqliteParameter("@p_holdingTaxValue", DbType.Decimal);
                // HoldingTaxValue through PaymentDivisionDiscount are Decimal values with no Size
                // set, unlike the earlier amounts, which set Size to 12.
                dbParameters[41].Value = documentBody.HoldingTaxValue;
                dbParameters[42] = new SqliteParameter("@p_totalHoldingTaxes", DbType.Decimal);
                dbParameters[42].Value = documentBody.TotalHoldingTaxes;
                dbParameters[43] = new SqliteParameter("@p_currencyId", DbType.Int32);
                dbParameters[43].Value = documentBody.CurrencyId;
                dbParameters[44] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                dbParameters[44].Value = documentBody.CurrencyRate;
                dbParameters[45] = new SqliteParameter("@p_paymentDivisionDiscount", DbType.Decimal);
                dbParameters[45].Value = documentBody.PaymentDivisionDiscount;
                dbParameters[46] = new SqliteParameter("@p_serviceTaxValue", DbType.Decimal);
                dbParameters[46].Value = documentBody.ServiceTaxValue;
                dbParameters[47] = new SqliteParameter("@p_serviceTaxUserId", DbType.Int32);
                dbParameters[47].Value = documentBody.ServiceTaxUserId;
                // DocumentGuid, Guid and ParentGuid are all bound as String parameters, so the
                // columns receive their values as text.
                dbParameters[48] = new SqliteParameter("@p_documentGuid", DbType.String);
                dbParameters[48].Value = documentBody.DocumentGuid;
                dbParameters[49] = new SqliteParameter("@p_guid", DbType.String);
                dbParameters[49].Value = documentBody.Guid;
                dbParameters[50] = new SqliteParameter("@p_parentGuid", DbType.String);
                dbParameters[50].Value = documentBody.ParentGuid;
                dbParameters[51] = new SqliteParameter("@p_netPrice", DbType.Decimal);
                dbParameters[51].Value = documentBody.NetPrice;
                // The origin and destination warehouses are two separate Int32 values. Both are
                // written for every line, whatever the document type.
                dbParameters[52] = new SqliteParameter("@p_originWarehouse", DbType.Int32);
                dbParameters[52].Value = documentBody.OriginWarehouse;
                dbParameters[53] = new SqliteParameter("@p_destinationWarehouse", DbType.Int32);
                dbParameters[53].Value = documentBody.DestinationWarehouse;
                // The three discount percentages are bound as three independent Decimal
                // parameters. This code does not combine them into one rate.
                dbParameters[54] = new SqliteParameter("@p_discountPercent1", DbType.Decimal);
                dbParameters[54].Value = documentBody.DiscountPercent1;
                dbParameters[55] = new SqliteParameter("@p_discountPercent2", DbType.Decimal);
                dbParameters[55].Value = documentBody.DiscountPercent2;
                dbParameters[56] = new SqliteParameter("@p_discountPercent3", DbType.Decimal);
                dbParameters[56].Value = documentBody.DiscountPercent3;
                dbParameters[57] = new SqliteParameter("@p_totalNetAmount", DbType.Decimal);
                dbParameters[57].Value = documentBody.TotalNetAmount;
                dbParameters[58] = new SqliteParameter("@p_totalTaxAmount", DbType.Decimal);
                dbParameters[58].Value = documentBody.TotalTaxAmount;
                dbParameters[59] = new SqliteParameter("@p_totalAmount", DbType.Decimal);
                dbParameters[59].Value = documentBody.TotalAmount;
                // TaxPointDate is bound as a DateTime separate from the other dates, and it lands
                // in its own TaxPointDate column.
                dbParameters[60] = new SqliteParameter("@p_taxPointDate", DbType.DateTime);
                dbParameters[60].Value = documentBody.TaxPointDate;
                dbParameters[61] = new SqliteParameter("@p_headerDiscountAmount", DbType.Decimal);
                dbParameters[61].Value = documentBody.HeaderDiscountAmount;
                dbParameters[62] = new SqliteParameter("@p_commission", DbType.Int32);
                dbParameters[62].Value = documentBody.Commission;
                // StockFlow and StockBehavior are stored as Int32 values as the entity holds them,
                // with no mapping in this method.
                dbParameters[63] = new SqliteParameter("@p_stockFlow", DbType.Int32);
                dbParameters[63].Value = documentBody.StockFlow;
                dbParameters[64] = new SqliteParameter("@p_stockBehavior", DbType.Int32);
                dbParameters[64].Value = documentBody.StockBehavior;
                dbParameters[65] = new SqliteParameter("@p_lastCostPrice", DbType.Decimal);
                dbParameters[65].Value = documentBody.LastCostPrice;
                dbParameters[66] = new SqliteParameter("@p_averageCostPrice", DbType.Decimal);
                dbParameters[66].Value = documentBody.AverageCostPrice;
                // Together, TaxAmount, SecondTaxAmount, SecondTaxId and SecondTaxValue hold a
                // second tax next to the TaxId and TaxValue pair bound earlier.
                dbParameters[67] = new SqliteParameter("@p_taxAmount", DbType.Decimal);
                dbParameters[67].Value = documentBody.TaxAmount;
                dbParameters[67].Size = 12;
                dbParameters[68] = new SqliteParameter("@p_secondTaxAmount", DbType.Decimal);
                dbParameters[68].Value = documentBody.SecondTaxAmount;
                dbParameters[68].Size = 12;
                dbParameters[69] = new SqliteParameter("@p_secondTaxId", DbType.Int32);
                dbParameters[69].Value = documentBody.SecondTaxId;
                dbParameters[70] = new SqliteParameter("@p_secondTaxValue", DbType.Decimal);
                dbParameters[70].Value = documentBody.SecondTaxValue;
                dbParameters[70].Size = 12;
                // Index 73 is the last slot of the 74-element array. Measure3 therefore fills the
                // array exactly, leaving no free index.
                dbParameters[71] = new SqliteParameter("@p_measure1", DbType.Decimal);
                dbParameters[71].Value = documentBody.Measure1;
                dbParameters[71].Size = 12;
                dbParameters[72] = new SqliteParameter("@p_measure2", DbType.Decimal);
                dbParameters[72].Value = documentBody.Measure2;
                dbParameters[72].Size = 12;
                dbParameters[73] = new SqliteParameter("@p_measure3", DbType.Decimal);
                dbParameters[73].Value = documentBody.Measure3;
                dbParameters[73].Size = 12;

                // The insert and the select run in one round trip, insert first, so
                // last_insert_rowid() returns the Id this connection just gave the new row, even
                // when other connections insert into the same table at the same time.
                DataRow scopeRow = GetDataRow(strInsert, dbParameters);
                // The id is read through ToString and Convert.ToInt32. For example, a returned
                // value of 42 becomes "42" and then 42. A value above 2147483647 makes
                // Convert.ToInt32 throw OverflowException, which goes through the catch like any
                // other failure, with Id left unchanged.
                documentBody.Id = Convert.ToInt32(scopeRow[0].ToString());
                // 0 is the only value this method returns. Callers learn the new row's id from
                // documentBody.Id, not from the return value.
                return 0;
            }
            catch (Exception ex)
            {
                // The exception is logged before it leaves this method, so a caller that also logs
                // it will record it twice.
                Log.Write(ex);
                // A bare throw rethrows the same exception object with its original stack trace,
                // so callers see where the failure really happened, not this line.
                throw;
            }
        }
    }
}
