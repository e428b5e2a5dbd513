/*
 * Reads document line rows for a date range and turns them into DocumentBodyBE objects. It also
 * picks the database-specific routine for goods movements. GetAllWorkingDocumentsBodys builds one
 * SQL text that unions three line tables and fills in its invoice-type and certification-number
 * placeholders. It runs that text through the shared _currentDb and maps each row column by
 * column, including a combined origin reference taken from the referenced line and header.
 * GetMovementOfGoods only switches on _currentDb.DbType and hands the same arguments to a MySQL or
 * SQLite variant. Both methods need _currentDb to be assigned first, and the line reader reports
 * any failure by logging it and returning null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RalnoRa.Utils;
using System.Data.Common;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        /// <summary>
        /// Shared database handle used by both methods. It starts as null, so it must be set before
        /// either method runs. In GetAllWorkingDocumentsBodys a null handle throws inside the try,
        /// and the caller gets a logged null result. In GetMovementOfGoods the DbType read throws
        /// NullReferenceException straight to the caller.
        /// </summary>
        private DbUniversal _currentDb = null;


        /// <summary>
        /// Returns every qualifying line closed within the range. The result is an empty list when
        /// the query yields no rows and null when anything throws, so callers must tell null and
        /// empty apart. The remaining arguments only shape the WHERE clause. isSimplifiedSAFT
        /// narrows the invoice types, saftVersion widens them when it is Version_1_04, and
        /// certificationNumber restricts the series.
        /// </summary>
        public List<DocumentBodyBE> GetAllWorkingDocumentsBodys(DateTime StartDate, DateTime EndDate, bool isSimplifiedSAFT, string certificationNumber, SaftPTVersion saftVersion)
        {       
            // Both locals are declared outside the try so the catch block can close the reader and
            // log the line being mapped when a failure occurs.
            DbDataReader reader = null;
            DocumentBodyBE item = null;
            
            // Both dates are cut to yyyy-MM-dd and compared with date(CloseDate), so the range
            // covers whole days at both ends. A StartDate at 14:30 still takes a line closed at
            // 09:00 that day. An EndDate at 00:00 still takes a line closed at 23:59 on its day.
            try
            {
                // The inner DocView unions documentsbodys, DocumentsBodysSub and docbodyscanceled
                // with identical column lists, so all three come back in one row shape. Each
                // branch keeps lines in the date range whose series has sourcebilling other than
                // 4. Series are left-joined, but that test is not true for NULL, so lines without
                // a matching series are dropped. The outer query attaches origin data and then
                // drops lines with ItemType 12 or 13 and lines whose TaxId is 0 or NULL.
                string query =
                    @" Select       DocView.Guid as Guid,      DocView.Id as Id,      DocView.Session as Session,      DocView.Shift as Shift,      DocView.Terminal as Terminal,      DocView.NumDocCX as NumDocCX,      DocView.SaleZoneAreaObjectId as SaleZoneAreaObjectId,      DocView.SerieId as SerieId,      DocView.Number as Number,      DocView.OrderNumber as OrderNumber,      DocView.SessionDate as SessionDate,      DocView.CreationUserId as CreationUserId,      DocView.CreationDate AS CreationDate,      DocView.CloseUserId AS CloseUserId,      DocView.CloseDate AS CloseDate,      DocView.SortNumber AS SortNumber,      DocView.SortLevel AS SortLevel,      DocView.EntityKeyId AS EntityKeyId,      DocView.ItemKeyId AS ItemKeyId,      DocView.ItemGroupId AS ItemGroupId,      DocView.ItemDescription AS ItemDescription,      DocView.ItemType AS ItemType,      DocView.Quantity AS Quantity,      DocView.RetailPrice AS RetailPrice,      DocView.TaxId AS TaxId,      DocView.TaxValue AS TaxValue,      DocView.Discount AS Discount,      DocView.DiscountValue AS DiscountValue,      DocView.TotalIncome AS TotalIncome,      DocView.TotalTaxes AS TotalTaxes,      DocView.TotalDiscounts AS TotalDiscounts,      DocView.HeaderDiscountAmount AS HeaderDiscountAmount,      DocView.Total AS Total,      DocView.PaymentType AS PaymentType,      DocView.Deleted AS Deleted,      DocView.DeletedDate AS DeletedDate,      DocView.Bar AS Bar,      DocView.DocumentTypeId AS DocumentTypeId,      DocView.IdShop AS IdShop,      DocView.ReasonsCancellation AS ReasonsCancellation,      DocView.Observation AS Observation,      DocView.IsOffer AS IsOffer,      DocView.SortKey AS SortKey,      DocView.HoldingTaxValue AS HoldingTaxValue,      DocView.TotalHoldingTaxes AS TotalHoldingTaxes,      DocView.CurrencyId AS CurrencyId,      DocView.CurrencyRate AS CurrencyRate,      UnitOfMeasure,      TaxCode,      TaxType,      DocView.NetPrice AS NetPrice,      DocView.OriginWarehouse AS OriginWarehouse,      DocView.DestinationWarehouse AS DestinationWarehouse,      DocView.TotalNetAmount AS TotalNetAmount,      DocView.TotalTaxAmount AS TotalTaxAmount,      DocView.TotalAmount AS TotalAmount,      DocView.TaxPointDate AS TaxPointDate,      DocView.ProductDescription as ProductDescription,      OriginDH.DocumentKeyId AS OriginXDTKeyId,      OriginDB.DocumentTypeId AS OriginDBDocumentTypeId,      OriginDB.SerieId AS OriginDBSerieId,      OriginDB.Number AS OriginDBNumber,      OriginDB.CloseDate as OrderDate,      OriginDH.DocReference as OriginDocReference  from      (select           DB.Id as Id,              DB.Session as Session,              DB.Shift as Shift,              DB.Terminal as Terminal,              DB.NumDocCX as NumDocCX,              DB.SaleZoneAreaObjectId as SaleZoneAreaObjectId,              DB.SerieId as SerieId,              DB.Number as Number,              DB.OrderNumber as OrderNumber,              DB.SessionDate as SessionDate,              DB.CreationUserId as CreationUserId,              DB.CreationDate AS CreationDate,              DB.CloseUserId AS CloseUserId,              DB.CloseDate AS CloseDate,              DB.SortNumber AS SortNumber,              DB.SortLevel AS SortLevel,              DB.EntityKeyId AS EntityKeyId,              DB.ItemKeyId AS ItemKeyId,              DB.ItemGroupId AS ItemGroupId,              DB.ItemDescription AS ItemDescription,              DB.ItemType AS ItemType,              DB.Quantity AS Quantity,              DB.RetailPrice AS RetailPrice,              DB.TaxId AS TaxId,              DB.TaxValue AS TaxValue,              DB.Discount AS Discount,              DB.DiscountValue AS DiscountValue,              DB.TotalIncome AS TotalIncome,              DB.TotalTaxes AS TotalTaxes,              DB.TotalDiscounts AS TotalDiscounts,              DB.HeaderDiscountAmount AS HeaderDiscountAmount,              DB.Total AS Total,              DB.PaymentType AS PaymentType,              DB.Deleted AS Deleted,              DB.DeletedDate AS DeletedDate,              DB.Bar AS Bar,              DB.DocumentTypeId AS DocumentTypeId,              DB.IdShop AS IdShop,              DB.ReasonsCancellation AS ReasonsCancellation,              DB.Observation AS Observation,              DB.IsOffer AS IsOffer,              DB.SortKey AS SortKey,              DB.HoldingTaxValue AS HoldingTaxValue,              DB.TotalHoldingTaxes AS TotalHoldingTaxes,              DB.CurrencyId AS CurrencyId,              DB.CurrencyRate AS CurrencyRate,              ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,              XConfigTaxes.TaxCode as TaxCode,              ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,              DB.NetPrice AS NetPrice,              DB.OriginWarehouse AS OriginWarehouse,              DB.DestinationWarehouse AS DestinationWarehouse,              DB.TotalNetAmount AS TotalNetAmount,              DB.TotalTaxAmount AS TotalTaxAmount,              DB.TotalAmount AS TotalAmount,              DB.TaxPointDate AS TaxPointDate,              ifnull(Items.Description, DB.ItemDescription) as ProductDescription,  			DB.Guid as Guid      from          documentsbodys as DB      lEFT JOIN xconfigdocumentstypes ON DB.DocumentTypeId = xconfigdocumentstypes.Id      lEFT JOIN xconfigdocumentsseries ON DB.SerieId = xconfigdocumentsseries.Id      left join Items ON db.ItemKeyId = Items.KeyId      left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id      left join XConfigTaxes ON DB.TaxId = XConfigTaxes.Id      WHERE          (date(DB.CloseDate) >= '" + 
                        StartDate.ToString("yyyy-MM-dd") + "')              AND (date(DB.CloseDate) <= '" +
                        EndDate.ToString("yyyy-MM-dd") + @"')            and xconfigdocumentsseries.sourcebilling <> " + 4 + @"             <<CERTIFICATIONNUMBER>>              <<INVOICETYPE>> union all select           DBS.Id as Id,              DBS.Session as Session,              DBS.Shift as Shift,              DBS.Terminal as Terminal,              DBS.NumDocCX as NumDocCX,              DBS.SaleZoneAreaObjectId as SaleZoneAreaObjectId,              DBS.SerieId as SerieId,              DBS.Number as Number,              DBS.OrderNumber as OrderNumber,              DBS.SessionDate as SessionDate,              DBS.CreationUserId as CreationUserId,              DBS.CreationDate AS CreationDate,              DBS.CloseUserId AS CloseUserId,              DBS.CloseDate AS CloseDate,              DBS.SortNumber AS SortNumber,              DBS.SortLevel AS SortLevel,              DBS.EntityKeyId AS EntityKeyId,              DBS.ItemKeyId AS ItemKeyId,              DBS.ItemGroupId AS ItemGroupId,              DBS.ItemDescription AS ItemDescription,              DBS.ItemType AS ItemType,              DBS.Quantity AS Quantity,              DBS.RetailPrice AS RetailPrice,              DBS.TaxId AS TaxId,              DBS.TaxValue AS TaxValue,              DBS.Discount AS Discount,              DBS.DiscountValue AS DiscountValue,              DBS.TotalIncome AS TotalIncome,              DBS.TotalTaxes AS TotalTaxes,              DBS.TotalDiscounts AS TotalDiscounts,              DBS.HeaderDiscountAmount AS HeaderDiscountAmount,              DBS.Total AS Total,              DBS.PaymentType AS PaymentType,              DBS.Deleted AS Deleted,              DBS.DeletedDate AS DeletedDate,              DBS.Bar AS Bar,              DBS.DocumentTypeId AS DocumentTypeId,              DBS.IdShop AS IdShop,              DBS.ReasonsCancellation AS ReasonsCancellation,              DBS.Observation AS Observation,              DBS.IsOffer AS IsOffer,              DBS.SortKey AS SortKey,              DBS.HoldingTaxValue AS HoldingTaxValue,              DBS.TotalHoldingTaxes AS TotalHoldingTaxes,              DBS.CurrencyId AS CurrencyId,              DBS.CurrencyRate AS CurrencyRate,              ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,              XConfigTaxes.TaxCode as TaxCode,              ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,              DBS.NetPrice AS NetPrice,              DBS.OriginWarehouse AS OriginWarehouse,              DBS.DestinationWarehouse AS DestinationWarehouse,              DBS.TotalNetAmount AS TotalNetAmount,              DBS.TotalTaxAmount AS TotalTaxAmount,              DBS.TotalAmount AS TotalAmount,              DBS.TaxPointDate AS TaxPointDate,              ifnull(Items.Description, DBS.ItemDescription) as ProductDescription,  			DBS.Guid as Guid      from          DocumentsBodysSub as DBS      lEFT JOIN xconfigdocumentstypes ON DBS.DocumentTypeId = xconfigdocumentstypes.Id      lEFT JOIN xconfigdocumentsseries ON DBS.SerieId = xconfigdocumentsseries.Id      left join Items ON DBS.ItemKeyId = Items.KeyId      left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id      left join XConfigTaxes ON DBS.TaxId = XConfigTaxes.Id      WHERE          (date(DBS.CloseDate) >= '" +
                        StartDate.ToString("yyyy-MM-dd") + "')              AND (date(DBS.CloseDate) <= '" +
                        EndDate.ToString("yyyy-MM-dd") + @"')            and xconfigdocumentsseries.sourcebilling <> " + 4 + @"             <<CERTIFICATIONNUMBER>>              <<INVOICETYPE>> union all select           DC.Id as Id,              DC.Session as Session,              DC.Shift as Shift,              DC.Terminal as Terminal,              DC.NumDocCX as NumDocCX,              DC.SaleZoneAreaObjectId as SaleZoneAreaObjectId,              DC.SerieId as SerieId,              DC.Number as Number,              DC.OrderNumber as OrderNumber,              DC.SessionDate as SessionDate,              DC.CreationUserId as CreationUserId,              DC.CreationDate AS CreationDate,              DC.CloseUserId AS CloseUserId,              DC.CloseDate AS CloseDate,              DC.SortNumber AS SortNumber,              DC.SortLevel AS SortLevel,              DC.EntityKeyId AS EntityKeyId,              DC.ItemKeyId AS ItemKeyId,              DC.ItemGroupId AS ItemGroupId,              DC.ItemDescription AS ItemDescription,              DC.ItemType AS ItemType,              DC.Quantity AS Quantity,              DC.RetailPrice AS RetailPrice,              DC.TaxId AS TaxId,              DC.TaxValue AS TaxValue,              DC.Discount AS Discount,              DC.DiscountValue AS DiscountValue,              DC.TotalIncome AS TotalIncome,              DC.TotalTaxes AS TotalTaxes,              DC.TotalDiscounts AS TotalDiscounts,              DC.HeaderDiscountAmount AS HeaderDiscountAmount,              DC.Total AS Total,              DC.PaymentType AS PaymentType,              DC.Deleted AS Deleted,              DC.DeletedDate AS DeletedDate,              DC.Bar AS Bar,              DC.DocumentTypeId AS DocumentTypeId,              DC.IdShop AS IdShop,              DC.ReasonsCancellation AS ReasonsCancellation,              DC.Observation AS Observation,              DC.IsOffer AS IsOffer,              DC.SortKey AS SortKey,              DC.HoldingTaxValue AS HoldingTaxValue,              DC.TotalHoldingTaxes AS TotalHoldingTaxes,              DC.CurrencyId AS CurrencyId,              DC.CurrencyRate AS CurrencyRate,              ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,              XConfigTaxes.TaxCode as TaxCode,              ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,              DC.NetPrice AS NetPrice,              DC.OriginWarehouse AS OriginWarehouse,              DC.DestinationWarehouse AS DestinationWarehouse,              DC.TotalNetAmount AS TotalNetAmount,              DC.TotalTaxAmount AS TotalTaxAmount,              DC.TotalAmount AS TotalAmount,              DC.TaxPointDate AS TaxPointDate,              ifnull(Items.Description, DC.ItemDescription) as ProductDescription,  			DC.Guid as Guid      from          docbodyscanceled as DC      lEFT JOIN xconfigdocumentstypes ON DC.DocumentTypeId = xconfigdocumentstypes.Id      lEFT JOIN xconfigdocumentsseries ON DC.SerieId = xconfigdocumentsseries.Id      left join Items ON DC.ItemKeyId = Items.KeyId      left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id      left join XConfigTaxes ON DC.TaxId = XConfigTaxes.Id      WHERE          (date(DC.CloseDate) >= '" +
                        StartDate.ToString("yyyy-MM-dd") + "')              AND (date(DC.CloseDate) <= '" +
                        EndDate.ToString("yyyy-MM-dd") + @"')            and xconfigdocumentsseries.sourcebilling <> " + 4 + @"             <<CERTIFICATIONNUMBER>>              <<INVOICETYPE>> ) as DocView          left join      DocumentsReferences as DR ON DR.DestinationBodyGuid = DocView.Guid    LEFT JOIN    ( 	  SELECT distinct Guid, DocumentTypeId,SerieId,Number,CloseDate 	  FROM DocumentsBodys 	  LEFT JOIN 	  documentsreferences ON documentsbodys.Guid = documentsreferences.OriginBodyGuid 	  WHERE documentsreferences.OriginBodyGuid IS NOT NULL group by Guid   ) AS OriginDB ON DR.OriginBodyGuid = OriginDB.Guid    LEFT JOIN    ( 	 SELECT distinct Guid, DocumentTypeId,SerieId,Number,CloseDate,DocumentKeyId,DocReference 	 FROM DocumentsHeaders 	 LEFT JOIN 	 documentsreferences ON DocumentsHeaders.Guid = documentsreferences.OriginDocumentGuid 	 WHERE documentsreferences.OriginDocumentGuid IS NOT NULL group by Guid   ) AS OriginDH ON OriginDH.Guid = DR.OriginDocumentGuid      WHERE DocView.ItemType <> 12 and DocView.ItemType <> 13 and DocView.TaxId <> 0;";

                // The <<...>> markers must all be replaced before the query runs, since they are
                // not SQL. String.Replace swaps every copy, one per union branch, so all three
                // branches always filter alike. Simplified output keeps only invoicetype 'DC'.
                if (isSimplifiedSAFT) {
                    query = query.Replace("<<INVOICETYPE>>", "and invoicetype = 'DC'");
                } else {
                    // For full output the accepted set depends on the version. Version_1_04
                    // accepts five invoice types, DC, FC, NE, ORC and FPF.
                    if(saftVersion == SaftPTVersion.Version_1_04) {
                        query = query.Replace("<<INVOICETYPE>>", " and (invoicetype = 'DC' or invoicetype = 'FC' or invoicetype = 'NE' or invoicetype = 'ORC' or invoicetype = 'FPF')");
                    } else {
                        // Any other version value accepts DC and FC only.
                        query = query.Replace("<<INVOICETYPE>>", "and (invoicetype = 'DC' or invoicetype = 'FC')");
                    }
                }
                // Keeps only the characters '0' to '9' from certificationNumber, so '12-34 '
                // becomes '1234', and a null or digit-free value becomes an empty string. The
                // digits are then spliced into the SQL as a bare number, not as a parameter.
                string safeCertificationNumber = new string((certificationNumber ?? string.Empty).Where(ch => ch >= '0' && ch <= '9').ToArray());
                // With no digits left, the filter compares CertificationNumber with the literal ''
                // instead of leaving the right-hand side empty, which keeps the SQL well formed.
                // All three union branches receive the same condition.
                query = query.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + (safeCertificationNumber.Length > 0 ? safeCertificationNumber : "''"));


                // Created before reading so that an empty list, not null, comes back when the
                // query returns no rows.
                List<DocumentBodyBE> res = new List<DocumentBodyBE>();
                // The using block disposes the reader on every way out of it, including both
                // returns inside and any exception, besides the explicit Close further down.
                using (reader = _currentDb.GetDataReader(query))
                {
                    // A null reader from GetDataReader and a result with no rows both skip mapping
                    // and fall through to returning the empty list.
                    if (reader != null && reader.HasRows)
                    {
                        // One DocumentBodyBE is built per result row. A line referenced as
                        // destination by several DocumentsReferences rows comes back once per
                        // reference, because that left join is applied to DocView before the
                        // origin subqueries.
                        while (reader.Read())
                        {
                            // Assigned to the outer variable so the catch block can log the row
                            // that was being mapped when a read or conversion failed. At that
                            // point its fields may be only partly filled.
                            item = new DocumentBodyBE();

                            //------------------------------
                            // GUID
                            //------------------------------
                            int nOrd = reader.GetOrdinal("Guid");
                            // Every column below follows this pattern: find the ordinal by name,
                            // then assign only when the value is not NULL, so a NULL leaves the
                            // property at its default. GetOrdinal throws when a name is missing
                            // from the select list, and Guid.Parse throws on text that is not a
                            // GUID. Either one aborts the whole read through the catch.
                            if (!reader.IsDBNull(nOrd))
                                item.Guid = Guid.Parse(reader.GetString(nOrd));

                            //------------------------------
                            // ID
                            //------------------------------
                            nOrd = reader.GetOrdinal("Id");
                            if (!reader.IsDBNull(nOrd))
                                item.Id = reader.GetInt32(nOrd);

                            //------------------------------
                            // SESSION
                            //------------------------------
                            nOrd = reader.GetOrdinal("Session");
                            if (!reader.IsDBNull(nOrd))
                                item.Session = reader.GetInt32(nOrd);

                            //------------------------------
                            // SHIFT
                            //------------------------------
                            nOrd = reader.GetOrdinal("Shift");
                            if (!reader.IsDBNull(nOrd))
                                item.Shift = reader.GetInt32(nOrd);

                            //------------------------------
                            // SaleZoneAreaObjectId
                            //------------------------------
                            nOrd = reader.GetOrdinal("SaleZoneAreaObjectId");
                            if (!reader.IsDBNull(nOrd))
                                item.SaleZoneAreaObjectId = reader.GetInt32(nOrd);

                            //------------------------------
                            // SERIEID
                            //------------------------------
                            nOrd = reader.GetOrdinal("SerieId");
                            if (!reader.IsDBNull(nOrd))
                                item.SerieId = reader.GetInt32(nOrd);

                            //------------------------------
                            // NUMBER
                            //------------------------------
                            nOrd = reader.GetOrdinal("Number");
                            if (!reader.IsDBNull(nOrd))
                                item.Number = reader.GetInt32(nOrd);

                            //------------------------------
                            // TYPEDOCUMENTID
                            //------------------------------
                            nOrd = reader.GetOrdinal("DocumentTypeId");
                            if (!reader.IsDBNull(nOrd))
                                item.DocumentTypeId = reader.GetInt32(nOrd);

                            //------------------------------
                            // SESSIONDATE
                            //------------------------------
                            nOrd = reader.GetOrdinal("SessionDate");
                            // SessionDate and the other date columns are read with GetDateTime
                            // directly. Only the OrderDate in the DocReference branch further down
                            // goes through text.
                            if (!reader.IsDBNull(nOrd))
                                item.SessionDate = reader.GetDateTime(nOrd);

                            //------------------------------
                            // CREATIONUSERID
                            //------------------------------
                            nOrd = reader.GetOrdinal("CreationUserId");
                            if (!reader.IsDBNull(nOrd))
                                item.CreationUserId = reader.GetInt32(nOrd);

                            //------------------------------
                            // CLOSEUSERID
                            //------------------------------
                            nOrd = reader.GetOrdinal("CloseUserId");
                            if (!reader.IsDBNull(nOrd))
                                item.CloseUserId = reader.GetInt32(nOrd);

                            //------------------------------
                            // SORTNUMBER
                            //------------------------------
                            nOrd = reader.GetOrdinal("SortNumber");
                            if (!reader.IsDBNull(nOrd))
                                item.SortNumber = reader.GetInt32(nOrd);

                            //------------------------------
                            // SORTLEVEL
                            //------------------------------
                            nOrd = reader.GetOrdinal("SortLevel");
                            if (!reader.IsDBNull(nOrd))
                                item.SortLevel = reader.GetInt32(nOrd);

                            //------------------------------
                            // ENTITYKEYID
                            //------------------------------
                            nOrd = reader.GetOrdinal("EntityKeyId");
                            if (!reader.IsDBNull(nOrd))
                                item.EntityKeyId = reader.GetString(nOrd);

                            //------------------------------
                            // ITEMKEYID
                            //------------------------------
                            nOrd = reader.GetOrdinal("ItemKeyId");
                            // ItemKeyId is text, like EntityKeyId. It is also the key the query
                            // joins to Items.KeyId to find the unit of sale and the product
                            // description.
                            if (!reader.IsDBNull(nOrd))
                                item.ItemKeyId = reader.GetString(nOrd);

                            //------------------------------
                            // ITEMGROUPID
                            //------------------------------
                            nOrd = reader.GetOrdinal("ItemGroupId");
                            if (!reader.IsDBNull(nOrd))
                                item.ItemGroupId = reader.GetInt32(nOrd);

                            //------------------------------
                            // ITEMDESCRIPTION
                            //------------------------------
                            nOrd = reader.GetOrdinal("ItemDescription");
                            if (!reader.IsDBNull(nOrd))
                                item.ItemDescription = reader.GetString(nOrd);

                            //------------------------------
                            // ITEMTYPE
                            //------------------------------
                            nOrd = reader.GetOrdinal("ItemType");
                            // ItemType is never NULL in returned rows, because the outer filter
                            // 'ItemType <> 12' is not true for NULL, so such rows are dropped.
                            if (!reader.IsDBNull(nOrd))
                                item.ItemType = reader.GetInt32(nOrd);

                            //------------------------------
                            // QUANTITY
                            //------------------------------
                            nOrd = reader.GetOrdinal("Quantity");
                            if (!reader.IsDBNull(nOrd))
                                item.Quantity = reader.GetDecimal(nOrd);

                            //------------------------------
                            // RETAILPRICE
                            //------------------------------
                            nOrd = reader.GetOrdinal("RetailPrice");
                            if (!reader.IsDBNull(nOrd))
                                item.RetailPrice = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TAXID
                            //------------------------------
                            nOrd = reader.GetOrdinal("TaxId");
                            // The outer WHERE drops rows whose TaxId is 0 or NULL, so every
                            // returned line has a non-zero TaxId and this check always passes.
                            if (!reader.IsDBNull(nOrd))
                                item.TaxId = reader.GetInt32(nOrd);

                            //------------------------------
                            // TAXVALUE
                            //------------------------------
                            nOrd = reader.GetOrdinal("TaxValue");
                            if (!reader.IsDBNull(nOrd))
                                item.TaxValue = reader.GetDecimal(nOrd);

                            //------------------------------
                            // DISCOUNT
                            //------------------------------
                            nOrd = reader.GetOrdinal("Discount");
                            // Discount is kept as text, unlike DiscountValue and the other
                            // amounts, which are read with GetDecimal.
                            if (!reader.IsDBNull(nOrd))
                                item.Discount = reader.GetString(nOrd);

                            //------------------------------
                            // DISCOUNTVALUE
                            //------------------------------
                            nOrd = reader.GetOrdinal("DiscountValue");
                            if (!reader.IsDBNull(nOrd))
                                item.DiscountValue = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TOTALINCOME
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalIncome");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalIncome = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TOTALTAXES
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalTaxes");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalTaxes = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TOTALDISCOUNTS
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalDiscounts");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalDiscounts = reader.GetDecimal(nOrd);

                            //------------------------------
                            // HeaderDiscountAmount
                            //------------------------------
                            nOrd = reader.GetOrdinal("HeaderDiscountAmount");
                            if (!reader.IsDBNull(nOrd))
                                item.HeaderDiscountAmount = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TOTAL
                            //------------------------------
                            nOrd = reader.GetOrdinal("Total");
                            if (!reader.IsDBNull(nOrd))
                                item.Total = reader.GetDecimal(nOrd);

                            //------------------------------
                            // PAYMENTTYPE
                            //------------------------------
                            nOrd = reader.GetOrdinal("PaymentType");
                            if (!reader.IsDBNull(nOrd))
                                item.PaymentType = reader.GetInt32(nOrd);

                            //------------------------------
                            // DELETED
                            //------------------------------
                            nOrd = reader.GetOrdinal("Deleted");
                            // Deleted is read as a boolean. Rows from docbodyscanceled come
                            // through the same mapping as the others, with no flag added to tell
                            // the sources apart.
                            if (!reader.IsDBNull(nOrd))
                                item.Deleted = reader.GetBoolean(nOrd);

                            //------------------------------
                            // OrderNumber
                            //------------------------------
                            nOrd = reader.GetOrdinal("OrderNumber");
                            if (!reader.IsDBNull(nOrd))
                                item.OrderNumber = reader.GetInt32(nOrd);

                            //------------------------------
                            // CreationDate
                            //------------------------------
                            nOrd = reader.GetOrdinal("CreationDate");
                            if (!reader.IsDBNull(nOrd))
                                item.CreationDate = reader.GetDateTime(nOrd);

                            //------------------------------
                            // ClosedDate
                            //------------------------------
                            nOrd = reader.GetOrdinal("CloseDate");
                            // The CloseDate column fills the ClosedDate property. It is the same
                            // value the date range was tested against, so it is never earlier than
                            // the StartDate day or later than the EndDate day.
                            if (!reader.IsDBNull(nOrd))
                                item.ClosedDate = reader.GetDateTime(nOrd);

                            //------------------------------
                            // DeletedDate
                            //------------------------------
                            nOrd = reader.GetOrdinal("DeletedDate");
                            if (!reader.IsDBNull(nOrd))
                                item.DeletedDate = reader.GetDateTime(nOrd);

                            //------------------------------
                            // Terminal
                            //------------------------------
                            nOrd = reader.GetOrdinal("Terminal");
                            if (!reader.IsDBNull(nOrd))
                                item.Terminal = reader.GetInt32(nOrd);

                            //------------------------------
                            // NumDocCX
                            //------------------------------
                            nOrd = reader.GetOrdinal("NumDocCX");
                            if (!reader.IsDBNull(nOrd))
                                item.NumDocCX = reader.GetInt32(nOrd);

                            //------------------------------
                            // IdShop
                            //------------------------------
                            nOrd = reader.GetOrdinal("IdShop");
                            if (!reader.IsDBNull(nOrd))
                                item.IdShop = reader.GetInt32(nOrd);

                            //------------------------------
                            // HoldingTaxValue
                            //------------------------------
                            nOrd = reader.GetOrdinal("HoldingTaxValue");
                            if (!reader.IsDBNull(nOrd))
                                item.HoldingTaxValue = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TotalHoldingTaxes
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalHoldingTaxes");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalHoldingTaxes = reader.GetDecimal(nOrd);

                            //------------------------------
                            // CurrencyId
                            //------------------------------
                            nOrd = reader.GetOrdinal("CurrencyId");
                            if (!reader.IsDBNull(nOrd))
                                item.CurrencyId = reader.GetInt32(nOrd);

                            //------------------------------
                            // CurrencyRate
                            //------------------------------
                            nOrd = reader.GetOrdinal("CurrencyRate");
                            if (!reader.IsDBNull(nOrd))
                                item.CurrencyRate = reader.GetDecimal(nOrd);

                            //------------------------------
                            // UnitOfMeasure
                            //------------------------------
                            nOrd = reader.GetOrdinal("UnitOfMeasure");
                            // The query turns a missing unit into 'UNI', even when no Items row
                            // matched ItemKeyId, so this value is never NULL.
                            if (!reader.IsDBNull(nOrd))
                                item.UnitOfMeasure = reader.GetString(nOrd);

                            //------------------------------
                            // TaxCode
                            //------------------------------
                            nOrd = reader.GetOrdinal("TaxCode");
                            // TaxCode has no default in the query. Since TaxId is always set here,
                            // a NULL means no XConfigTaxes row matched or its TaxCode is NULL, and
                            // the property stays unset.
                            if (!reader.IsDBNull(nOrd))
                                item.TaxCode = reader.GetString(nOrd);

                            //------------------------------
                            // TaxType
                            //------------------------------
                            nOrd = reader.GetOrdinal("TaxType");
                            // TaxType falls back to 'IVA' in the query, so it is filled for every
                            // row even when no tax row matched TaxId.
                            if (!reader.IsDBNull(nOrd))
                                item.TaxType = reader.GetString(nOrd);

                            //------------------------------
                            // NetPrice
                            //------------------------------
                            nOrd = reader.GetOrdinal("NetPrice");
                            if (!reader.IsDBNull(nOrd))
                                item.NetPrice = reader.GetDecimal(nOrd);

                            //------------------------------
                            // OriginWarehouse
                            //------------------------------
                            nOrd = reader.GetOrdinal("OriginWarehouse");
                            if (!reader.IsDBNull(nOrd))
                                item.OriginWarehouse = reader.GetInt32(nOrd);

                            //------------------------------
                            // DestinationWarehouse
                            //------------------------------
                            nOrd = reader.GetOrdinal("DestinationWarehouse");
                            if (!reader.IsDBNull(nOrd))
                                item.DestinationWarehouse = reader.GetInt32(nOrd);

                            //------------------------------
                            // TotalNetAmount
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalNetAmount");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalNetAmount = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TotalTaxAmount
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalTaxAmount");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalTaxAmount = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TotalAmount
                            //------------------------------
                            nOrd = reader.GetOrdinal("TotalAmount");
                            if (!reader.IsDBNull(nOrd))
                                item.TotalAmount = reader.GetDecimal(nOrd);

                            //------------------------------
                            // TaxPointDate
                            //------------------------------
                            nOrd = reader.GetOrdinal("TaxPointDate");
                            // Unlike the other columns, a NULL TaxPointDate is not left at the
                            // property default. It is replaced with the fixed year-1900 value
                            // built here.
                            if (!reader.IsDBNull(nOrd))
                                item.TaxPointDate = reader.GetDateTime(nOrd);
                            else
                                item.TaxPointDate = new DateTime(1900, 1, 1);

                            //------------------------------
                            // ProductDescription
                            //------------------------------
                            nOrd = reader.GetOrdinal("ProductDescription");
                            // This is the Items table's Description, or the line's own
                            // ItemDescription when no item matched or that description is NULL. It
                            // is read through the indexer and ToString rather than GetString.
                            if (!reader.IsDBNull(nOrd))
                                item.ProductDescription = reader["ProductDescription"].ToString();

                            //------------------------------
                            // OriginDocReference
                            //------------------------------
                            nOrd = reader.GetOrdinal("OriginDocReference");
                            // These ordinals come from the outer joins. DocumentsReferences
                            // matches this line's Guid as DestinationBodyGuid, OriginDB is the
                            // referenced origin line, and OriginDH is the referenced origin
                            // header, each with one row per Guid because of its group by.
                            // OrderDate is OriginDB.CloseDate, and OriginXDTKeyId is the header's
                            // DocumentKeyId. All of them are NULL when no reference row exists.
                            int nOrdOriginXDTKeyId = reader.GetOrdinal("OriginXDTKeyId");
                            int nOrdOriginDBDocumentTypeId = reader.GetOrdinal("OriginDBDocumentTypeId");
                            int nOrdOriginDBSerieId = reader.GetOrdinal("OriginDBSerieId");
                            int nOrdOriginDBNumber = reader.GetOrdinal("OriginDBNumber");
                            int nOrdOrderDate = reader.GetOrdinal("OrderDate");

                            // A non-empty DocReference on the origin header comes first. It is
                            // parsed into key, series and number, giving "KeyId Series/Number".
                            // OrderDate is parsed from text here. A NULL OrderDate leaves
                            // OrderDate unset.
                            if ((!reader.IsDBNull(nOrd)) && (!string.IsNullOrEmpty(reader.GetString(nOrd)))) {
                                CommonStructures.ExternalDocumentPrimaryKey pk;
                                pk = new CommonStructures.ExternalDocumentPrimaryKey();
                                pk.ConcatenatedString = reader["OriginDocReference"].ToString();
                                item.OriginatingON = pk.KeyId + " " + pk.Series + "/" + pk.Number;
                                // OrderDate here still comes from the origin line, not from the
                                // header whose reference was parsed, so it can be NULL even when
                                // DocReference is set. Convert.ToDateTime parses the text with the
                                // current culture, so its text form must match that culture.
                                if (!reader.IsDBNull(nOrdOrderDate))
                                    item.OrderDate = Convert.ToDateTime(reader["OrderDate"].ToString());
                            } else {
                               
                                // Without a DocReference, OriginatingON is built only when all
                                // five origin columns are non-NULL. If any one is missing, neither
                                // OriginatingON nor OrderDate is set.
                                if (!reader.IsDBNull(nOrdOriginXDTKeyId)) {
                                    // OriginDBDocumentTypeId must be present for this branch, but
                                    // it does not appear in the built text.
                                    if(!reader.IsDBNull(nOrdOriginDBDocumentTypeId)) {
                                        if(!reader.IsDBNull(nOrdOriginDBSerieId)) {
                                            if(!reader.IsDBNull(nOrdOriginDBNumber)) {
                                                if(!reader.IsDBNull(nOrdOrderDate)) {
                                                    // The result has the same 'KeyId Series/Number'
                                                    // shape as the parsed branch. The key comes from the
                                                    // origin header, and the series id and number come
                                                    // from the origin line. For example, key 'K', series
                                                    // 3 and number 17 give 'K 3/17'.
                                                    item.OriginatingON = reader.GetString(nOrdOriginXDTKeyId) + " " +
                                                            reader.GetInt32(nOrdOriginDBSerieId) + "/" +
                                                            reader.GetInt32(nOrdOriginDBNumber);

                                                    // Here OrderDate is read directly with GetDateTime
                                                    // instead of through text.
                                                    item.OrderDate = reader.GetDateTime(nOrdOrderDate);
                                                }
                                            }
                                        }
                                    }
                                }
                            }                                   

                            // An item is added only after all its columns have been mapped. A row
                            // that throws midway is never added, and the whole list is then
                            // discarded.
                            res.Add(item);
                        }
                        // The reader is closed explicitly before returning, and the enclosing
                        // using disposes it again on exit.
                        if (!reader.IsClosed)
                        {
                            reader.Close();
                            reader.Dispose();
                        }

                        // Rows keep the order the database returns them in. The SQL has no ORDER
                        // BY, so that order is not fixed.
                        return res;
                    }
                    // Reached when the reader is null or has no rows, so the list is empty.
                    return res;
                }
            }
            catch (Exception Ex)
            {
                // Any exception ends up here: a null _currentDb, a missing column, a malformed
                // GUID or a failed conversion. The reader is closed only if it was opened and is
                // still open.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }

                // item is the last object created in the loop, so the log names the row that
                // failed, or the last row mapped if the failure came after it. It is null when the
                // failure came before the first row.
                if (item != null) {
                    // Id, type, series and number show only what had been read before the failure.
                    // Fields not reached yet keep their defaults, for example DocumentTypeId when
                    // the failure came right after Id.
                    Log.Write("LASTBODY ID: " + item.Id + " - " + item.DocumentTypeId + " " + item.SerieId + "/" + item.Number);
                }

                Log.Write(Ex);
                // Null, not an empty list, signals failure to the caller, and the exception is not
                // rethrown.
                return null;
            }
        }

        /// <summary>
        /// Chooses the goods-movement reader for the active database engine and passes the range
        /// and certification number through unchanged. Nothing here filters, catches or changes the
        /// result.
        /// </summary>
        public List<DocumentHeaderBE> GetMovementOfGoods(DateTime StartDate, DateTime EndDate, string certificationNumber)
        {
            // Only DatabaseType.MySql goes to the MySQL variant. Every other DbType value, not
            // just SQLite, takes the SQLite path.
            if (_currentDb.DbType == DatabaseType.MySql) {
                return GetMovementOfGoodsMySQL(StartDate, EndDate, certificationNumber);
            } else {
                return GetMovementOfGoodsSQLite(StartDate, EndDate, certificationNumber);
            }
        }
    }
}
