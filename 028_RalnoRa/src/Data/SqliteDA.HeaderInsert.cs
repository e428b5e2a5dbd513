/*
 * Inserts one document header row into a SQLite table whose name the caller passes, binding each
 * header property to a named placeholder of a single INSERT statement. Before that statement runs,
 * the header's invoice payment details list is written through
 * InsertInvoicePaymentDetailsHeadersList, unless the target table is DocHeadersCanceled. If an
 * exception is raised while building parameters, writing payment details or executing the insert,
 * DeleteInvoiceDetailsHeadersList is called with the same header, then the error is logged and
 * rethrown. On success the method returns the count that ExecuteCommand reports for the insert.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// documentHeader supplies every bound value and the payment details list, while dataTable
        /// picks the target table and also decides whether payment details are written. A null
        /// dataTable throws at the Replace call, which runs before the try block, so in that case
        /// neither the cleanup call nor the logging happens.
        /// </summary>
        public int DocumentHeaderInsert(DocumentHeaderBE documentHeader, string dataTable)
        {
            // Eighty slots, one for each parameter built below, with indices 0 through 79 all
            // filled. Adding a column means adding it to the column list, adding its placeholder
            // to the values list, and growing this array by one for the new parameter.
            SqliteParameter[] p = new SqliteParameter[80];
            // The table name cannot be bound as a parameter, so it goes into the text as a
            // double-quoted identifier with each embedded double quote doubled; for example a name
            // a"b becomes "a""b". The column list and the values list pair up by position, so the
            // n-th column receives the n-th placeholder and both lists must always be edited
            // together.
            string SQL = "Insert into \"" + dataTable.Replace("\"", "\"\"") + "\"" + @"(
    Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId
    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity
    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes
    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference 
    , DocumentTypeId, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons, HoldingTaxValue, TotalHoldingTaxes, DueValue 
    , ATDocCodeId , StatusReason, EmissionReason, NumberCopies, PaymentModeId, PaymentDivisionDiscount, TotalServiceTax 
    , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, EntityAddressId, EntityCountry 
    , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, TaxRegionId, CheckingAccountFlow, PublicRelationsId, Points, ClientVat, CheckSum )
values(
    @p_terminal, @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_totalCustomers, @p_osDate
    , @p_creationDate, @p_creationUserId, @p_closeUserId, @p_closeDate, @p_entityKeyId, @p_entityDescription
    , @p_entityAddress, @p_entityPostalCode, @p_entityCity, @p_entityState, @p_entityVat, @p_currencyId, @p_currencyRate
    , @p_discount, @p_discountValue, @p_roundValue, @p_totalIncome, @p_totalTaxes, @p_totalDiscounts, @p_total
    , @p_paymentType, @p_documentCopy, @p_deleted, @p_signatureHashPT, @p_signatureVersionPT,@p_signatureStampPT, @p_numDocCX, @p_subTotalReference, @p_docReference 
    , @p_documentTypeId, @p_IdShop, @p_dueDate, @p_loadPlaceDate, @p_unloadPlaceDate, @p_loadPlaceDescription, @p_unloadPlaceDescription, @p_carrierDescription, @p_obs, @p_numberPersons, @p_holdingTaxValue, @p_totalHoldingTaxes, @p_dueValue 
    , @p_atDocCodeId, @p_statusReason, @p_emissionReason, @p_numberCopies, @p_paymentModeId, @p_paymentDivisionDiscount, @p_totalServiceTax 
    , @p_guid, @p_hasTaxIncludedPrices, @p_discountPercent1, @p_discountPercent2, @p_discountPercent3, @p_lineDiscountAmount, @p_paidAmount, @p_advancementAmount, @p_totalNetamount, @p_totalTaxAmount, @p_entityAddressId, @p_entityCountry 
    , @p_extraDocReference, @p_cashierFlow, @p_invoiceType, @p_documentKeyId, @p_taxRegionId, @p_checkingAccountFlow, @p_publicRelationsId, @p_points, @p_clientVat, @p_checkSum );";

            // Declared outside the try so it can be returned after it; the catch always rethrows,
            // so the return is reached only after ExecuteCommand has assigned a value here.
            int rowsAffected;
            try
            {
                p[0] = new SqliteParameter("@p_id", DbType.Int32);
                p[0].Value = documentHeader.Id;

                // Placeholders in the statement are named, so each parameter's name must match one
                // of them, but array position need not follow column order: @p_totalCustomers sits
                // at index 31 while TotalCustomers is the seventh column.
                p[1] = new SqliteParameter("@p_terminal", DbType.Int32);
                p[1].Value = documentHeader.Terminal;

                p[2] = new SqliteParameter("@p_session", DbType.Int32);
                p[2].Value = documentHeader.Session;

                p[3] = new SqliteParameter("@p_shift", DbType.Int32);
                p[3].Value = documentHeader.Shift;

                p[4] = new SqliteParameter("@p_saleZoneAreaObjectId", DbType.Int32);
                p[4].Value = documentHeader.SaleZoneAreaObjectId;

                p[5] = new SqliteParameter("@p_serieId", DbType.Int32);
                p[5].Value = documentHeader.SerieId;

                p[6] = new SqliteParameter("@p_number", DbType.Int32);
                p[6].Value = documentHeader.Number;

                // OsDate, CreationDate and CloseDate are bound as DbType.DateTime, keeping the
                // time of day along with the date.
                p[7] = new SqliteParameter("@p_osDate", DbType.DateTime);
                p[7].Value = documentHeader.OsDate;

                p[8] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                p[8].Value = documentHeader.CreationDate;

                p[9] = new SqliteParameter("@p_creationUserId", DbType.Int32);
                p[9].Value = documentHeader.CreationUserId;

                p[10] = new SqliteParameter("@p_closeUserId", DbType.Int32);
                p[10].Value = documentHeader.CloseUserId;

                p[11] = new SqliteParameter("@p_closeDate", DbType.DateTime);
                p[11].Value = documentHeader.CloseDate;

                // Size is set on the entity text fields and on most of the early decimals, but not
                // on the string parameters added later, such as the signature fields, references
                // and observations.
                p[12] = new SqliteParameter("@p_entityKeyId", DbType.String);
                p[12].Value = documentHeader.EntityKeyId;
                p[12].Size = 25;

                p[13] = new SqliteParameter("@p_entityDescription", DbType.String);
                p[13].Value = documentHeader.EntityDescription;
                p[13].Size = 40;


                p[14] = new SqliteParameter("@p_entityAddress", DbType.String);
                p[14].Value = documentHeader.EntityAddress;
                p[14].Size = 200;

                p[15] = new SqliteParameter("@p_entityPostalCode", DbType.String);
                p[15].Value = documentHeader.EntityPostalCode;
                p[15].Size = 20;

                p[16] = new SqliteParameter("@p_entityCity", DbType.String);
                p[16].Value = documentHeader.EntityCity;
                p[16].Size = 20;

                p[17] = new SqliteParameter("@p_entityState", DbType.String);
                p[17].Value = documentHeader.EntityState;
                p[17].Size = 20;

                p[18] = new SqliteParameter("@p_entityVat", DbType.String);
                p[18].Value = documentHeader.EntityVat;
                p[18].Size = 30;

                p[19] = new SqliteParameter("@p_currencyId", DbType.Int32);
                p[19].Value = documentHeader.CurrencyId;

                p[20] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                p[20].Value = documentHeader.CurrencyRate;
                p[20].Size = 12;

                // Discount is bound as a string of size 20, while the amount next to it,
                // DiscountValue, is bound as a decimal.
                p[21] = new SqliteParameter("@p_discount", DbType.String);
                p[21].Value = documentHeader.Discount;
                p[21].Size = 20;

                p[22] = new SqliteParameter("@p_discountValue", DbType.Decimal);
                p[22].Value = documentHeader.DiscountValue;
                p[22].Size = 3;

                p[23] = new SqliteParameter("@p_roundValue", DbType.Decimal);
                p[23].Value = documentHeader.RoundValue;
                p[23].Size = 12;

                p[24] = new SqliteParameter("@p_totalIncome", DbType.Decimal);
                p[24].Value = documentHeader.TotalIncome;
                p[24].Size = 12;

                p[25] = new SqliteParameter("@p_totalTaxes", DbType.Decimal);
                p[25].Value = documentHeader.TotalTaxes;
                p[25].Size = 12;

                p[26] = new SqliteParameter("@p_totalDiscounts", DbType.Decimal);
                p[26].Value = documentHeader.TotalDiscounts;
                p[26].Size = 12;

                p[27] = new SqliteParameter("@p_total", DbType.Decimal);
                p[27].Value = documentHeader.Total;
                p[27].Size = 12;

                p[28] = new SqliteParameter("@p_paymentType", DbType.Int32);
                p[28].Value = documentHeader.PaymentType;

                // DocumentCopy and Deleted are bound as DbType.Boolean; HasTaxIncludedPrices
                // further down is bound the same way.
                p[29] = new SqliteParameter("@p_documentCopy", DbType.Boolean);
                p[29].Value = documentHeader.DocumentCopy;


                p[30] = new SqliteParameter("@p_deleted", DbType.Boolean);
                p[30].Value = documentHeader.Deleted;

                p[31] = new SqliteParameter("@p_totalCustomers", DbType.Int32);
                p[31].Value = documentHeader.TotalCustomers;

                // The signature hash and stamp are bound as strings and the signature version as
                // an integer, with no Size on any of them.
                p[32] = new SqliteParameter("@p_signatureHashPT", DbType.String);
                p[32].Value = documentHeader.SignatureHashPT;


                p[33] = new SqliteParameter("@p_signatureVersionPT", DbType.Int32);
                p[33].Value = documentHeader.SignatureVersionPT;

                p[34] = new SqliteParameter("@p_numDocCX", DbType.Int32);
                p[34].Value = documentHeader.NumDocCX;

                p[35] = new SqliteParameter("@p_signatureStampPT", DbType.String);
                p[35].Value = documentHeader.SignatureStampPT;

                p[36] = new SqliteParameter("@p_subTotalReference", DbType.String);
                p[36].Value = documentHeader.SubTotalReference;

                p[37] = new SqliteParameter("@p_docReference", DbType.String);
                p[37].Value = documentHeader.DocReference;

                p[38] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                p[38].Value = documentHeader.DocumentTypeId;

                p[39] = new SqliteParameter("@p_idShop", DbType.Int32);
                p[39].Value = documentHeader.IdShop;

                // DueDate, LoadPlaceDate and UnloadPlaceDate use DbType.Date, unlike the OsDate,
                // creation and close values above, which are bound as DbType.DateTime.
                p[40] = new SqliteParameter("@p_dueDate", DbType.Date);
                p[40].Value = documentHeader.DueDate;

                p[41] = new SqliteParameter("@p_loadPlaceDate", DbType.Date);
                p[41].Value = documentHeader.LoadPlaceDate;

                p[42] = new SqliteParameter("@p_unloadPlaceDate", DbType.Date);
                p[42].Value = documentHeader.UnloadPlaceDate;

                p[43] = new SqliteParameter("@p_loadPlaceDescription", DbType.String);
                p[43].Value = documentHeader.LoadPlaceDescription;

                p[44] = new SqliteParameter("@p_unloadPlaceDescription", DbType.String);
                p[44].Value = documentHeader.UnloadPlaceDescription;

                p[45] = new SqliteParameter("@p_carrierDescription", DbType.String);
                p[45].Value = documentHeader.CarrierDescription;

                p[46] = new SqliteParameter("@p_obs", DbType.String);
                p[46].Value = documentHeader.Obs;

                p[47] = new SqliteParameter("@p_numberPersons", DbType.Int32);
                p[47].Value = documentHeader.NumberPersons;

                // The holding tax, due value and later amount parameters are decimals with no Size
                // set, unlike the totals bound earlier with a size of 12.
                p[48] = new SqliteParameter("@p_holdingTaxValue", DbType.Decimal);
                p[48].Value = documentHeader.HoldingTaxValue;

                p[49] = new SqliteParameter("@p_totalHoldingTaxes", DbType.Decimal);
                p[49].Value = documentHeader.TotalHoldingTaxes;

                p[50] = new SqliteParameter("@p_dueValue", DbType.Decimal);
                p[50].Value = documentHeader.DueValue;

                // The three-argument constructor gives these three string parameters a size of 255
                // when they are created, instead of through the Size property afterwards.
                p[51] = new SqliteParameter("@p_atDocCodeId", DbType.String, 255);
                p[51].Value = documentHeader.ATDocCodeId;

                p[52] = new SqliteParameter("@p_statusReason", DbType.String, 255);
                p[52].Value = documentHeader.StatusReason;

                p[53] = new SqliteParameter("@p_emissionReason", DbType.String, 255);
                p[53].Value = documentHeader.EmissionReason;

                p[54] = new SqliteParameter("@p_numberCopies", DbType.Int32);
                p[54].Value = documentHeader.NumberCopies;

                p[55] = new SqliteParameter("@p_paymentModeId", DbType.Int32);
                p[55].Value = documentHeader.PaymentModeId;

                p[56] = new SqliteParameter("@p_paymentDivisionDiscount", DbType.Decimal);
                p[56].Value = documentHeader.PaymentDivisionDiscount;

                p[57] = new SqliteParameter("@p_totalServiceTax", DbType.Decimal);
                p[57].Value = documentHeader.TotalServiceTax;

                // The header's Guid value is bound with DbType.String.
                p[58] = new SqliteParameter("@p_guid", DbType.String);
                p[58].Value = documentHeader.Guid;

                p[59] = new SqliteParameter("@p_hasTaxIncludedPrices", DbType.Boolean);
                p[59].Value = documentHeader.HasTaxIncludedPrices;

                p[60] = new SqliteParameter("@p_discountPercent1", DbType.Decimal);
                p[60].Value = documentHeader.DiscountPercent1;

                p[61] = new SqliteParameter("@p_discountPercent2", DbType.Decimal);
                p[61].Value = documentHeader.DiscountPercent2;

                p[62] = new SqliteParameter("@p_discountPercent3", DbType.Decimal);
                p[62].Value = documentHeader.DiscountPercent3;

                p[63] = new SqliteParameter("@p_lineDiscountAmount", DbType.Decimal);
                p[63].Value = documentHeader.LineDiscountAmount;

                p[64] = new SqliteParameter("@p_paidAmount", DbType.Decimal);
                p[64].Value = documentHeader.PaidAmount;

                p[65] = new SqliteParameter("@p_advancementAmount", DbType.Decimal);
                p[65].Value = documentHeader.AdvancementAmount;

                p[66] = new SqliteParameter("@p_totalNetAmount", DbType.Decimal);
                p[66].Value = documentHeader.TotalNetAmount;

                p[67] = new SqliteParameter("@p_totalTaxAmount", DbType.Decimal);
                p[67].Value = documentHeader.TotalTaxAmount;

                p[68] = new SqliteParameter("@p_entityAddressId", DbType.Int32);
                p[68].Value = documentHeader.EntityAddressId;

                p[69] = new SqliteParameter("@p_entityCountry", DbType.String);
                p[69].Value = documentHeader.EntityCountry;

                p[70] = new SqliteParameter("@p_extraDocReference", DbType.String);
                p[70].Value = documentHeader.ExtraDocReference;

                p[71] = new SqliteParameter("@p_cashierFlow", DbType.Int32);
                p[71].Value = documentHeader.CashierFlow;

                p[72] = new SqliteParameter("@p_invoiceType", DbType.String);
                p[72].Value = documentHeader.InvoiceType;

                p[73] = new SqliteParameter("@p_documentKeyId", DbType.String);
                p[73].Value = documentHeader.DocumentKeyId;

                p[74] = new SqliteParameter("@p_taxRegionId", DbType.Int32);
                p[74].Value = documentHeader.TaxRegionId;

                p[75] = new SqliteParameter("@p_checkingAccountFlow", DbType.Int32);
                p[75].Value = documentHeader.CheckingAccountFlow;

                p[76] = new SqliteParameter("@p_publicRelationsId", DbType.Int32);
                p[76].Value = documentHeader.PublicRelationsId;

                // Points is bound as a decimal, so fractional point values can be passed through.
                p[77] = new SqliteParameter("@p_points", DbType.Decimal);
                p[77].Value = documentHeader.Points;

                p[78] = new SqliteParameter("@p_clientVat", DbType.String);
                p[78].Value = documentHeader.ClientVat;

                p[79] = new SqliteParameter("@p_checkSum", DbType.String);
                p[79].Value = documentHeader.CheckSum;

                // The comparison ignores case and uses the invariant culture, so any casing of
                // DocHeadersCanceled skips the payment details step and every other table name
                // takes it.
                if (!dataTable.Equals("DocHeadersCanceled", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Payment details are written before the header row is inserted. If this call
                    // throws, or the insert below throws, control goes to the catch, which runs
                    // the cleanup call with the whole header.
                    InsertInvoicePaymentDetailsHeadersList(documentHeader.InvoicePaymentDetailsList);
                }                

                // ExecuteCommand receives the statement and all 80 parameters, and its result is
                // passed back to the caller unchanged.
                rowsAffected = ExecuteCommand(SQL, p);
            }
            catch (Exception ex)
            {
                // Runs for any exception raised inside the try, including ones from building
                // parameters and from the payment details insert, and it also runs when the target
                // is DocHeadersCanceled and no payment details were written. If this call throws
                // in turn, the logging and the rethrow below are skipped.
                DeleteInvoiceDetailsHeadersList(documentHeader);
                // The exception is logged here and then rethrown, so the caller still has to deal
                // with it.
                Utils.Log.Write(ex);
                throw ex;
            }
            // Reached only when the insert completed without an exception.
            return rowsAffected;
        }
    }
}
