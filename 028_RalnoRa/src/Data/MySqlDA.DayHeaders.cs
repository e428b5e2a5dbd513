/*
 * Turns rows of a document-header table into DocumentHeaderBE objects. GetFromDataRow maps one
 * DataRow that the caller supplies. GetDayDocumentHeader builds its own query, which selects the
 * headers created on the session day whose document type has CashierFlow 1. It runs the query
 * through Db.CurrentDatabase.GetDataTable and maps each row with its own inline copy of the same
 * column mapping. Every column is read by name, so the result set must contain all of them. The
 * public method reports any failure by logging it and returning null, and returns an empty list
 * when no rows match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

        #region "Métodos internos"

        /// <summary>
        /// Reads every known column of one row and copies it onto a new header object. The
        /// DataRow.IsNull(string) checks throw ArgumentException if the row's table lacks a column.
        /// Nothing here catches that, or a conversion error, so they reach the caller. A column
        /// that holds DBNull leaves its property at whatever DocumentHeaderBE gives it by default.
        /// </summary>
        internal static DocumentHeaderBE GetFromDataRow(DataRow dr)
        {

            // Each assignment below is guarded on its own, so one null column never stops the rest
            // of the row from being mapped.
            DocumentHeaderBE bD = new DocumentHeaderBE();

            // Integer columns go through ToString and Convert.ToInt32(string). A value of 42
            // becomes "42" and then 42. Text that is not a whole number throws FormatException
            // instead of falling back to a default.
            if (!dr.IsNull("Id"))
                bD.Id = Convert.ToInt32(dr["Id"].ToString());

            if (!dr.IsNull("Terminal"))
                bD.Terminal = Convert.ToInt32(dr["Terminal"].ToString());

            if (!dr.IsNull("Session"))
                bD.Session = Convert.ToInt32(dr["Session"].ToString());

            if (!dr.IsNull("Shift"))
                bD.Shift = Convert.ToInt32(dr["Shift"].ToString());

            if (!dr.IsNull("SaleZoneAreaObjectId"))
                bD.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());

            if (!dr.IsNull("SerieId"))
                bD.SerieId = Convert.ToInt32(dr["SerieId"].ToString());

            if (!dr.IsNull("Number"))
                bD.Number = Convert.ToInt32(dr["Number"].ToString());

            // The DateTime is printed with the current culture and parsed back with it. The
            // calendar value survives, but the default format has no fractional seconds, so
            // 10:15:30.250 comes back as 10:15:30.
            if (!dr.IsNull("OsDate"))
                bD.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());

            if (!dr.IsNull("CreationDate"))
                bD.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());

            if (!dr.IsNull("CreationUserId"))
                bD.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());

            if (!dr.IsNull("CloseUserId"))
                bD.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());

            if (!dr.IsNull("CloseDate"))
                bD.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());

            // Text columns are copied as their string form with no trimming. An empty string in
            // the database stays an empty string and is not turned into null.
            if (!dr.IsNull("EntityKeyId"))
                bD.EntityKeyId = dr["EntityKeyId"].ToString();

            if (!dr.IsNull("EntityDescription"))
                bD.EntityDescription = dr["EntityDescription"].ToString();

            if (!dr.IsNull("EntityAddress"))
                bD.EntityAddress = dr["EntityAddress"].ToString();

            if (!dr.IsNull("EntityPostalCode"))
                bD.EntityPostalCode = dr["EntityPostalCode"].ToString();

            if (!dr.IsNull("EntityCity"))
                bD.EntityCity = dr["EntityCity"].ToString();

            if (!dr.IsNull("EntityState"))
                bD.EntityState = dr["EntityState"].ToString();

            if (!dr.IsNull("EntityVat"))
                bD.EntityVat = dr["EntityVat"].ToString();

            if (!dr.IsNull("CurrencyId"))
                bD.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());

            // Decimal columns are parsed by StringUtils.StringToDecimal rather than Convert. How
            // odd or badly formed text is handled is up to that helper.
            if (!dr.IsNull("CurrencyRate"))
                bD.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());

            // Discount is kept as raw text, while DiscountValue beside it is parsed to a decimal.
            // Code that needs a number from Discount must parse it itself.
            if (!dr.IsNull("Discount"))
                bD.Discount = dr["Discount"].ToString();

            if (!dr.IsNull("DiscountValue"))
                bD.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());

            if (!dr.IsNull("RoundValue"))
                bD.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());

            if (!dr.IsNull("TotalIncome"))
                bD.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());

            if (!dr.IsNull("TotalTaxes"))
                bD.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());

            if (!dr.IsNull("TotalDiscounts"))
                bD.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString());

            if (!dr.IsNull("Total"))
                bD.Total = StringUtils.StringToDecimal(dr["Total"].ToString());

            if (!dr.IsNull("PaymentType"))
                bD.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());


            // Boolean columns pass the raw cell object, not its string, to DbUtil.GetBoolean. That
            // helper alone decides how the stored value (for example 0/1 or true/false) maps to a
            // bool.
            if (!dr.IsNull("DocumentCopy"))
                bD.DocumentCopy = DbUtil.GetBoolean(dr["DocumentCopy"]);


            if (!dr.IsNull("Deleted"))
                bD.Deleted = DbUtil.GetBoolean(dr["Deleted"]);

            if (!dr.IsNull("TotalCustomers"))
                bD.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());

            if (!dr.IsNull("SignatureHashPT"))
                bD.SignatureHashPT = dr["SignatureHashPT"].ToString();

            if (!dr.IsNull("SignatureVersionPT"))
                bD.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());

            if (!dr.IsNull("SignatureStampPT"))
                bD.SignatureStampPT = dr["SignatureStampPT"].ToString();

            if (!dr.IsNull("NumDocCX"))
                bD.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());

            if (!dr.IsNull("SubTotalReference"))
                bD.SubTotalReference = dr["SubTotalReference"].ToString();

            if (!dr.IsNull("DocReference"))
                bD.DocReference = dr["DocReference"].ToString();

            if (!dr.IsNull("DocumentTypeId"))
                bD.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());

            if (!dr.IsNull("Obs"))
                bD.Obs = dr["Obs"].ToString();

            if (!dr.IsNull("IdShop"))
                bD.IdShop = Convert.ToInt32(dr["IdShop"].ToString());

            if (!dr.IsNull("DueDate"))
                bD.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());

            if (!dr.IsNull("NumberPersons"))
                bD.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());

            if (!dr.IsNull("HoldingTaxValue"))
                bD.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());

            if (!dr.IsNull("TotalHoldingTaxes"))
                bD.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());

            if (!dr.IsNull("DueValue"))
                bD.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());

            if (!dr.IsNull("ATDocCodeId"))
                bD.ATDocCodeId = dr["ATDocCodeId"].ToString();


            if (!dr.IsNull("StatusReason"))
                bD.StatusReason = dr["StatusReason"].ToString();

            if (!dr.IsNull("EmissionReason"))
                bD.EmissionReason = dr["EmissionReason"].ToString();

            // NumberCopies is the one integer column here parsed with TryParse. A null cell or
            // non-numeric text such as "abc" leaves aux at 0 rather than throwing, and "3" gives
            // 3.
            int aux = 0;
            if (!dr.IsNull("NumberCopies"))
                Int32.TryParse(dr["NumberCopies"].ToString(), out aux);
            // Assigned outside the if, so NumberCopies is always written, with 0 as the fallback.
            bD.NumberCopies = aux;

            // This method guards PaymentModeId with IsNull and Convert.ToInt32. The loop in
            // GetDayDocumentHeader reads the same column with TryParse and no guard, so bad text
            // throws here but becomes 0 there.
            if (!dr.IsNull("PaymentModeId"))
                bD.PaymentModeId = Convert.ToInt32(dr["PaymentModeId"].ToString());

            if (!dr.IsNull("PaymentDivisionDiscount"))
                bD.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());

            if (!dr.IsNull("TotalServiceTax"))
                bD.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());

            // Both DBNull and an empty string leave Guid unset. Any other text goes to the Guid
            // constructor, which throws FormatException if it is not a valid GUID.
            if (!dr.IsNull("Guid") && !String.IsNullOrEmpty(dr["Guid"].ToString()))
                bD.Guid = new Guid(dr["Guid"].ToString());

            if (!dr.IsNull("HasTaxIncludedPrices"))
                bD.HasTaxIncludedPrices = DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);

            if (!dr.IsNull("DiscountPercent1"))
                bD.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());

            if (!dr.IsNull("DiscountPercent2"))
                bD.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());

            if (!dr.IsNull("DiscountPercent3"))
                bD.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());

            if (!dr.IsNull("LineDiscountAmount"))
                bD.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());

            if (!dr.IsNull("PaidAmount"))
                bD.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());

            if (!dr.IsNull("AdvancementAmount"))
                bD.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());

            if (!dr.IsNull("TotalNetAmount"))
                bD.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());

            if (!dr.IsNull("TotalTaxAmount"))
                bD.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());

            if (!dr.IsNull("EntityAddressId"))
                bD.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());

            if (!dr.IsNull("EntityCountry"))
                bD.EntityCountry = dr["EntityCountry"].ToString();

            if (!dr.IsNull("ExtraDocReference"))
                bD.ExtraDocReference = dr["ExtraDocReference"].ToString();

            if (!dr.IsNull("CashierFlow"))
                bD.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());

            if (!dr.IsNull("DocumentKeyId"))
                bD.DocumentKeyId = dr["DocumentKeyId"].ToString();

            if (!dr.IsNull("InvoiceType"))
                bD.InvoiceType = dr["InvoiceType"].ToString();

            // TaxRegionId is the only column that falls back to a non-zero value when null.
            // Consumers therefore get 1 rather than 0 for a null region, though a missing column
            // still throws.
            if (!dr.IsNull("TaxRegionId"))
                bD.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
            else
                bD.TaxRegionId = 1; // id de regiao por omissa

            if (!dr.IsNull("CheckingAccountFlow"))
                bD.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());

            if (!dr.IsNull("PublicRelationsId"))
                bD.PublicRelationsId = Convert.ToInt32(dr["PublicRelationsId"].ToString());

            if (!dr.IsNull("Points"))
                bD.Points = StringUtils.StringToDecimal(dr["Points"].ToString());

            if (!dr.IsNull("ClientVat"))
                bD.ClientVat = dr["ClientVat"].ToString();

            if (!dr.IsNull("CheckSum"))
                bD.CheckSum = dr["CheckSum"].ToString();

            // The object is returned even if every column was null; in that case only TaxRegionId
            // and NumberCopies were set explicitly.
            return bD;

        }

        #endregion

        #region "Métodos Publicos"

        // listar documentos da sessão atual
        public List<DocumentHeaderBE> GetDayDocumentHeader(string tableName, XConfigBE xconfig)
        {
            // Everything, including the query and the mapping of every row, runs inside this try.
            // One bad row makes the whole call return null, not a partial list.
            try
            {
                // The table name is put straight into the SQL text, so only letters, digits,
                // underscore and dot are accepted. "DocumentHeaders" and "db.DocumentHeaders"
                // pass. "Document-Headers" or an empty name returns null without running any
                // query.
                if (String.IsNullOrEmpty(tableName) || !Regex.IsMatch(tableName, "^[A-Za-z0-9_.]+$"))
                    return null;

                // date() on both sides compares only the calendar day, so any time on the session
                // day matches. The filter on DocTypes.CashierFlow = 1 drops rows with no matching
                // document type, because the joined value is NULL and NULL = 1 is not true. ORDER
                // BY DH.Id makes the list ascending by id. A null xconfig throws here, is caught,
                // and gives null.
                string query =
                        " SELECT * " +
                        " FROM " + tableName + " AS DH" +
                        "     LEFT JOIN XConfigDocumentsTypes AS DocTypes " +
                        "  		  ON DocTypes.Id = DH.DocumentTypeId " +
                        " WHERE " +
                        " date( CreationDate ) = date('" + xconfig.SessionDate.ToString("yyyy-MM-dd") + "') " +
                        "     AND     DocTypes.CashierFlow = 1 " +
                        " ORDER BY DH.Id; ";

                //Chamada para devolver um DataTable
                DataTable dtResult = Db.CurrentDatabase.GetDataTable(query);

                // Se nao for nulo várre e insere cada linha na lista
                List<DocumentHeaderBE> result = new List<DocumentHeaderBE>();
                // A null DataTable from the database layer ends in the null at the bottom. A table
                // with zero rows gives an empty list, so callers can tell "no documents" from
                // "query not run".
                if (dtResult != null)
                {
                    // Rows are added in the order the query returned them, so the list keeps the
                    // ascending DH.Id order.
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {

                        // This loop repeats the column mapping of GetFromDataRow. A column added or
                        // changed in one mapping has to be changed in the other too, or the two
                        // readers return different objects for the same row.
                        DocumentHeaderBE bD = new DocumentHeaderBE();

                        DataRow dr = dtResult.Rows[i];

                        // Unlike every other column, Id is converted with no IsNull check and
                        // passes the cell object itself to Convert.ToInt32. A DBNull Id throws
                        // InvalidCastException, which the catch turns into a null result for the
                        // whole call.
                        bD.Id = Convert.ToInt32(dr["Id"]);

                        if (!dr.IsNull("Terminal"))
                            bD.Terminal = Convert.ToInt32(dr["Terminal"].ToString());

                        if (!dr.IsNull("Session"))
                            bD.Session = Convert.ToInt32(dr["Session"].ToString());

                        if (!dr.IsNull("Shift"))
                            bD.Shift = Convert.ToInt32(dr["Shift"].ToString());

                        if (!dr.IsNull("SaleZoneAreaObjectId"))
                            bD.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());

                        if (!dr.IsNull("SerieId"))
                            bD.SerieId = Convert.ToInt32(dr["SerieId"].ToString());

                        if (!dr.IsNull("Number"))
                            bD.Number = Convert.ToInt32(dr["Number"].ToString());

                        // Same culture round trip as in GetFromDataRow: the value is printed and
                        // parsed with the current culture, and fractional seconds are lost.
                        if (!dr.IsNull("OsDate"))
                            bD.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());

                        if (!dr.IsNull("CreationDate"))
                            bD.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());

                        if (!dr.IsNull("CreationUserId"))
                            bD.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());

                        if (!dr.IsNull("CloseUserId"))
                            bD.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());

                        if (!dr.IsNull("CloseDate"))
                            bD.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());

                        if (!dr.IsNull("EntityKeyId"))
                            bD.EntityKeyId = dr["EntityKeyId"].ToString();

                        if (!dr.IsNull("EntityDescription"))
                            bD.EntityDescription = dr["EntityDescription"].ToString();

                        if (!dr.IsNull("EntityAddress"))
                            bD.EntityAddress = dr["EntityAddress"].ToString();

                        if (!dr.IsNull("EntityPostalCode"))
                            bD.EntityPostalCode = dr["EntityPostalCode"].ToString();

                        if (!dr.IsNull("EntityCity"))
                            bD.EntityCity = dr["EntityCity"].ToString();

                        if (!dr.IsNull("EntityState"))
                            bD.EntityState = dr["EntityState"].ToString();

                        if (!dr.IsNull("EntityVat"))
                            bD.EntityVat = dr["EntityVat"].ToString();

                        if (!dr.IsNull("CurrencyId"))
                            bD.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());

                        if (!dr.IsNull("CurrencyRate"))
                            bD.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());

                        if (!dr.IsNull("Discount"))
                            bD.Discount = dr["Discount"].ToString();

                        if (!dr.IsNull("DiscountValue"))
                            bD.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());

                        if (!dr.IsNull("RoundValue"))
                            bD.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());

                        if (!dr.IsNull("TotalIncome"))
                            bD.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());

                        if (!dr.IsNull("TotalTaxes"))
                            bD.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());

                        if (!dr.IsNull("TotalDiscounts"))
                            bD.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString());

                        if (!dr.IsNull("Total"))
                            bD.Total = StringUtils.StringToDecimal(dr["Total"].ToString());

                        if (!dr.IsNull("PaymentType"))
                            bD.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());

                        // Booleans again pass the raw cell to DbUtil.GetBoolean, matching
                        // GetFromDataRow so both readers give the same flag values.
                        if (!dr.IsNull("DocumentCopy"))
                            bD.DocumentCopy = DbUtil.GetBoolean(dr["DocumentCopy"]);

                        if (!dr.IsNull("Deleted"))
                            bD.Deleted = DbUtil.GetBoolean(dr["Deleted"]);

                        if (!dr.IsNull("TotalCustomers"))
                            bD.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());

                        if (!dr.IsNull("SignatureHashPT"))
                            bD.SignatureHashPT = dr["SignatureHashPT"].ToString();

                        if (!dr.IsNull("SignatureVersionPT"))
                            bD.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());

                        if (!dr.IsNull("SignatureStampPT"))
                            bD.SignatureStampPT = dr["SignatureStampPT"].ToString();

                        if (!dr.IsNull("NumDocCX"))
                            bD.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());

                        if (!dr.IsNull("SubTotalReference"))
                            bD.SubTotalReference = dr["SubTotalReference"].ToString();

                        if (!dr.IsNull("DocReference"))
                            bD.DocReference = dr["DocReference"].ToString();

                        if (!dr.IsNull("DocumentTypeId"))
                            bD.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());

                        if (!dr.IsNull("Obs"))
                            bD.Obs = dr["Obs"].ToString();

                        if (!dr.IsNull("IdShop"))
                            bD.IdShop = Convert.ToInt32(dr["IdShop"].ToString());

                        if (!dr.IsNull("DueDate"))
                            bD.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());

                        if (!dr.IsNull("NumberPersons"))
                            bD.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());

                        if (!dr.IsNull("HoldingTaxValue"))
                            bD.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());

                        if (!dr.IsNull("TotalHoldingTaxes"))
                            bD.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());

                        if (!dr.IsNull("DueValue"))
                            bD.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());

                        if (!dr.IsNull("ATDocCodeId"))
                            bD.ATDocCodeId = dr["ATDocCodeId"].ToString();


                        if (!dr.IsNull("StatusReason"))
                            bD.StatusReason = dr["StatusReason"].ToString();

                        if (!dr.IsNull("EmissionReason"))
                            bD.EmissionReason = dr["EmissionReason"].ToString();

                        // As in GetFromDataRow, an unparsable or null NumberCopies becomes 0
                        // without an exception.
                        int aux = 0;
                        if (!dr.IsNull("NumberCopies"))
                            Int32.TryParse(dr["NumberCopies"].ToString(), out aux);
                        bD.NumberCopies = aux;

                        int paymentid = 0;
                        // PaymentModeId is read with no IsNull check. A DBNull value gives an
                        // empty string, TryParse fails, and the property becomes 0. If the result
                        // set has no such column at all, the indexer throws and the whole call
                        // returns null.
                        Int32.TryParse(dr["PaymentModeId"].ToString(), out paymentid);
                        bD.PaymentModeId = paymentid;

                        if (!dr.IsNull("PaymentDivisionDiscount"))
                            bD.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());

                        if (!dr.IsNull("TotalServiceTax"))
                            bD.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());

                        // Skips empty GUID text as well as DBNull. Malformed text still throws,
                        // which ends the call with null.
                        if (!dr.IsNull("Guid") && !String.IsNullOrEmpty(dr["Guid"].ToString()))
                            bD.Guid = new Guid(dr["Guid"].ToString());

                        if (!dr.IsNull("HasTaxIncludedPrices"))
                            bD.HasTaxIncludedPrices = DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);

                        if (!dr.IsNull("DiscountPercent1"))
                            bD.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());

                        if (!dr.IsNull("DiscountPercent2"))
                            bD.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());

                        if (!dr.IsNull("DiscountPercent3"))
                            bD.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());

                        if (!dr.IsNull("LineDiscountAmount"))
                            bD.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());

                        if (!dr.IsNull("PaidAmount"))
                            bD.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());

                        if (!dr.IsNull("AdvancementAmount"))
                            bD.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());

                        if (!dr.IsNull("TotalNetAmount"))
                            bD.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());

                        if (!dr.IsNull("TotalTaxAmount"))
                            bD.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());

                        if (!dr.IsNull("EntityAddressId"))
                            bD.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());

                        if (!dr.IsNull("EntityCountry"))
                            bD.EntityCountry = dr["EntityCountry"].ToString();

                        if (!dr.IsNull("ExtraDocReference"))
                            bD.ExtraDocReference = dr["ExtraDocReference"].ToString();

                        if (!dr.IsNull("CashierFlow"))
                            bD.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());

                        if (!dr.IsNull("DocumentKeyId"))
                            bD.DocumentKeyId = dr["DocumentKeyId"].ToString();

                        if (!dr.IsNull("InvoiceType"))
                            bD.InvoiceType = dr["InvoiceType"].ToString();

                        // The fallback region id of 1 matches GetFromDataRow, so both readers
                        // agree on rows with a null TaxRegionId.
                        if (!dr.IsNull("TaxRegionId"))
                            bD.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
                        else
                            bD.TaxRegionId = 1; // id de regiao por omissa

                        if (!dr.IsNull("CheckingAccountFlow"))
                            bD.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());

                        if (!dr.IsNull("PublicRelationsId"))
                            bD.PublicRelationsId = Convert.ToInt32(dr["PublicRelationsId"].ToString());

                        if (!dr.IsNull("Points"))
                            bD.Points = StringUtils.StringToDecimal(dr["Points"].ToString());

                        if (!dr.IsNull("ClientVat"))
                            bD.ClientVat = dr["ClientVat"].ToString();

                        if (!dr.IsNull("CheckSum"))
                            bD.CheckSum = dr["CheckSum"].ToString();

                        // Objects are added only after every column of the row has mapped without
                        // error, so the list never holds a half-filled header.
                        result.Add(bD);
                    }

                    // Returned once all rows are mapped. The list may be empty when no header
                    // matched the day and CashierFlow filter.
                    return result;
                }

                // Reached only when GetDataTable gave back null.
                return null;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Callers see only the null return and
                // must check for it before iterating.
                Log.Write(ex);
                return null;
            }
        }



        #endregion

    }
}
