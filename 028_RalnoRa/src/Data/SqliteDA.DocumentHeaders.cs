/*
 * Reads and writes rows of a document header table in SQLite, with the table name passed in by the
 * caller on every call, so the same code serves whichever header table the caller picks. Each
 * method builds an array of named parameters from a DocumentHeaderBE or a key and puts the table
 * name into the SQL text. It then hands both to ExecuteCommand, or to GetDataRow followed by
 * DocumentHeaderBuild to get an entity back. The two updates find the row by document type, series
 * and number; delete and the first select use the Id column, and the second select uses the Guid
 * column. Every method logs any exception through Log.Write and rethrows it, so callers still see
 * the failure.
 */
using System;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region DocumentsHeader methods

        /// <summary>
        /// Overwrites the columns of a header row with the values held in documentHeader and
        /// returns what ExecuteCommand reports. The row is picked by the DocumentTypeId, SerieId
        /// and Number taken from the entity, so those three must match a stored row. If none
        /// matches, the statement changes nothing; if several rows share that triple, all of them
        /// are overwritten. Id is not in the Set list, so the stored Id is never changed by this
        /// method.
        /// </summary>
        public int DocumentHeaderUpdate(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            SqliteParameter[] pars;
            string cmdText;
            try
            {
                // The array length must equal the number of slots filled below, 0 through 79.
                // Adding a column means growing this size, filling the new slot and adding the
                // matching assignment to the Set text, or the value is bound but never written.
                pars = new SqliteParameter[80];
                pars[0] = new SqliteParameter("@p_id", DbType.Int32);
                pars[0].Value = documentHeader.Id;
                pars[1] = new SqliteParameter("@p_terminal", DbType.Int32);
                pars[1].Value = documentHeader.Terminal;
                pars[2] = new SqliteParameter("@p_session", DbType.Int32);
                pars[2].Value = documentHeader.Session;
                pars[3] = new SqliteParameter("@p_shift", DbType.Int32);
                pars[3].Value = documentHeader.Shift;
                pars[4] = new SqliteParameter("@p_saleZoneAreaObjectId", DbType.Int32);
                pars[4].Value = documentHeader.SaleZoneAreaObjectId;
                pars[5] = new SqliteParameter("@p_serieId", DbType.Int32);
                pars[5].Value = documentHeader.SerieId;
                pars[6] = new SqliteParameter("@p_number", DbType.Int32);
                pars[6].Value = documentHeader.Number;
                // OsDate, CreationDate and CloseDate are bound as DateTime and keep their time of
                // day, while DueDate, LoadPlaceDate and UnloadPlaceDate further down are bound as
                // DbType.Date.
                pars[7] = new SqliteParameter("@p_osDate", DbType.DateTime);
                pars[7].Value = documentHeader.OsDate;
                pars[8] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                pars[8].Value = documentHeader.CreationDate;
                pars[9] = new SqliteParameter("@p_creationUserId", DbType.Int32);
                pars[9].Value = documentHeader.CreationUserId;
                pars[10] = new SqliteParameter("@p_closeUserId", DbType.Int32);
                pars[10].Value = documentHeader.CloseUserId;
                pars[11] = new SqliteParameter("@p_closeDate", DbType.DateTime);
                pars[11].Value = documentHeader.CloseDate;
                // Size records a maximum length for the text value, for example 25 for the entity
                // key and 200 for the address; later string parameters such as the signature
                // fields set no Size at all.
                pars[12] = new SqliteParameter("@p_entityKeyId", DbType.String);
                pars[12].Value = documentHeader.EntityKeyId;
                pars[12].Size = 25;
                pars[13] = new SqliteParameter("@p_entityDescription", DbType.String);
                pars[13].Value = documentHeader.EntityDescription;
                pars[13].Size = 40;
                pars[14] = new SqliteParameter("@p_entityAddress", DbType.String);
                pars[14].Value = documentHeader.EntityAddress;
                pars[14].Size = 200;
                pars[15] = new SqliteParameter("@p_entityPostalCode", DbType.String);
                pars[15].Value = documentHeader.EntityPostalCode;
                pars[15].Size = 20;
                pars[16] = new SqliteParameter("@p_entityCity", DbType.String);
                pars[16].Value = documentHeader.EntityCity;
                pars[16].Size = 20;
                pars[17] = new SqliteParameter("@p_entityState", DbType.String);
                pars[17].Value = documentHeader.EntityState;
                pars[17].Size = 20;
                pars[18] = new SqliteParameter("@p_entityVat", DbType.String);
                pars[18].Value = documentHeader.EntityVat;
                pars[18].Size = 30;
                pars[19] = new SqliteParameter("@p_currencyId", DbType.Int32);
                pars[19].Value = documentHeader.CurrencyId;
                pars[20] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                pars[20].Value = documentHeader.CurrencyRate;
                pars[20].Size = 12;
                // Discount is bound as text of up to 20 characters and is kept apart from the
                // numeric DiscountValue in the next slot, so both forms are stored side by side.
                pars[21] = new SqliteParameter("@p_discount", DbType.String);
                pars[21].Value = documentHeader.Discount;
                pars[21].Size = 20;
                pars[22] = new SqliteParameter("@p_discountValue", DbType.Decimal);
                pars[22].Value = documentHeader.DiscountValue;
                pars[22].Size = 3;
                pars[23] = new SqliteParameter("@p_roundValue", DbType.Decimal);
                pars[23].Value = documentHeader.RoundValue;
                pars[23].Size = 12;
                pars[24] = new SqliteParameter("@p_totalIncome", DbType.Decimal);
                pars[24].Value = documentHeader.TotalIncome;
                pars[24].Size = 12;
                pars[25] = new SqliteParameter("@p_totalTaxes", DbType.Decimal);
                pars[25].Value = documentHeader.TotalTaxes;
                pars[25].Size = 12;
                pars[26] = new SqliteParameter("@p_totalDiscounts", DbType.Decimal);
                pars[26].Value = documentHeader.TotalDiscounts;
                pars[26].Size = 12;
                pars[27] = new SqliteParameter("@p_total", DbType.Decimal);
                pars[27].Value = documentHeader.Total;
                pars[27].Size = 12;
                pars[28] = new SqliteParameter("@p_paymentType", DbType.Int32);
                pars[28].Value = documentHeader.PaymentType;
                pars[29] = new SqliteParameter("@p_documentCopy", DbType.Boolean);
                pars[29].Value = documentHeader.DocumentCopy;
                // Deleted is written like any other value, so this update can set or clear the
                // flag on a row as well as change its data.
                pars[30] = new SqliteParameter("@p_deleted", DbType.Boolean);
                pars[30].Value = documentHeader.Deleted;
                pars[31] = new SqliteParameter("@p_totalCustomers", DbType.Int32);
                pars[31].Value = documentHeader.TotalCustomers;
                pars[32] = new SqliteParameter("@p_signatureHashPT", DbType.String);
                pars[32].Value = documentHeader.SignatureHashPT;
                pars[33] = new SqliteParameter("@p_signatureVersionPT", DbType.Int32);
                pars[33].Value = documentHeader.SignatureVersionPT;
                pars[34] = new SqliteParameter("@p_numDocCX", DbType.Int32);
                pars[34].Value = documentHeader.NumDocCX;
                pars[35] = new SqliteParameter("@p_signatureStampPT", DbType.String);
                pars[35].Value = documentHeader.SignatureStampPT;
                pars[36] = new SqliteParameter("@p_subTotalReference", DbType.String);
                pars[36].Value = documentHeader.SubTotalReference;
                pars[37] = new SqliteParameter("@p_docReference", DbType.String);
                pars[37].Value = documentHeader.DocReference;
                pars[38] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                pars[38].Value = documentHeader.DocumentTypeId;
                pars[39] = new SqliteParameter("@p_idShop", DbType.Int32);
                pars[39].Value = documentHeader.IdShop;
                pars[40] = new SqliteParameter("@p_dueDate", DbType.Date);
                pars[40].Value = documentHeader.DueDate;
                pars[41] = new SqliteParameter("@p_loadPlaceDate", DbType.Date);
                pars[41].Value = documentHeader.LoadPlaceDate;
                pars[42] = new SqliteParameter("@p_unloadPlaceDate", DbType.Date);
                pars[42].Value = documentHeader.UnloadPlaceDate;
                pars[43] = new SqliteParameter("@p_loadPlaceDescription", DbType.String);
                pars[43].Value = documentHeader.LoadPlaceDescription;
                pars[44] = new SqliteParameter("@p_unloadPlaceDescription", DbType.String);
                pars[44].Value = documentHeader.UnloadPlaceDescription;
                pars[45] = new SqliteParameter("@p_carrierDescription", DbType.String);
                pars[45].Value = documentHeader.CarrierDescription;
                pars[46] = new SqliteParameter("@p_obs", DbType.String);
                pars[46].Value = documentHeader.Obs;
                pars[47] = new SqliteParameter("@p_numberPersons", DbType.Int32);
                pars[47].Value = documentHeader.NumberPersons;
                pars[48] = new SqliteParameter("@p_holdingTaxValue", DbType.Decimal);
                pars[48].Value = documentHeader.HoldingTaxValue;
                pars[49] = new SqliteParameter("@p_totalHoldingTaxes", DbType.Decimal);
                pars[49].Value = documentHeader.TotalHoldingTaxes;
                pars[50] = new SqliteParameter("@p_dueValue", DbType.Decimal);
                pars[50].Value = documentHeader.DueValue;
                // From here some string parameters get their length through the three-argument
                // constructor instead of a later Size assignment; each of these three gives 255.
                pars[51] = new SqliteParameter("@p_atDocCodeId", DbType.String, 255);
                pars[51].Value = documentHeader.ATDocCodeId;
                pars[52] = new SqliteParameter("@p_statusReason", DbType.String, 255);
                pars[52].Value = documentHeader.StatusReason;
                pars[53] = new SqliteParameter("@p_emissionReason", DbType.String, 255);
                pars[53].Value = documentHeader.EmissionReason;
                // NumberCopies is also written by DocumentHeaderUpdateNumberCopies, which changes
                // only this column. Running this full update afterwards with an entity that still
                // holds an older count puts that older count back.
                pars[54] = new SqliteParameter("@p_numberCopies", DbType.Int32);
                pars[54].Value = documentHeader.NumberCopies;
                pars[55] = new SqliteParameter("@p_paymentModeId", DbType.Int32);
                pars[55].Value = documentHeader.PaymentModeId;
                pars[56] = new SqliteParameter("@p_paymentDivisionDiscount", DbType.Decimal);
                pars[56].Value = documentHeader.PaymentDivisionDiscount;
                pars[57] = new SqliteParameter("@p_totalServiceTax", DbType.Decimal);
                pars[57].Value = documentHeader.TotalServiceTax;
                // Guid is written back as well, and the Guid overload of DocumentHeaderSelect
                // looks rows up by this column, so changing it here changes which Guid finds the
                // row.
                pars[58] = new SqliteParameter("@p_guid", DbType.String);
                pars[58].Value = documentHeader.Guid;
                pars[59] = new SqliteParameter("@p_hasTaxIncludedPrices", DbType.Boolean);
                pars[59].Value = documentHeader.HasTaxIncludedPrices;
                pars[60] = new SqliteParameter("@p_discountPercent1", DbType.Decimal);
                pars[60].Value = documentHeader.DiscountPercent1;
                pars[61] = new SqliteParameter("@p_discountPercent2", DbType.Decimal);
                pars[61].Value = documentHeader.DiscountPercent2;
                pars[62] = new SqliteParameter("@p_discountPercent3", DbType.Decimal);
                pars[62].Value = documentHeader.DiscountPercent3;
                pars[63] = new SqliteParameter("@p_lineDiscountAmount", DbType.Decimal);
                pars[63].Value = documentHeader.LineDiscountAmount;
                pars[64] = new SqliteParameter("@p_paidAmount", DbType.Decimal);
                pars[64].Value = documentHeader.PaidAmount;
                pars[65] = new SqliteParameter("@p_advancementAmount", DbType.Decimal);
                pars[65].Value = documentHeader.AdvancementAmount;
                pars[66] = new SqliteParameter("@p_totalNetAmount", DbType.Decimal);
                pars[66].Value = documentHeader.TotalNetAmount;
                pars[67] = new SqliteParameter("@p_totalTaxAmount", DbType.Decimal);
                pars[67].Value = documentHeader.TotalTaxAmount;
                // The selects read a NULL EntityAddressId back as 0, so a stored 0 and a missing
                // address id look the same to whoever reads the header.
                pars[68] = new SqliteParameter("@p_entityAddressId", DbType.Int32);
                pars[68].Value  = documentHeader.EntityAddressId;
                pars[69] = new SqliteParameter("@p_entityCountry", DbType.String);
                pars[69].Value  = documentHeader.EntityCountry;
                pars[70] = new SqliteParameter("@p_extraDocReference", DbType.String);
                pars[70].Value  = documentHeader.ExtraDocReference;
                pars[71] = new SqliteParameter("@p_cashierFlow", DbType.Int32);
                pars[71].Value  = documentHeader.CashierFlow;
                pars[72] = new SqliteParameter("@p_invoiceType", DbType.String);
                pars[72].Value  = documentHeader.InvoiceType;
                pars[73] = new SqliteParameter("@p_documentKeyId", DbType.String);
                pars[73].Value  = documentHeader.DocumentKeyId;
                pars[74] = new SqliteParameter("@p_taxRegionId", DbType.Int32);
                pars[74].Value  = documentHeader.TaxRegionId;
                pars[75] = new SqliteParameter("@p_checkingAccountFlow", DbType.Int32);
                pars[75].Value  = documentHeader.CheckingAccountFlow;
                pars[76] = new SqliteParameter("@p_publicRelationsId", DbType.Int32);
                pars[76].Value  = documentHeader.PublicRelationsId;
                pars[77] = new SqliteParameter("@p_points", DbType.Decimal);
                pars[77].Value  = documentHeader.Points;
                pars[78] = new SqliteParameter("@p_clientVat", DbType.String);
                pars[78].Value  = documentHeader.ClientVat;
                pars[79] = new SqliteParameter("@p_checkSum", DbType.String);
                pars[79].Value  = documentHeader.CheckSum;

                // The table name is joined into the text rather than bound, because SQL parameters
                // stand for values and cannot name a table. DocumentTypeId, SerieId and Number
                // appear both in Set and in Where with the same parameters, so on the matched row
                // they are written back unchanged.
                cmdText = "Update " + dataTable + @"    Set         Terminal = @p_terminal, Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId        , SerieId = @p_serieId, Number = @p_number, TotalCustomers = @p_totalCustomers, OsDate = @p_osDate, CreationDate = @p_creationDate        , CreationUserId = @p_creationUserId, CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, EntityKeyId = @p_entityKeyId        , EntityDescription = @p_entityDescription, EntityAddress = @p_entityAddress, EntityPostalCode = @p_entityPostalCode        , EntityCity = @p_entityCity, EntityState = @p_entityState, EntityVat = @p_entityVat, CurrencyId = @p_currencyId        , CurrencyRate = @p_currencyRate, Discount = @p_discount, DiscountValue = @p_discountValue, RoundValue = @p_roundValue        , TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts, Total = @p_total        , PaymentType = @p_paymentType, DocumentCopy = @p_documentCopy, Deleted = @p_deleted, SignatureHashPT = @p_signatureHashPT         , SignatureVersionPT = @p_signatureVersionPT, SignatureStampPT = @p_signatureStampPT, NumDocCX = @p_numDocCX, SubTotalReference = @p_subTotalReference, DocReference = @p_docReference         , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop, DueDate = @p_dueDate         , LoadPlaceDate = @p_loadPlaceDate, UnloadPlaceDate = @p_unloadPlaceDate, LoadPlaceDescription = @p_loadPlaceDescription, UnloadPlaceDescription = @p_unloadPlaceDescription, CarrierDescription = @p_carrierDescription, Obs = @p_obs, NumberPersons = @p_numberPersons         , HoldingTaxValue = @p_holdingTaxValue , TotalHoldingTaxes = @p_totalHoldingTaxes, DueValue = @p_dueValue, ATDocCodeId = @p_atDocCodeId, StatusReason = @p_statusReason, EmissionReason = @p_emissionReason         , NumberCopies = @p_numberCopies, PaymentModeId = @p_paymentModeId, PaymentDivisionDiscount = @p_paymentDivisionDiscount, TotalServiceTax = @p_totalServiceTax          , Guid = @p_guid, HasTaxIncludedPrices = @p_hasTaxIncludedPrices, DiscountPercent1 = @p_discountPercent1, DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3, LineDiscountAmount = @p_lineDiscountAmount, PaidAmount = @p_paidAmount, AdvancementAmount = @p_advancementAmount, TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount         , EntityAddressId = @p_entityAddressId, EntityCountry = @p_entityCountry         , ExtraDocReference = @p_extraDocReference, CashierFlow = @p_cashierFlow, InvoiceType = @p_invoiceType, DocumentKeyId = @p_documentKeyId, TaxRegionId = @p_taxRegionId         , CheckingAccountFlow = @p_checkingAccountFlow, PublicRelationsId = @p_publicRelationsId, Points = @p_points, ClientVat = @p_clientVat, CheckSum = @p_checkSum     Where         DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number ;";

                // ExecuteCommand gets the statement together with the parameter array; its return
                // value becomes the method's result without further checks.
                result = ExecuteCommand(cmdText, pars);
            }
            catch (Exception ex)
            {
                // Logging before rethrowing records the failure at this layer even when a caller
                // catches and handles it further up.
                Log.Write(ex);
                throw ex;
            }
            // Reached only when ExecuteCommand returned normally, since the catch block always
            // rethrows.
            return result;
        }

        /// <summary>
        /// Changes only the NumberCopies column of the header row picked by DocumentTypeId, SerieId
        /// and Number. Unlike DocumentHeaderUpdate, it writes none of the other columns, so other
        /// values held in the entity, stale or not, stay out of the table.
        /// </summary>
        public int DocumentHeaderUpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            SqliteParameter[] pars;
            string cmdText;
            try
            {
                // Four parameters: the three that pick the row and the new copy count. They are
                // matched to the text by name, so their order in the array does not matter.
                pars = new SqliteParameter[4];

                pars[0] = new SqliteParameter("@p_serieId", DbType.Int32);
                pars[0].Value = documentHeader.SerieId;
                pars[1] = new SqliteParameter("@p_number", DbType.Int32);
                pars[1].Value = documentHeader.Number;
                pars[2] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                pars[2].Value = documentHeader.DocumentTypeId;
                pars[3] = new SqliteParameter("@p_numberCopies", DbType.Int32);
                pars[3].Value = documentHeader.NumberCopies;

                // Example: an entity with DocumentTypeId 3, SerieId 1, Number 42 and NumberCopies
                // 2 sets NumberCopies to 2 on the row whose three keys are 3, 1 and 42, and other
                // rows of the same series keep their counts.
                cmdText = "Update " + dataTable + @"    Set         NumberCopies = @p_numberCopies     Where         DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number ;";

                // The value ExecuteCommand returns is passed back unchanged, the same way as in
                // the full update.
                result = ExecuteCommand(cmdText, pars);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }
        

        /// <summary>
        /// Removes one header row, picked by its Id rather than by the type, series and number
        /// triple the updates use. Before the row itself is deleted,
        /// DeleteInvoiceDetailsHeadersList is called with the same entity.
        /// </summary>
        public int DocumentHeaderDelete(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            SqliteParameter[] pars;
            string cmdText;
            try
            {
                // Only Id is bound, so no other field of documentHeader affects the Delete
                // statement itself.
                pars = new SqliteParameter[1];
                pars[0] = new SqliteParameter("@p_id", DbType.Int32);
                pars[0].Value = documentHeader.Id;

                cmdText = "Delete from " + dataTable + @"    Where        Id = @p_id;";

                // This call runs before the header Delete. If it throws, control jumps to the
                // catch block and the Delete statement is never run, so the header row stays in
                // the table.
                DeleteInvoiceDetailsHeadersList(documentHeader);
                // The result is what ExecuteCommand returns for the header Delete alone, not for
                // the call before it.
                result = ExecuteCommand(cmdText, pars);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Loads one header by its Id from the given table and turns the returned row into a
        /// DocumentHeaderBE through DocumentHeaderBuild.
        /// </summary>
        public DocumentHeaderBE DocumentHeaderSelect(int documentHeaderId, string dataTable)
        {
            DataRow documentDataRow;
            SqliteParameter[] pars;
            DocumentHeaderBE documentHeader;
            string cmdText;
            try
            {
                pars = new SqliteParameter[1];
                pars[0] = new SqliteParameter("@p_id", DbType.Int32);
                pars[0].Value = documentHeaderId;

                // ifnull supplies defaults for columns that may hold NULL in older rows.
                // NumberCopies, PaymentModeId and EntityAddressId then read as 0 and TaxRegionId
                // as 1. The aliases keep the original column names so the builder can find them.
                cmdText = "Select       Id, Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference     , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons, HoldingTaxValue, TotalHoldingTaxes, DueValue      , ATDocCodeId, StatusReason, EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax     , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry     , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId, 1) as TaxRegionId, CheckingAccountFlow, PublicRelationsid, Points, ClientVat, CheckSum     From " + dataTable + @"    Where        Id = @p_id;";

                // The row from GetDataRow goes straight to DocumentHeaderBuild, so the entity is
                // filled from exactly the columns named in the select list above.
                documentDataRow = GetDataRow(cmdText, pars);
                documentHeader = DocumentHeaderBuild(documentDataRow);

            }
            catch (Exception ex)
            {
                // As in the other methods, the exception is logged and rethrown, so a failed read
                // never returns a partly built header.
                Log.Write(ex);
                throw ex;
            }
            return documentHeader;
        }



        /// <summary>
        /// Same lookup as the Id overload, but keyed on the Guid column. It uses the same column
        /// list and ifnull defaults, so both overloads hand DocumentHeaderBuild a row of the same
        /// shape.
        /// </summary>
        public DocumentHeaderBE DocumentHeaderSelect(Guid documentGuid, string dataTable)
        {
            DataRow documentDataRow;
            SqliteParameter[] pars;
            DocumentHeaderBE documentHeader;
            string cmdText;
            try
            {
                pars = new SqliteParameter[1];
                // The Guid is bound with DbType.String, so the match depends on the value reaching
                // the query in the same text form that is stored in the Guid column.
                pars[0] = new SqliteParameter("@p_guid", DbType.String);
                pars[0].Value = documentGuid;

                // This select list must stay in step with the one in the Id overload. A column
                // added to one and not the other would give DocumentHeaderBuild a different row
                // depending on which lookup the caller used.
                cmdText = "Select       Id, Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference     , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons, HoldingTaxValue, TotalHoldingTaxes, DueValue      , ATDocCodeId, StatusReason, EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax     , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry     , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId,1) as TaxRegionId, CheckingAccountFlow, PublicRelationsId, Points, ClientVat, CheckSum     From " + dataTable + @"    Where        Guid = @p_guid;";

                documentDataRow = GetDataRow(cmdText, pars);
                // DocumentHeaderBuild does the mapping for both overloads, so any change to how a
                // column is read applies to lookups by Id and by Guid alike.
                documentHeader = DocumentHeaderBuild(documentDataRow);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            // Returned only after both the read and the build completed, since any exception on
            // the way is rethrown from the catch block.
            return documentHeader;
        }
        #endregion
    }
}
