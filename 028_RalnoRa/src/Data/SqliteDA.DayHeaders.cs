/*
 * Loads the document headers created on the current session day from a caller-named header table,
 * turning each result row into a DocumentHeaderBE, and checks whether a document with a given
 * type, series and number is already stored. GetDayDocumentHeader takes the session date from the
 * XConfigBE it is given and keeps only headers whose document type has CashierFlow 1.
 * GetAllDayDocumentHeader looks the configuration up itself and can narrow the result to one
 * SaleZoneAreaObjectId. Both list readers map columns the same way and turn exceptions raised
 * inside their try blocks into a logged error and a null result. DocumentAlreadyExistsInDatabase
 * maps the table name to a header/body table pair and reports true whenever its lookup fails.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Returns the day's cashier-flow headers ordered by header Id, or null when the query
        /// yields no table or any step throws. The caller supplies the header table name and the
        /// configuration whose SessionDate picks the day; the name is placed into the SQL text as
        /// given, so it must be a real table with the columns read below.
        /// </summary>
        public List<DocumentHeaderBE> GetDayDocumentHeader(string tableName, XConfigBE xconfig)
        {

            // Everything from query to mapping runs inside this try, so one bad value in any row
            // discards the whole result and the method returns null rather than a partial list.
            try
            {
                // SQLite's date() drops the time part of CreationDate, so a header created at any
                // hour matches when its calendar day equals the session day written as yyyy-MM-dd.
                // Headers whose DocumentTypeId has no row in XConfigDocumentsTypes get NULL for
                // CashierFlow, fail the CashierFlow = 1 test and are left out. SELECT * also
                // brings the document type's columns into each result row.
                string sql = " SELECT *    FROM " + tableName + " AS DH  " +
                     " LEFT JOIN XConfigDocumentsTypes AS DocTypes  " +
                     "  ON DocTypes.Id = DH.DocumentTypeId   WHERE date( CreationDate ) = date('" + xconfig.SessionDate.ToString("yyyy-MM-dd") + "')  " +
                     "  AND  " +
                     "  DocTypes.CashierFlow = 1   ORDER BY DH.Id; ";

                // The query runs on Db.CurrentDatabase, not on this instance's own GetDataTable,
                // which the existence check further down uses.
                DataTable tempQuery = Db.CurrentDatabase.GetDataTable(sql);

                List<DocumentHeaderBE> mylist = new List<DocumentHeaderBE>();

                // A null table makes the method return null, while a table with no rows gives an
                // empty list, so callers see two different results for "nothing found".
                if (tempQuery != null)
                {
                    // Rows are mapped in the order the query returns them, which is ascending
                    // header Id.
                    for (int i = 0; i < tempQuery.Rows.Count; i++)
                    {
                        // A new object per row, so properties whose column is NULL keep the
                        // DocumentHeaderBE defaults.
                        DocumentHeaderBE documentHeaderBE = new DocumentHeaderBE();
                        DataRow rowFromTempQuery = tempQuery.Rows[i];
                        // Id is read without an IsNull check and converted straight from the cell
                        // value, so every row must carry an Id; a NULL there cannot be converted,
                        // and the catch then returns null for the whole call.
                        documentHeaderBE.Id = System.Convert.ToInt32(rowFromTempQuery["Id"]);

                        // Each optional column follows one pattern: skip it when NULL, otherwise
                        // convert its text form. An integer column holding "12" becomes 12, but
                        // text that does not parse as an integer throws FormatException, which
                        // ends the whole method with null.
                        if (!(rowFromTempQuery.IsNull("Terminal")))
                            documentHeaderBE.Terminal = Convert.ToInt32(rowFromTempQuery["Terminal"].ToString());

                        if (!(rowFromTempQuery.IsNull("Session")))
                            documentHeaderBE.Session = Convert.ToInt32(rowFromTempQuery["Session"].ToString());

                        if (!(rowFromTempQuery.IsNull("Shift")))
                            documentHeaderBE.Shift = Convert.ToInt32(rowFromTempQuery["Shift"].ToString());

                        if (!(rowFromTempQuery.IsNull("SaleZoneAreaObjectId")))
                            documentHeaderBE.SaleZoneAreaObjectId = Convert.ToInt32(rowFromTempQuery["SaleZoneAreaObjectId"].ToString());

                        if (!(rowFromTempQuery.IsNull("SerieId")))
                            documentHeaderBE.SerieId = Convert.ToInt32(rowFromTempQuery["SerieId"].ToString());

                        if (!(rowFromTempQuery.IsNull("Number")))
                            documentHeaderBE.Number = Convert.ToInt32(rowFromTempQuery["Number"].ToString());

                        // Convert.ToDateTime on the string form parses with the current culture's
                        // date rules, so the text stored in the column must be readable under that
                        // culture.
                        if (!(rowFromTempQuery.IsNull("OsDate")))
                            documentHeaderBE.OsDate = Convert.ToDateTime(rowFromTempQuery["OsDate"].ToString());

                        if (!(rowFromTempQuery.IsNull("CreationDate")))
                            documentHeaderBE.CreationDate = Convert.ToDateTime(rowFromTempQuery["CreationDate"].ToString());

                        if (!(rowFromTempQuery.IsNull("CreationUserId")))
                            documentHeaderBE.CreationUserId = Convert.ToInt32(rowFromTempQuery["CreationUserId"].ToString());

                        if (!(rowFromTempQuery.IsNull("CloseUserId")))
                            documentHeaderBE.CloseUserId = Convert.ToInt32(rowFromTempQuery["CloseUserId"].ToString());

                        if (!(rowFromTempQuery.IsNull("CloseDate")))
                            documentHeaderBE.CloseDate = Convert.ToDateTime(rowFromTempQuery["CloseDate"].ToString());

                        // Text columns are copied as their string form with no trimming or length
                        // check.
                        if (!(rowFromTempQuery.IsNull("EntityKeyId")))
                            documentHeaderBE.EntityKeyId = rowFromTempQuery["EntityKeyId"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityDescription")))
                            documentHeaderBE.EntityDescription = rowFromTempQuery["EntityDescription"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityAddress")))
                            documentHeaderBE.EntityAddress = rowFromTempQuery["EntityAddress"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityPostalCode")))
                            documentHeaderBE.EntityPostalCode = rowFromTempQuery["EntityPostalCode"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityCity")))
                            documentHeaderBE.EntityCity = rowFromTempQuery["EntityCity"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityState")))
                            documentHeaderBE.EntityState = rowFromTempQuery["EntityState"].ToString();

                        if (!(rowFromTempQuery.IsNull("EntityVat")))
                            documentHeaderBE.EntityVat = rowFromTempQuery["EntityVat"].ToString();

                        if (!(rowFromTempQuery.IsNull("CurrencyId")))
                            documentHeaderBE.CurrencyId = Convert.ToInt32(rowFromTempQuery["CurrencyId"].ToString());

                        // Decimal columns go through StringUtils.StringToDecimal on their text
                        // form instead of Convert, and every decimal read in this file uses that
                        // same helper.
                        if (!(rowFromTempQuery.IsNull("CurrencyRate")))
                            documentHeaderBE.CurrencyRate = StringUtils.StringToDecimal(rowFromTempQuery["CurrencyRate"].ToString());

                        // Discount is kept as text, while the discount amount and percentages
                        // below are decimals.
                        if (!(rowFromTempQuery.IsNull("Discount")))
                            documentHeaderBE.Discount = rowFromTempQuery["Discount"].ToString();

                        if (!(rowFromTempQuery.IsNull("DiscountValue")))
                            documentHeaderBE.DiscountValue = StringUtils.StringToDecimal(rowFromTempQuery["DiscountValue"].ToString());

                        if (!(rowFromTempQuery.IsNull("RoundValue")))
                            documentHeaderBE.RoundValue = StringUtils.StringToDecimal(rowFromTempQuery["RoundValue"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalIncome")))
                            documentHeaderBE.TotalIncome = StringUtils.StringToDecimal(rowFromTempQuery["TotalIncome"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalTaxes")))
                            documentHeaderBE.TotalTaxes = StringUtils.StringToDecimal(rowFromTempQuery["TotalTaxes"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalDiscounts")))
                            documentHeaderBE.TotalDiscounts = StringUtils.StringToDecimal(rowFromTempQuery["TotalDiscounts"].ToString());

                        if (!(rowFromTempQuery.IsNull("Total")))
                            documentHeaderBE.Total = StringUtils.StringToDecimal(rowFromTempQuery["Total"].ToString());

                        if (!(rowFromTempQuery.IsNull("PaymentType")))
                            documentHeaderBE.PaymentType = Convert.ToInt32(rowFromTempQuery["PaymentType"].ToString());

                        // Convert.ToBoolean on a string accepts only "True" or "False", ignoring
                        // case and surrounding spaces. A stored "1" or "0" therefore throws
                        // FormatException, and the catch then returns null for the whole list.
                        if (!(rowFromTempQuery.IsNull("DocumentCopy")))
                            documentHeaderBE.DocumentCopy = Convert.ToBoolean(rowFromTempQuery["DocumentCopy"].ToString());

                        if (!(rowFromTempQuery.IsNull("Deleted")))
                            documentHeaderBE.Deleted = Convert.ToBoolean(rowFromTempQuery["Deleted"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalCustomers")))
                            documentHeaderBE.TotalCustomers = Convert.ToInt32(rowFromTempQuery["TotalCustomers"].ToString());

                        if (!(rowFromTempQuery.IsNull("SignatureHashPT")))
                            documentHeaderBE.SignatureHashPT = rowFromTempQuery["SignatureHashPT"].ToString();

                        if (!(rowFromTempQuery.IsNull("SignatureVersionPT")))
                            documentHeaderBE.SignatureVersionPT = Convert.ToInt32(rowFromTempQuery["SignatureVersionPT"].ToString());

                        if (!(rowFromTempQuery.IsNull("SignatureStampPT")))
                            documentHeaderBE.SignatureStampPT = rowFromTempQuery["SignatureStampPT"].ToString();

                        if (!(rowFromTempQuery.IsNull("NumDocCX")))
                            documentHeaderBE.NumDocCX = Convert.ToInt32(rowFromTempQuery["NumDocCX"].ToString());

                        if (!(rowFromTempQuery.IsNull("SubTotalReference")))
                            documentHeaderBE.SubTotalReference = rowFromTempQuery["SubTotalReference"].ToString();

                        if (!(rowFromTempQuery.IsNull("DocReference")))
                            documentHeaderBE.DocReference = rowFromTempQuery["DocReference"].ToString();

                        if (!(rowFromTempQuery.IsNull("DocumentTypeId")))
                            documentHeaderBE.DocumentTypeId = Convert.ToInt32(rowFromTempQuery["DocumentTypeId"].ToString());

                        if (!(rowFromTempQuery.IsNull("Obs")))
                            documentHeaderBE.Obs = rowFromTempQuery["Obs"].ToString();

                        if (!(rowFromTempQuery.IsNull("IdShop")))
                            documentHeaderBE.IdShop = Convert.ToInt32(rowFromTempQuery["IdShop"].ToString());

                        if (!(rowFromTempQuery.IsNull("DueDate")))
                            documentHeaderBE.DueDate = Convert.ToDateTime(rowFromTempQuery["DueDate"].ToString());

                        if (!(rowFromTempQuery.IsNull("NumberPersons")))
                            documentHeaderBE.NumberPersons = Convert.ToInt32(rowFromTempQuery["NumberPersons"].ToString());

                        if (!(rowFromTempQuery.IsNull("HoldingTaxValue")))
                            documentHeaderBE.HoldingTaxValue = StringUtils.StringToDecimal(rowFromTempQuery["HoldingTaxValue"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalHoldingTaxes")))
                            documentHeaderBE.TotalHoldingTaxes = StringUtils.StringToDecimal(rowFromTempQuery["TotalHoldingTaxes"].ToString());

                        if (!(rowFromTempQuery.IsNull("DueValue")))
                            documentHeaderBE.DueValue = StringUtils.StringToDecimal(rowFromTempQuery["DueValue"].ToString());

                        if (!(rowFromTempQuery.IsNull("ATDocCodeId")))
                            documentHeaderBE.ATDocCodeId = rowFromTempQuery["ATDocCodeId"].ToString();

                        if (!(rowFromTempQuery.IsNull("StatusReason")))
                            documentHeaderBE.StatusReason = rowFromTempQuery["StatusReason"].ToString();

                        if (!(rowFromTempQuery.IsNull("EmissionReason")))
                            documentHeaderBE.EmissionReason = rowFromTempQuery["EmissionReason"].ToString();

                        // NumberCopies uses TryParse instead of Convert, so a NULL column and text
                        // that is not an integer both leave it at 0 rather than failing the whole
                        // call.
                        int numberCopies = 0;
                        if (!(rowFromTempQuery.IsNull("NumberCopies"))) int.TryParse(rowFromTempQuery["NumberCopies"].ToString(), out numberCopies);
                        documentHeaderBE.NumberCopies = numberCopies;

                        int paymentModeId = 0;
                        // PaymentModeId has no IsNull check: DBNull's string form is empty,
                        // TryParse fails on it and the value stays 0. A NULL, an empty string and
                        // a non-numeric value therefore all give 0.
                        int.TryParse(rowFromTempQuery["PaymentModeId"].ToString(), out paymentModeId);
                        documentHeaderBE.PaymentModeId = paymentModeId;

                        if (!(rowFromTempQuery.IsNull("PaymentDivisionDiscount")))
                            documentHeaderBE.PaymentDivisionDiscount = StringUtils.StringToDecimal(rowFromTempQuery["PaymentDivisionDiscount"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalServiceTax")))
                            documentHeaderBE.TotalServiceTax = StringUtils.StringToDecimal(rowFromTempQuery["TotalServiceTax"].ToString());

                        // The empty-string test is needed because new Guid("") throws. Non-empty
                        // text that is not a valid GUID still throws FormatException and ends the
                        // call with null.
                        if (!(rowFromTempQuery.IsNull("Guid")) && !String.IsNullOrEmpty(rowFromTempQuery["Guid"].ToString()))
                            documentHeaderBE.Guid = new Guid(rowFromTempQuery["Guid"].ToString());

                        if (!(rowFromTempQuery.IsNull("HasTaxIncludedPrices")))
                            documentHeaderBE.HasTaxIncludedPrices = Convert.ToBoolean(rowFromTempQuery["HasTaxIncludedPrices"].ToString());

                        if (!(rowFromTempQuery.IsNull("DiscountPercent1")))
                            documentHeaderBE.DiscountPercent1 = StringUtils.StringToDecimal(rowFromTempQuery["DiscountPercent1"].ToString());

                        if (!(rowFromTempQuery.IsNull("DiscountPercent2")))
                            documentHeaderBE.DiscountPercent2 = StringUtils.StringToDecimal(rowFromTempQuery["DiscountPercent2"].ToString());

                        if (!(rowFromTempQuery.IsNull("DiscountPercent3")))
                            documentHeaderBE.DiscountPercent3 = StringUtils.StringToDecimal(rowFromTempQuery["DiscountPercent3"].ToString());

                        if (!(rowFromTempQuery.IsNull("LineDiscountAmount")))
                            documentHeaderBE.LineDiscountAmount = StringUtils.StringToDecimal(rowFromTempQuery["LineDiscountAmount"].ToString());

                        if (!(rowFromTempQuery.IsNull("PaidAmount")))
                            documentHeaderBE.PaidAmount = StringUtils.StringToDecimal(rowFromTempQuery["PaidAmount"].ToString());

                        if (!(rowFromTempQuery.IsNull("AdvancementAmount")))
                            documentHeaderBE.AdvancementAmount = StringUtils.StringToDecimal(rowFromTempQuery["AdvancementAmount"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalNetAmount")))
                            documentHeaderBE.TotalNetAmount = StringUtils.StringToDecimal(rowFromTempQuery["TotalNetAmount"].ToString());

                        if (!(rowFromTempQuery.IsNull("TotalTaxAmount")))
                            documentHeaderBE.TotalTaxAmount = StringUtils.StringToDecimal(rowFromTempQuery["TotalTaxAmount"].ToString());

                        if (!(rowFromTempQuery.IsNull("EntityAddressId")))
                            documentHeaderBE.EntityAddressId = Convert.ToInt32(rowFromTempQuery["EntityAddressId"].ToString());

                        if (!(rowFromTempQuery.IsNull("EntityCountry")))
                            documentHeaderBE.EntityCountry = rowFromTempQuery["EntityCountry"].ToString();

                        if (!(rowFromTempQuery.IsNull("ExtraDocReference")))
                            documentHeaderBE.ExtraDocReference = rowFromTempQuery["ExtraDocReference"].ToString();

                        if (!(rowFromTempQuery.IsNull("CashierFlow")))
                            documentHeaderBE.CashierFlow = Convert.ToInt32(rowFromTempQuery["CashierFlow"].ToString());

                        if (!(rowFromTempQuery.IsNull("DocumentKeyId")))
                            documentHeaderBE.DocumentKeyId = rowFromTempQuery["DocumentKeyId"].ToString();

                        if (!(rowFromTempQuery.IsNull("InvoiceType")))
                            documentHeaderBE.InvoiceType = rowFromTempQuery["InvoiceType"].ToString();

                        // TaxRegionId is the only column that gets an explicit fallback: a NULL
                        // stores 1 instead of leaving the property's default.
                        if (!(rowFromTempQuery.IsNull("TaxRegionId")))
                            documentHeaderBE.TaxRegionId = Convert.ToInt32(rowFromTempQuery["TaxRegionId"].ToString());
                        else
                            documentHeaderBE.TaxRegionId = 1;

                        if (!(rowFromTempQuery.IsNull("CheckingAccountFlow")))
                            documentHeaderBE.CheckingAccountFlow = Convert.ToInt32(rowFromTempQuery["CheckingAccountFlow"].ToString());

                        if (!(rowFromTempQuery.IsNull("PublicRelationsId")))
                            documentHeaderBE.PublicRelationsId = Convert.ToInt32(rowFromTempQuery["PublicRelationsId"].ToString());

                        if (!(rowFromTempQuery.IsNull("Points")))
                            documentHeaderBE.Points = StringUtils.StringToDecimal(rowFromTempQuery["Points"].ToString());

                        if (!(rowFromTempQuery.IsNull("ClientVat")))
                            documentHeaderBE.ClientVat = rowFromTempQuery["ClientVat"].ToString();

                        if (!(rowFromTempQuery.IsNull("CheckSum")))
                            documentHeaderBE.CheckSum = rowFromTempQuery["CheckSum"].ToString();

                        // The object is added only after every column is read, so a conversion
                        // error never leaves a half-filled header in the list.
                        mylist.Add(documentHeaderBE);

                    }
                    // Returned even when empty; a null result means either no table from the query
                    // or an exception.
                    return mylist;
                }

                return null;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers cannot tell a failure from a
                // query that produced no table; both give null.
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns every header created on the session day, of any document type, newest number
        /// first. A boardNumber of 0 means all sale zone areas; any other value keeps only headers
        /// whose SaleZoneAreaObjectId equals it. The session date comes from the configuration
        /// stored under IniFile.ConfigID, not from a caller-supplied object.
        /// </summary>
        public List<DocumentHeaderBE> GetAllDayDocumentHeader(string tableName, int boardNumber)
        {
            try
            {
                // A new provider per call; its Get result supplies the SessionDate placed into the
                // WHERE clause below.
                XConfigProvider xconfigService = new XConfigProvider();
                DataTable data;
                // The two queries differ only in the extra SaleZoneAreaObjectId filter. Because
                // every row shares the same creation day, the date part of the ORDER BY does not
                // change the order, and rows come back by Number descending: numbers 3, 7 and 5
                // arrive as 7, 5, 3.
                if (boardNumber == 0)
                    data = Db.CurrentDatabase.GetDataTable("SELECT * FROM " + tableName + " WHERE (date(CreationDate) = '" + xconfigService.Get(IniFile.ConfigID).SessionDate.ToString("yyyy-MM-dd") + "') ORDER BY date(CreationDate) DESC, Number DESC;");
                else
                    data = Db.CurrentDatabase.GetDataTable("SELECT * FROM " + tableName + " WHERE (date(CreationDate) = '" + xconfigService.Get(IniFile.ConfigID).SessionDate.ToString("yyyy-MM-dd") + "') and SaleZoneAreaObjectId = " + boardNumber + " ORDER BY date(CreationDate) DESC, Number DESC;");

                // An empty table gives an empty list, and null is returned only from the catch.
                List<DocumentHeaderBE> myList = new List<DocumentHeaderBE>();

                // Rows are mapped in the descending Number order set by the query.
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (data != null)
                    {
                        //preenche objecto para return
                        DataRow rowFromData = data.Rows[i];
                        DocumentHeaderBE documentHeaderBE = new DocumentHeaderBE();

                        // Unlike GetDayDocumentHeader, Id is IsNull-checked here and converted
                        // through its string form. A NULL Id leaves the property at its default
                        // instead of ending the call.
                        if (!(rowFromData.IsNull("Id")))
                            documentHeaderBE.Id = System.Convert.ToInt32(rowFromData["Id"].ToString());

                        // From here on the column list, the conversions and the fallbacks match
                        // GetDayDocumentHeader one for one, so a column added to or removed from
                        // the table has to be handled in both methods.
                        if (!(rowFromData.IsNull("Terminal")))
                            documentHeaderBE.Terminal = Convert.ToInt32(rowFromData["Terminal"].ToString());

                        if (!(rowFromData.IsNull("Session")))
                            documentHeaderBE.Session = Convert.ToInt32(rowFromData["Session"].ToString());

                        if (!(rowFromData.IsNull("Shift")))
                            documentHeaderBE.Shift = Convert.ToInt32(rowFromData["Shift"].ToString());

                        if (!(rowFromData.IsNull("SaleZoneAreaObjectId")))
                            documentHeaderBE.SaleZoneAreaObjectId = Convert.ToInt32(rowFromData["SaleZoneAreaObjectId"].ToString());

                        if (!(rowFromData.IsNull("SerieId")))
                            documentHeaderBE.SerieId = Convert.ToInt32(rowFromData["SerieId"].ToString());

                        if (!(rowFromData.IsNull("Number")))
                            documentHeaderBE.Number = Convert.ToInt32(rowFromData["Number"].ToString());

                        // Dates use the same current-culture parsing as the other reader; a
                        // mismatch throws and the whole call returns null.
                        if (!(rowFromData.IsNull("OsDate")))
                            documentHeaderBE.OsDate = Convert.ToDateTime(rowFromData["OsDate"].ToString());

                        if (!(rowFromData.IsNull("CreationDate")))
                            documentHeaderBE.CreationDate = Convert.ToDateTime(rowFromData["CreationDate"].ToString());

                        if (!(rowFromData.IsNull("CreationUserId")))
                            documentHeaderBE.CreationUserId = Convert.ToInt32(rowFromData["CreationUserId"].ToString());

                        if (!(rowFromData.IsNull("CloseUserId")))
                            documentHeaderBE.CloseUserId = Convert.ToInt32(rowFromData["CloseUserId"].ToString());

                        if (!(rowFromData.IsNull("CloseDate")))
                            documentHeaderBE.CloseDate = Convert.ToDateTime(rowFromData["CloseDate"].ToString());

                        if (!(rowFromData.IsNull("EntityKeyId")))
                            documentHeaderBE.EntityKeyId = rowFromData["EntityKeyId"].ToString();

                        if (!(rowFromData.IsNull("EntityDescription")))
                            documentHeaderBE.EntityDescription = rowFromData["EntityDescription"].ToString();

                        if (!(rowFromData.IsNull("EntityAddress")))
                            documentHeaderBE.EntityAddress = rowFromData["EntityAddress"].ToString();

                        if (!(rowFromData.IsNull("EntityPostalCode")))
                            documentHeaderBE.EntityPostalCode = rowFromData["EntityPostalCode"].ToString();

                        if (!(rowFromData.IsNull("EntityCity")))
                            documentHeaderBE.EntityCity = rowFromData["EntityCity"].ToString();

                        if (!(rowFromData.IsNull("EntityState")))
                            documentHeaderBE.EntityState = rowFromData["EntityState"].ToString();

                        if (!(rowFromData.IsNull("EntityVat")))
                            documentHeaderBE.EntityVat = rowFromData["EntityVat"].ToString();

                        if (!(rowFromData.IsNull("CurrencyId")))
                            documentHeaderBE.CurrencyId = Convert.ToInt32(rowFromData["CurrencyId"].ToString());

                        if (!(rowFromData.IsNull("CurrencyRate")))
                            documentHeaderBE.CurrencyRate = StringUtils.StringToDecimal(rowFromData["CurrencyRate"].ToString());

                        if (!(rowFromData.IsNull("Discount")))
                            documentHeaderBE.Discount = rowFromData["Discount"].ToString();

                        if (!(rowFromData.IsNull("DiscountValue")))
                            documentHeaderBE.DiscountValue = StringUtils.StringToDecimal(rowFromData["DiscountValue"].ToString());

                        if (!(rowFromData.IsNull("RoundValue")))
                            documentHeaderBE.RoundValue = StringUtils.StringToDecimal(rowFromData["RoundValue"].ToString());

                        if (!(rowFromData.IsNull("TotalIncome")))
                            documentHeaderBE.TotalIncome = StringUtils.StringToDecimal(rowFromData["TotalIncome"].ToString());

                        if (!(rowFromData.IsNull("TotalTaxes")))
                            documentHeaderBE.TotalTaxes = StringUtils.StringToDecimal(rowFromData["TotalTaxes"].ToString());

                        if (!(rowFromData.IsNull("TotalDiscounts")))
                            documentHeaderBE.TotalDiscounts = StringUtils.StringToDecimal(rowFromData["TotalDiscounts"].ToString());

                        if (!(rowFromData.IsNull("Total")))
                            documentHeaderBE.Total = StringUtils.StringToDecimal(rowFromData["Total"].ToString());

                        if (!(rowFromData.IsNull("PaymentType")))
                            documentHeaderBE.PaymentType = Convert.ToInt32(rowFromData["PaymentType"].ToString());

                        // Boolean columns here also need "True" or "False" text; any other stored
                        // form throws FormatException and the catch returns null.
                        if (!(rowFromData.IsNull("DocumentCopy")))
                            documentHeaderBE.DocumentCopy = Convert.ToBoolean(rowFromData["DocumentCopy"].ToString());

                        if (!(rowFromData.IsNull("Deleted")))
                            documentHeaderBE.Deleted = Convert.ToBoolean(rowFromData["Deleted"].ToString());

                        if (!(rowFromData.IsNull("TotalCustomers")))
                            documentHeaderBE.TotalCustomers = Convert.ToInt32(rowFromData["TotalCustomers"].ToString());

                        if (!(rowFromData.IsNull("SignatureHashPT")))
                            documentHeaderBE.SignatureHashPT = rowFromData["SignatureHashPT"].ToString();

                        if (!(rowFromData.IsNull("SignatureVersionPT")))
                            documentHeaderBE.SignatureVersionPT = Convert.ToInt32(rowFromData["SignatureVersionPT"].ToString());

                        if (!(rowFromData.IsNull("SignatureStampPT")))
                            documentHeaderBE.SignatureStampPT = rowFromData["SignatureStampPT"].ToString();

                        if (!(rowFromData.IsNull("NumDocCX")))
                            documentHeaderBE.NumDocCX = Convert.ToInt32(rowFromData["NumDocCX"].ToString());

                        if (!(rowFromData.IsNull("SubTotalReference")))
                            documentHeaderBE.SubTotalReference = rowFromData["SubTotalReference"].ToString();

                        if (!(rowFromData.IsNull("DocReference")))
                            documentHeaderBE.DocReference = rowFromData["DocReference"].ToString();

                        if (!(rowFromData.IsNull("DocumentTypeId")))
                            documentHeaderBE.DocumentTypeId = Convert.ToInt32(rowFromData["DocumentTypeId"].ToString());

                        if (!(rowFromData.IsNull("Obs")))
                            documentHeaderBE.Obs = rowFromData["Obs"].ToString();

                        if (!(rowFromData.IsNull("IdShop")))
                            documentHeaderBE.IdShop = Convert.ToInt32(rowFromData["IdShop"].ToString());

                        if (!(rowFromData.IsNull("DueDate")))
                            documentHeaderBE.DueDate = Convert.ToDateTime(rowFromData["DueDate"].ToString());

                        if (!(rowFromData.IsNull("NumberPersons")))
                            documentHeaderBE.NumberPersons = Convert.ToInt32(rowFromData["NumberPersons"].ToString());

                        if (!(rowFromData.IsNull("HoldingTaxValue")))
                            documentHeaderBE.HoldingTaxValue = StringUtils.StringToDecimal(rowFromData["HoldingTaxValue"].ToString());

                        if (!(rowFromData.IsNull("TotalHoldingTaxes")))
                            documentHeaderBE.TotalHoldingTaxes = StringUtils.StringToDecimal(rowFromData["TotalHoldingTaxes"].ToString());

                        if (!(rowFromData.IsNull("DueValue")))
                            documentHeaderBE.DueValue = StringUtils.StringToDecimal(rowFromData["DueValue"].ToString());

                        if (!(rowFromData.IsNull("ATDocCodeId")))
                            documentHeaderBE.ATDocCodeId = rowFromData["ATDocCodeId"].ToString();

                        if (!(rowFromData.IsNull("StatusReason")))
                            documentHeaderBE.StatusReason = rowFromData["StatusReason"].ToString();

                        if (!(rowFromData.IsNull("EmissionReason")))
                            documentHeaderBE.EmissionReason = rowFromData["EmissionReason"].ToString();

                        // A NULL or unparsable copy count becomes 0 rather than an error.
                        int numberCopies = 0;
                        if (!(rowFromData.IsNull("NumberCopies"))) int.TryParse(rowFromData["NumberCopies"].ToString(), out numberCopies);
                        documentHeaderBE.NumberCopies = numberCopies;

                        int paymentModeId = 0;
                        // As in the other reader, a NULL PaymentModeId becomes an empty string,
                        // fails TryParse and leaves 0.
                        int.TryParse(rowFromData["PaymentModeId"].ToString(), out paymentModeId);
                        documentHeaderBE.PaymentModeId = paymentModeId;

                        if (!(rowFromData.IsNull("PaymentDivisionDiscount")))
                            documentHeaderBE.PaymentDivisionDiscount = StringUtils.StringToDecimal(rowFromData["PaymentDivisionDiscount"].ToString());

                        if (!(rowFromData.IsNull("TotalServiceTax")))
                            documentHeaderBE.TotalServiceTax = StringUtils.StringToDecimal(rowFromData["TotalServiceTax"].ToString());

                        // Null and empty text are both skipped, which avoids the exception new
                        // Guid would throw on an empty string.
                        if (!(rowFromData.IsNull("Guid")) && !String.IsNullOrEmpty(rowFromData["Guid"].ToString()))
                            documentHeaderBE.Guid = new Guid(rowFromData["Guid"].ToString());

                        if (!(rowFromData.IsNull("HasTaxIncludedPrices")))
                            documentHeaderBE.HasTaxIncludedPrices = Convert.ToBoolean(rowFromData["HasTaxIncludedPrices"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent1")))
                            documentHeaderBE.DiscountPercent1 = StringUtils.StringToDecimal(rowFromData["DiscountPercent1"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent2")))
                            documentHeaderBE.DiscountPercent2 = StringUtils.StringToDecimal(rowFromData["DiscountPercent2"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent3")))
                            documentHeaderBE.DiscountPercent3 = StringUtils.StringToDecimal(rowFromData["DiscountPercent3"].ToString());

                        if (!(rowFromData.IsNull("LineDiscountAmount")))
                            documentHeaderBE.LineDiscountAmount = StringUtils.StringToDecimal(rowFromData["LineDiscountAmount"].ToString());

                        if (!(rowFromData.IsNull("PaidAmount")))
                            documentHeaderBE.PaidAmount = StringUtils.StringToDecimal(rowFromData["PaidAmount"].ToString());

                        if (!(rowFromData.IsNull("AdvancementAmount")))
                            documentHeaderBE.AdvancementAmount = StringUtils.StringToDecimal(rowFromData["AdvancementAmount"].ToString());

                        if (!(rowFromData.IsNull("TotalNetAmount")))
                            documentHeaderBE.TotalNetAmount = StringUtils.StringToDecimal(rowFromData["TotalNetAmount"].ToString());

                        if (!(rowFromData.IsNull("TotalTaxAmount")))
                            documentHeaderBE.TotalTaxAmount = StringUtils.StringToDecimal(rowFromData["TotalTaxAmount"].ToString());

                        if (!(rowFromData.IsNull("EntityAddressId")))
                            documentHeaderBE.EntityAddressId = Convert.ToInt32(rowFromData["EntityAddressId"].ToString());

                        if (!(rowFromData.IsNull("EntityCountry")))
                            documentHeaderBE.EntityCountry = rowFromData["EntityCountry"].ToString();

                        if (!(rowFromData.IsNull("ExtraDocReference")))
                            documentHeaderBE.ExtraDocReference = rowFromData["ExtraDocReference"].ToString();

                        if (!(rowFromData.IsNull("CashierFlow")))
                            documentHeaderBE.CashierFlow = Convert.ToInt32(rowFromData["CashierFlow"].ToString());

                        if (!(rowFromData.IsNull("DocumentKeyId")))
                            documentHeaderBE.DocumentKeyId = rowFromData["DocumentKeyId"].ToString();

                        if (!(rowFromData.IsNull("InvoiceType")))
                            documentHeaderBE.InvoiceType = rowFromData["InvoiceType"].ToString();

                        // A NULL tax region falls back to 1, the same as in GetDayDocumentHeader.
                        if (!(rowFromData.IsNull("TaxRegionId")))
                            documentHeaderBE.TaxRegionId = Convert.ToInt32(rowFromData["TaxRegionId"].ToString());
                        else
                            documentHeaderBE.TaxRegionId = 1;

                        if (!(rowFromData.IsNull("CheckingAccountFlow")))
                            documentHeaderBE.CheckingAccountFlow = Convert.ToInt32(rowFromData["CheckingAccountFlow"].ToString());

                        if (!(rowFromData.IsNull("PublicRelationsId")))
                            documentHeaderBE.PublicRelationsId = Convert.ToInt32(rowFromData["PublicRelationsId"].ToString());

                        if (!(rowFromData.IsNull("Points")))
                            documentHeaderBE.Points = StringUtils.StringToDecimal(rowFromData["Points"].ToString());

                        if (!(rowFromData.IsNull("ClientVat")))
                            documentHeaderBE.ClientVat = rowFromData["ClientVat"].ToString();

                        if (!(rowFromData.IsNull("CheckSum")))
                            documentHeaderBE.CheckSum = rowFromData["CheckSum"].ToString();

                        // Added only after all columns are read.
                        myList.Add(documentHeaderBE);

                    }
                }

                // A list is returned even when no header matches the day or board.
                return myList;
            }
            catch (Exception ex)
            {
                // A conversion error in any row, or a failure reading the configuration, ends up
                // here: it is logged and the caller receives null.
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true when a header or body row with the same number, document type and series
        /// exists in the table pair chosen from tableName. The name is compared case-insensitively,
        /// and any name not listed below, including DocumentsHeaders itself, uses the
        /// DocumentsHeaders/DocumentsBodys pair. A lookup that returns no table, or that throws,
        /// also yields true.
        /// </summary>
        public bool DocumentAlreadyExistsInDatabase(int documentTypeId, int serieId, int number, string tableName)
        {           
            // Default pair, used whenever none of the name checks below matches.
            string headers = "DocumentsHeaders";
            string bodys = "DocumentsBodys";

            // ToUpper makes the match case-insensitive: "docheadersmanual" becomes
            // DOCHEADERSMANUAL and selects DocHeadersManual with DocBodysManual.
            if (tableName.ToUpper() == "DOCHEADERSMANUAL") { headers = "DocHeadersManual"; bodys = "DocBodysManual"; } 
            if (tableName.ToUpper() == "DOCHEADERSCANCELED") { headers = "DocHeadersCanceled"; bodys = "DocBodysCanceled"; }
            if (tableName.ToUpper() == "DOCUMENTSHEADERSSUB") { headers = "DocumentsHeadersSub"; bodys = "DocumentsBodysSub"; }
            // For receipts the method returns false at once without querying, so a receipt is
            // never reported as already stored.
            if (tableName.ToUpper() == "RECEIPTSHEADERS") { return false; }

            // The parameter array holds exactly the three named values the SQL uses; the order of
            // its entries does not matter because each is bound by name.
            DataTable data; 
            SqliteParameter[] parameters = new SqliteParameter[3];
            // The headers and bodies are searched separately and the results combined with a
            // union, so a match in either table is enough, even when the other table is empty.
            String sql = " select  distinct 1  from " + headers + "   where  <<TABLEHEADERS>>.Number = @p_number and  <<TABLEHEADERS>>.DocumentTypeid = @p_documentTypeId and  <<TABLEHEADERS>>.SerieId = @p_serieId  union  select  1  from " + bodys + "   where  <<TABLEBODYS>>.Number = @p_number and  <<TABLEBODYS>>.DocumentTypeid = @p_documentTypeId and  <<TABLEBODYS>>.SerieId = @p_serieId ; ";

            // The placeholders become the same table names used in the FROM clauses, so each
            // column reference is qualified by its own table. Those names always come from the
            // fixed literals above, never from tableName itself.
            sql = sql.Replace("<<TABLEHEADERS>>", headers);
            sql = sql.Replace("<<TABLEBODYS>>", bodys);

            // Only the search values are bound as parameters; table names cannot be parameters and
            // are placed into the text above instead.
            parameters[0] = new SqliteParameter("@p_documentTypeId", documentTypeId);
            parameters[1] = new SqliteParameter("@p_serieId", serieId);            
            parameters[2] = new SqliteParameter("@p_number", number);
            
            try
            {
                // Runs through this instance's own GetDataTable overload, the only query in this
                // file that binds values instead of writing them into the SQL text.
                data = this.GetDataTable(sql, parameters); 

                // A null table is handled the same way as a found document.
                if (data != null)
                {
                    // UNION without ALL drops duplicate rows, and both halves select the constant
                    // 1, so the result has either zero rows or exactly one. A document found in
                    // both tables, or several times in one, still gives one row.
                    if (data.Rows.Count > 0)
                    {
                        //documento não é novo... ja foi guardado na base de dados
                        return true;
                    }
                    else
                    {
                        //documento é novo... é devolvido false pois não foi encontrado
                        return false; 
                    }
                }
                else
                    return true; //aconteceu algo inesperado

            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as true, so a failed check gives the same
                // answer as a duplicate.
                Log.Write(ex);
                return true;
            }
        }

    }
}
