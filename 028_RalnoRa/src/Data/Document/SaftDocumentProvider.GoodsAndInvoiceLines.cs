/*
 * Reads document line rows closed within a date range from three line tables (documentsbodys,
 * docbodysmanual and docbodyscanceled) and maps each row to a DocumentBodyBE for the Saft export.
 * One SQL text is built with two markers, <<INVOICETYPE>> and <<CERTIFICATIONNUMBER>>, which are
 * replaced before the query runs; the _isInvoices flag picks which list of invoice types is kept.
 * Every line is also joined through DocumentsReferences to an originating body or header, and that
 * data fills OriginatingON and OrderDate. An empty result gives an empty list, while any exception
 * is logged with the last row being built and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business.Document;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        #region Saft

        /// <summary>
        /// Método que retorna uma lista de corpos de documentos.
        /// </summary>
        public List<DocumentBodyBE> GetMovementOfGoodsBodys(DateTime StartDate, DateTime EndDate, bool _isInvoices, string certificationNumber)
        {
            // Both variables are declared outside the try so the catch block can still close the
            // reader and log the identity of the line that was being mapped when the failure
            // happened.
            DbDataReader dtr = null;
            // Holds the row currently being filled; it is reassigned on each Read, so after an
            // exception it points at the partially filled row, not at the last complete one.
            DocumentBodyBE dadosCorpo = null;
            try
            {
                // DocView is a UNION ALL of three selects with the same column list, so any column
                // added or reordered must be changed in all three branches in the same position,
                // because UNION ALL aligns columns by position. Each branch keeps lines whose
                // date(CloseDate) lies between the two dates inclusive, compared as yyyy-MM-dd
                // text, so the time of day on EndDate is ignored and every line closed that day is
                // included. The sourcebilling and invoiceType conditions sit in WHERE on
                // left-joined tables, so lines with no matching series or type row are dropped,
                // because comparisons with NULL are not true.
                string query = 
                @"
                    Select 
                     DocView.Guid as Guid,
                     DocView.Id as Id, 
                     DocView.Session as Session, 
                     DocView.Shift as Shift, 
                     DocView.Terminal as Terminal, 
                     DocView.NumDocCX as NumDocCX, 
                     DocView.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
                     DocView.SerieId as SerieId, 
                     DocView.Number as Number, 
                     DocView.OrderNumber as OrderNumber, 
                     DocView.SessionDate as SessionDate, 
                     DocView.CreationUserId as CreationUserId, 
                     DocView.CreationDate AS CreationDate, 
                     DocView.CloseUserId AS CloseUserId, 
                     DocView.CloseDate AS CloseDate, 
                     DocView.SortNumber AS SortNumber, 
                     DocView.SortLevel AS SortLevel, 
                     DocView.EntityKeyId AS EntityKeyId, 
                     DocView.ItemKeyId AS ItemKeyId, 
                     DocView.ItemGroupId AS ItemGroupId, 
                     DocView.ItemDescription AS ItemDescription, 
                     DocView.ItemType AS ItemType, 
                     DocView.Quantity AS Quantity, 
                     DocView.RetailPrice AS RetailPrice, 
                     DocView.TaxId AS TaxId, 
                     DocView.TaxValue AS TaxValue, 
                     DocView.Discount AS Discount, 
                     DocView.DiscountValue AS DiscountValue, 
                     DocView.TotalIncome AS TotalIncome, 
                     DocView.TotalTaxes AS TotalTaxes, 
                     DocView.TotalDiscounts AS TotalDiscounts, 
                     DocView.HeaderDiscountAmount AS HeaderDiscountAmount, 
                     DocView.Total AS Total, 
                     DocView.PaymentType AS PaymentType, 
                     DocView.Deleted AS Deleted, 
                     DocView.DeletedDate AS DeletedDate, 
                     DocView.Bar AS Bar, 
                     DocView.DocumentTypeId AS DocumentTypeId, 
                     DocView.IdShop AS IdShop, 
                     DocView.ReasonsCancellation AS ReasonsCancellation, 
                     DocView.Observation AS Observation, 
                     DocView.IsOffer AS IsOffer, 
                     DocView.SortKey AS SortKey, 
                     DocView.HoldingTaxValue AS HoldingTaxValue, 
                     DocView.TotalHoldingTaxes AS TotalHoldingTaxes, 
                     DocView.CurrencyId AS CurrencyId, 
                     DocView.CurrencyRate AS CurrencyRate, 
                     UnitOfMeasure, 
                     TaxCode, 
                     TaxType,
                     DocView.NetPrice AS NetPrice, 
                     DocView.OriginWarehouse AS OriginWarehouse, 
                     DocView.DestinationWarehouse AS DestinationWarehouse, 
                     DocView.TotalNetAmount AS TotalNetAmount, 
                     DocView.TotalTaxAmount AS TotalTaxAmount, 
                     DocView.TotalAmount AS TotalAmount, 
                     DocView.TaxPointDate AS TaxPointDate, 
                     DocView.ProductDescription as ProductDescription, 
                     OriginDH.DocumentKeyId AS OriginXDTKeyId,
                     OriginDB.DocumentTypeId AS OriginDBDocumentTypeId,
                     OriginDB.SerieId AS OriginDBSerieId,
                     OriginDB.Number AS OriginDBNumber,
                     OriginDB.CloseDate as OrderDate,
                     OriginDH.DocReference as OriginDocReference
                    
                    from 
                    (select 
                          DB.Id as Id, 
                          DB.Session as Session, 
                          DB.Shift as Shift, 
                          DB.Terminal as Terminal, 
                          DB.NumDocCX as NumDocCX, 
                          DB.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
                          DB.SerieId as SerieId, 
                          DB.Number as Number, 
                          DB.OrderNumber as OrderNumber, 
                          DB.SessionDate as SessionDate, 
                          DB.CreationUserId as CreationUserId, 
                          DB.CreationDate AS CreationDate, 
                          DB.CloseUserId AS CloseUserId, 
                          DB.CloseDate AS CloseDate, 
                          DB.SortNumber AS SortNumber, 
                          DB.SortLevel AS SortLevel, 
                          DB.EntityKeyId AS EntityKeyId, 
                          DB.ItemKeyId AS ItemKeyId, 
                          DB.ItemGroupId AS ItemGroupId, 
                          DB.ItemDescription AS ItemDescription, 
                          DB.ItemType AS ItemType, 
                          DB.Quantity AS Quantity, 
                          DB.RetailPrice AS RetailPrice, 
                          DB.TaxId AS TaxId, 
                          DB.TaxValue AS TaxValue, 
                          DB.Discount AS Discount, 
                          DB.DiscountValue AS DiscountValue, 
                          DB.TotalIncome AS TotalIncome, 
                          DB.TotalTaxes AS TotalTaxes, 
                          DB.TotalDiscounts AS TotalDiscounts, 
                          DB.HeaderDiscountAmount AS HeaderDiscountAmount, 
                          DB.Total AS Total, 
                          DB.PaymentType AS PaymentType, 
                          DB.Deleted AS Deleted, 
                          DB.DeletedDate AS DeletedDate, 
                          DB.Bar AS Bar, 
                          DB.DocumentTypeId AS DocumentTypeId, 
                          DB.IdShop AS IdShop, 
                          DB.ReasonsCancellation AS ReasonsCancellation, 
                          DB.Observation AS Observation, 
                          DB.IsOffer AS IsOffer, 
                          DB.SortKey AS SortKey, 
                          DB.HoldingTaxValue AS HoldingTaxValue, 
                          DB.TotalHoldingTaxes AS TotalHoldingTaxes, 
                          DB.CurrencyId AS CurrencyId, 
                          DB.CurrencyRate AS CurrencyRate, 
                          ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,
                          XConfigTaxes.TaxCode as TaxCode,
                          ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,
                          DB.NetPrice AS NetPrice, 
                          DB.OriginWarehouse AS OriginWarehouse, 
                          DB.DestinationWarehouse AS DestinationWarehouse, 
                          DB.TotalNetAmount AS TotalNetAmount, 
                          DB.TotalTaxAmount AS TotalTaxAmount, 
                          DB.TotalAmount AS TotalAmount, 
                          DB.TaxPointDate AS TaxPointDate, 
                          ifnull(Items.Description, DB.ItemDescription) as ProductDescription,
			              DB.Guid as Guid
                     from 
                     documentsbodys as DB
                     lEFT JOIN xconfigdocumentstypes ON DB.DocumentTypeId = xconfigdocumentstypes.Id 
                     lEFT JOIN xconfigdocumentsseries ON DB.SerieId = xconfigdocumentsseries.Id 
                     left join Items ON db.ItemKeyId = Items.KeyId
                     left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id
                     left join XConfigTaxes ON DB.TaxId = XConfigTaxes.Id
                     WHERE 
                         (date(DB.CloseDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"') 
                             AND (date(DB.CloseDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')
                           and xconfigdocumentsseries.sourcebilling <> " + 4 + @" 
                            <<CERTIFICATIONNUMBER>> 
                             <<INVOICETYPE>>
                    union all
                    select 
                          DM.Id as Id, 
                          DM.Session as Session, 
                          DM.Shift as Shift, 
                          DM.Terminal as Terminal, 
                          DM.NumDocCX as NumDocCX, 
                          DM.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
                          DM.SerieId as SerieId, 
                          DM.Number as Number, 
                          DM.OrderNumber as OrderNumber, 
                          DM.SessionDate as SessionDate, 
                          DM.CreationUserId as CreationUserId, 
                          DM.CreationDate AS CreationDate, 
                          DM.CloseUserId AS CloseUserId, 
                          DM.CloseDate AS CloseDate, 
                          DM.SortNumber AS SortNumber, 
                          DM.SortLevel AS SortLevel, 
                          DM.EntityKeyId AS EntityKeyId, 
                          DM.ItemKeyId AS ItemKeyId, 
                          DM.ItemGroupId AS ItemGroupId, 
                          DM.ItemDescription AS ItemDescription, 
                          DM.ItemType AS ItemType, 
                          DM.Quantity AS Quantity, 
                          DM.RetailPrice AS RetailPrice, 
                          DM.TaxId AS TaxId, 
                          DM.TaxValue AS TaxValue, 
                          DM.Discount AS Discount, 
                          DM.DiscountValue AS DiscountValue, 
                          DM.TotalIncome AS TotalIncome, 
                          DM.TotalTaxes AS TotalTaxes, 
                          DM.TotalDiscounts AS TotalDiscounts, 
                          DM.HeaderDiscountAmount AS HeaderDiscountAmount, 
                          DM.Total AS Total, 
                          DM.PaymentType AS PaymentType, 
                          DM.Deleted AS Deleted, 
                          DM.DeletedDate AS DeletedDate, 
                          DM.Bar AS Bar, 
                          DM.DocumentTypeId AS DocumentTypeId, 
                          DM.IdShop AS IdShop, 
                          DM.ReasonsCancellation AS ReasonsCancellation, 
                          DM.Observation AS Observation, 
                          DM.IsOffer AS IsOffer, 
                          DM.SortKey AS SortKey, 
                          DM.HoldingTaxValue AS HoldingTaxValue, 
                          DM.TotalHoldingTaxes AS TotalHoldingTaxes, 
                          DM.CurrencyId AS CurrencyId, 
                          DM.CurrencyRate AS CurrencyRate, 
                          ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,
                          XConfigTaxes.TaxCode as TaxCode,
                          ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,
                          DM.NetPrice AS NetPrice, 
                          DM.OriginWarehouse AS OriginWarehouse, 
                          DM.DestinationWarehouse AS DestinationWarehouse, 
                          DM.TotalNetAmount AS TotalNetAmount, 
                          DM.TotalTaxAmount AS TotalTaxAmount, 
                          DM.TotalAmount AS TotalAmount, 
                          DM.TaxPointDate AS TaxPointDate, 
                          ifnull(Items.Description, DM.ItemDescription) as ProductDescription,
			              DM.Guid as Guid
                     from 
                     docbodysmanual as DM
                     lEFT JOIN xconfigdocumentstypes ON DM.DocumentTypeId = xconfigdocumentstypes.Id    
                     lEFT JOIN xconfigdocumentsseries ON DM.SerieId = xconfigdocumentsseries.Id 
                     left join Items ON DM.ItemKeyId = Items.KeyId
                     left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id
                     left join XConfigTaxes ON DM.TaxId = XConfigTaxes.Id
                     WHERE 
                         (date(DM.CloseDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"') 
                             AND (date(DM.CloseDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')  
                           and xconfigdocumentsseries.sourcebilling <> " + 4 + @"  
                            <<CERTIFICATIONNUMBER>>
                             <<INVOICETYPE>>
                     union all
                     select 
                          DC.Id as Id, 
                          DC.Session as Session, 
                          DC.Shift as Shift, 
                          DC.Terminal as Terminal, 
                          DC.NumDocCX as NumDocCX, 
                          DC.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
                          DC.SerieId as SerieId, 
                          DC.Number as Number, 
                          DC.OrderNumber as OrderNumber, 
                          DC.SessionDate as SessionDate, 
                          DC.CreationUserId as CreationUserId, 
                          DC.CreationDate AS CreationDate, 
                          DC.CloseUserId AS CloseUserId, 
                          DC.CloseDate AS CloseDate, 
                          DC.SortNumber AS SortNumber, 
                          DC.SortLevel AS SortLevel, 
                          DC.EntityKeyId AS EntityKeyId, 
                          DC.ItemKeyId AS ItemKeyId, 
                          DC.ItemGroupId AS ItemGroupId, 
                          DC.ItemDescription AS ItemDescription, 
                          DC.ItemType AS ItemType, 
                          DC.Quantity AS Quantity, 
                          DC.RetailPrice AS RetailPrice, 
                          DC.TaxId AS TaxId, 
                          DC.TaxValue AS TaxValue, 
                          DC.Discount AS Discount, 
                          DC.DiscountValue AS DiscountValue, 
                          DC.TotalIncome AS TotalIncome, 
                          DC.TotalTaxes AS TotalTaxes, 
                          DC.TotalDiscounts AS TotalDiscounts, 
                          DC.HeaderDiscountAmount AS HeaderDiscountAmount, 
                          DC.Total AS Total, 
                          DC.PaymentType AS PaymentType, 
                          DC.Deleted AS Deleted, 
                          DC.DeletedDate AS DeletedDate, 
                          DC.Bar AS Bar, 
                          DC.DocumentTypeId AS DocumentTypeId, 
                          DC.IdShop AS IdShop, 
                          DC.ReasonsCancellation AS ReasonsCancellation, 
                          DC.Observation AS Observation, 
                          DC.IsOffer AS IsOffer, 
                          DC.SortKey AS SortKey, 
                          DC.HoldingTaxValue AS HoldingTaxValue, 
                          DC.TotalHoldingTaxes AS TotalHoldingTaxes, 
                          DC.CurrencyId AS CurrencyId, 
                          DC.CurrencyRate AS CurrencyRate, 
                          ifnull(XconfigItemsUnits.Description, 'UNI') as UnitOfMeasure,
                          XConfigTaxes.TaxCode as TaxCode,
                          ifnull(XConfigTaxes.TaxType, 'IVA') as TaxType,
                          DC.NetPrice AS NetPrice, 
                          DC.OriginWarehouse AS OriginWarehouse, 
                          DC.DestinationWarehouse AS DestinationWarehouse, 
                          DC.TotalNetAmount AS TotalNetAmount, 
                          DC.TotalTaxAmount AS TotalTaxAmount, 
                          DC.TotalAmount AS TotalAmount, 
                          DC.TaxPointDate AS TaxPointDate, 
                          ifnull(Items.Description, DC.ItemDescription) as ProductDescription,
			              DC.Guid as Guid
                     from 
                     docbodyscanceled as DC
                     lEFT JOIN xconfigdocumentstypes ON DC.DocumentTypeId = xconfigdocumentstypes.Id    
                     lEFT JOIN xconfigdocumentsseries ON DC.SerieId = xconfigdocumentsseries.Id 
                     left join Items ON DC.ItemKeyId = Items.KeyId
                     left join XconfigItemsUnits ON Items.UnitOfSale = XconfigItemsUnits.Id
                     left join XConfigTaxes ON DC.TaxId = XConfigTaxes.Id
                     WHERE 
                         (date(DC.CloseDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"') 
                             AND (date(DC.CloseDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')    
                            and xconfigdocumentsseries.sourcebilling <> " + 4 + @"   
                            <<CERTIFICATIONNUMBER>>
                             <<INVOICETYPE>>
                    ) as DocView
            
                    
                    
                    left join
                 DocumentsReferences as DR ON DR.DestinationBodyGuid = DocView.Guid
		  LEFT JOIN
		  ( 
		  SELECT distinct Guid, DocumentTypeId,SerieId,Number,CloseDate 
		  FROM DocumentsBodys 
		  LEFT JOIN 
		  documentsreferences ON documentsbodys.Guid = documentsreferences.OriginBodyGuid 
		  WHERE documentsreferences.OriginBodyGuid IS NOT NULL group by Guid 
		   ) AS OriginDB ON DR.OriginBodyGuid = OriginDB.Guid 
		
		  LEFT JOIN
		  ( 
		 SELECT distinct Guid, DocumentTypeId,SerieId,Number,CloseDate,DocumentKeyId,DocReference
		 FROM DocumentsHeaders
		 LEFT JOIN
		 documentsreferences ON DocumentsHeaders.Guid = documentsreferences.OriginDocumentGuid
		 WHERE documentsreferences.OriginDocumentGuid IS NOT NULL group by Guid 
		   ) AS OriginDH ON OriginDH.Guid = DR.OriginDocumentGuid
			
                   WHERE DocView.ItemType <> 12 and DocView.ItemType <> 13 and DocView.TaxId <> 0;";

                // string.Replace replaces every occurrence, so the same type filter lands in all
                // three UNION branches; a marker left unreplaced would reach the database as
                // literal text.
                if (_isInvoices)
                {
                    // Invoice mode keeps lines whose document type has invoiceType FT, VD, NC, ND,
                    // FS or FR.
                    query = query.Replace("<<INVOICETYPE>>", " and (xconfigdocumentstypes.invoiceType = 'FT' or xconfigdocumentstypes.invoicetype = 'VD'  or xconfigdocumentstypes.invoicetype = 'NC' " + 
                        "or xconfigdocumentstypes.invoicetype = 'ND' or xconfigdocumentstypes.invoicetype = 'FS'  or xconfigdocumentstypes.invoicetype = 'FR')");
                }
                else
                {
                    // Any other call keeps lines whose invoiceType is GR, GT, GA, GC, GD, GAF, GDF
                    // or NGT, so every call returns exactly one of these two sets and never both.
                    query = query.Replace("<<INVOICETYPE>>", " AND (xconfigdocumentstypes.invoiceType = 'GR' OR xconfigdocumentstypes.invoicetype = 'GT'  OR xconfigdocumentstypes.invoicetype = 'GA' " +
                        "OR xconfigdocumentstypes.invoicetype = 'GC' OR xconfigdocumentstypes.invoicetype = 'GD'  OR xconfigdocumentstypes.invoicetype = 'GAF' OR xconfigdocumentstypes.invoicetype = 'GDF' OR xconfigdocumentstypes.invoicetype = 'NGT')");
                }

                // The certification filter is rebuilt from the parsed number rather than from the
                // incoming text, so only the formatted digits of a long reach the SQL.
                long certNumber;
                // NumberStyles.Integer accepts surrounding whitespace and a leading sign, so " 123
                // " becomes 123 and "-5" becomes -5; null, empty, "12a" or a value past the long
                // range fail to parse and give the text NULL.
                string certificationFilter = long.TryParse(certificationNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out certNumber)
                    ? certNumber.ToString(CultureInfo.InvariantCulture)
                    : "NULL";
                // With a parsed value the condition becomes "and
                // xconfigdocumentsseries.CertificationNumber = 123"; with NULL it becomes "=
                // NULL", which no row satisfies, so an unparsable certification number yields an
                // empty list rather than an error.
                query = query.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + certificationFilter);


                // The list is created before the reader is opened so the no-rows and null-reader
                // paths both return an empty list, keeping null reserved for failures.
                List<DocumentBodyBE> dadosCorpos = new List<DocumentBodyBE>();
                // The using block disposes the reader on every exit from the block, including the
                // returns inside it and any exception thrown while mapping rows.
                using (dtr = _currentDb.GetDataReader(query))
                {
                    // A null reader from GetDataReader, or a result with no rows, skips mapping
                    // and returns the empty list.
                    if (dtr != null && dtr.HasRows)
                    {
                        // Each Read advances one joined row; because of the reference join a
                        // single line can be read several times, once per matching reference.
                        while (dtr.Read())
                        {
                            // A fresh entity per row; columns that come back as NULL simply leave
                            // the matching property at whatever the DocumentBodyBE constructor
                            // set.
                            dadosCorpo = new DocumentBodyBE();
                            

                            // Ordinals are looked up by alias on every row, so each name here must
                            // match an alias in the outer select exactly or GetOrdinal throws and
                            // the whole call returns null.
                            int indexId = dtr.GetOrdinal("Guid");
                            if (!dtr.IsDBNull(indexId))
                            {
                                // Guid is stored as text and parsed here; malformed text makes
                                // Guid.Parse throw, which ends the loop and makes the method
                                // return null instead of a partial list.
                                dadosCorpo.Guid = Guid.Parse(dtr.GetString(indexId));
                            }

                            int index = dtr.GetOrdinal("Id");
                            if (!dtr.IsDBNull(index))
                            {
                                // The typed getters require the column to hold that exact type; an
                                // integer column holding another type throws InvalidCastException
                                // and takes the catch path.
                                dadosCorpo.Id = dtr.GetInt32(index);
                            }
                            int index1 = dtr.GetOrdinal("Session");
                            if (!dtr.IsDBNull(index1))
                            {
                                // Session, Shift and the following integer fields follow the same
                                // pattern: read only when not NULL, otherwise left at the entity's
                                // default.
                                dadosCorpo.Session = dtr.GetInt32(index1);
                            }
                            int index2 = dtr.GetOrdinal("Shift");
                            if (!dtr.IsDBNull(index2))
                            {
                                dadosCorpo.Shift = dtr.GetInt32(index2);
                            }
                            int index3 = dtr.GetOrdinal("SaleZoneAreaObjectId");
                            if (!dtr.IsDBNull(index3))
                            {
                                dadosCorpo.SaleZoneAreaObjectId = dtr.GetInt32(index3);
                            }
                            int index4 = dtr.GetOrdinal("SerieId");
                            if (!dtr.IsDBNull(index4))
                            {
                                // SerieId, Number and DocumentTypeId are also what the catch block
                                // writes to the log, so they identify the failing line when an
                                // error occurs later in the row.
                                dadosCorpo.SerieId = dtr.GetInt32(index4);
                            }
                            int index5 = dtr.GetOrdinal("Number");
                            if (!dtr.IsDBNull(index5))
                            {
                                dadosCorpo.Number = dtr.GetInt32(index5);
                            }
                            int index6 = dtr.GetOrdinal("DocumentTypeId");
                            if (!dtr.IsDBNull(index6))
                            {
                                dadosCorpo.DocumentTypeId = dtr.GetInt32(index6);
                            }
                            int index7 = dtr.GetOrdinal("SessionDate");
                            if (!dtr.IsDBNull(index7))
                            {
                                // SessionDate must be readable as a DateTime by the provider; text
                                // that it cannot convert throws and aborts the whole read.
                                dadosCorpo.SessionDate = dtr.GetDateTime(index7);
                            }
                            int index8 = dtr.GetOrdinal("CreationUserId");
                            if (!dtr.IsDBNull(index8))
                            {
                                dadosCorpo.CreationUserId = dtr.GetInt32(index8);
                            }
                            int index9 = dtr.GetOrdinal("CloseUserId");
                            if (!dtr.IsDBNull(index9))
                            {
                                dadosCorpo.CloseUserId = dtr.GetInt32(index9);
                            }
                            int index10 = dtr.GetOrdinal("SortNumber");
                            if (!dtr.IsDBNull(index10))
                            {
                                dadosCorpo.SortNumber = dtr.GetInt32(index10);
                            }
                            int index11 = dtr.GetOrdinal("SortLevel");
                            if (!dtr.IsDBNull(index11))
                            {
                                dadosCorpo.SortLevel = dtr.GetInt32(index11);
                            }
                            int index12 = dtr.GetOrdinal("EntityKeyId");
                            if (!dtr.IsDBNull(index12))
                            {
                                // EntityKeyId and ItemKeyId are read as strings, unlike the other
                                // key columns, which are read as Int32.
                                dadosCorpo.EntityKeyId = dtr.GetString(index12);
                            }
                            int index13 = dtr.GetOrdinal("ItemKeyId");
                            if (!dtr.IsDBNull(index13))
                            {
                                dadosCorpo.ItemKeyId = dtr.GetString(index13);
                            }
                            int index14 = dtr.GetOrdinal("ItemGroupId");
                            if (!dtr.IsDBNull(index14))
                            {
                                dadosCorpo.ItemGroupId = dtr.GetInt32(index14);
                            }
                            int index15 = dtr.GetOrdinal("ItemDescription");
                            if (!dtr.IsDBNull(index15))
                            {
                                dadosCorpo.ItemDescription = dtr.GetString(index15);
                            }
                            int index16 = dtr.GetOrdinal("ItemType");
                            if (!dtr.IsDBNull(index16))
                            {
                                dadosCorpo.ItemType = dtr.GetInt32(index16);
                            }
                            int index17 = dtr.GetOrdinal("Quantity");
                            if (!dtr.IsDBNull(index17))
                            {
                                // Quantity and the price and total columns are read as decimal, so
                                // columns stored as floating point must convert to decimal in the
                                // provider or the read fails.
                                dadosCorpo.Quantity = dtr.GetDecimal(index17);
                            }
                            int index18 = dtr.GetOrdinal("RetailPrice");
                            if (!dtr.IsDBNull(index18))
                            {
                                dadosCorpo.RetailPrice = dtr.GetDecimal(index18);
                            }
                            int index19 = dtr.GetOrdinal("TaxId");
                            if (!dtr.IsDBNull(index19))
                            {
                                dadosCorpo.TaxId = dtr.GetInt32(index19);
                            }
                            int index20 = dtr.GetOrdinal("TaxValue");
                            if (!dtr.IsDBNull(index20))
                            {
                                dadosCorpo.TaxValue = dtr.GetDecimal(index20);
                            }
                            int index21 = dtr.GetOrdinal("Discount");
                            if (!dtr.IsDBNull(index21))
                            {
                                // Discount is read as a string while DiscountValue below is the
                                // decimal amount, so both are carried separately on the entity.
                                dadosCorpo.Discount = dtr.GetString(index21);
                            }
                            int index22 = dtr.GetOrdinal("DiscountValue");
                            if (!dtr.IsDBNull(index22))
                            {
                                dadosCorpo.DiscountValue = dtr.GetDecimal(index22);
                            }
                            int index23 = dtr.GetOrdinal("TotalIncome");
                            if (!dtr.IsDBNull(index23))
                            {
                                dadosCorpo.TotalIncome = dtr.GetDecimal(index23);
                            }
                            int index24 = dtr.GetOrdinal("TotalTaxes");
                            if (!dtr.IsDBNull(index24))
                            {
                                dadosCorpo.TotalTaxes = dtr.GetDecimal(index24);
                            }
                            int index25 = dtr.GetOrdinal("TotalDiscounts");
                            if (!dtr.IsDBNull(index25))
                            {
                                dadosCorpo.TotalDiscounts = dtr.GetDecimal(index25);
                            }
                            int index26 = dtr.GetOrdinal("HeaderDiscountAmount");
                            if (!dtr.IsDBNull(index26))
                            {
                                dadosCorpo.HeaderDiscountAmount = dtr.GetDecimal(index26);
                            }
                            int index27 = dtr.GetOrdinal("Total");
                            if (!dtr.IsDBNull(index27))
                            {
                                dadosCorpo.Total = dtr.GetDecimal(index27);
                            }
                            int index28 = dtr.GetOrdinal("PaymentType");
                            if (!dtr.IsDBNull(index28))
                            {
                                dadosCorpo.PaymentType = dtr.GetInt32(index28);
                            }
                            int index29 = dtr.GetOrdinal("Deleted");
                            if (!dtr.IsDBNull(index29))
                            {
                                // Deleted is read as a boolean, so the stored value must be one
                                // the provider maps to bool.
                                dadosCorpo.Deleted = dtr.GetBoolean(index29);
                            }
                            int index31 = dtr.GetOrdinal("OrderNumber");
                            if (!dtr.IsDBNull(index31))
                            {
                                // The ordinal variables skip some numbers, but each still refers
                                // only to the column named in its own GetOrdinal call.
                                dadosCorpo.OrderNumber = dtr.GetInt32(index31);
                            }
                            int index32 = dtr.GetOrdinal("CreationDate");
                            if (!dtr.IsDBNull(index32))
                            {
                                dadosCorpo.CreationDate = dtr.GetDateTime(index32);
                            }
                            int index33 = dtr.GetOrdinal("CloseDate");
                            if (!dtr.IsDBNull(index33))
                            {
                                // The CloseDate column, which the date filter uses, is stored in
                                // the property named ClosedDate.
                                dadosCorpo.ClosedDate = dtr.GetDateTime(index33);
                            }
                            int index34 = dtr.GetOrdinal("DeletedDate");
                            if (!dtr.IsDBNull(index34))
                            {
                                dadosCorpo.DeletedDate = dtr.GetDateTime(index34);
                            }
                            int index35 = dtr.GetOrdinal("Terminal");
                            if (!dtr.IsDBNull(index35))
                            {
                                dadosCorpo.Terminal = dtr.GetInt32(index35);
                            }
                            int index36 = dtr.GetOrdinal("NumDocCX");
                            if (!dtr.IsDBNull(index36))
                            {
                                dadosCorpo.NumDocCX = dtr.GetInt32(index36);
                            }
                            int index39 = dtr.GetOrdinal("IdShop");
                            if (!dtr.IsDBNull(index39))
                            {
                                dadosCorpo.IdShop = dtr.GetInt32(index39);
                            }
                            int index40 = dtr.GetOrdinal("HoldingTaxValue");
                            if (!dtr.IsDBNull(index40))
                            {
                                dadosCorpo.HoldingTaxValue = dtr.GetDecimal(index40);
                            }
                            int index41 = dtr.GetOrdinal("TotalHoldingTaxes");
                            if (!dtr.IsDBNull(index41))
                            {
                                dadosCorpo.TotalHoldingTaxes = dtr.GetDecimal(index41);
                            }
                            int index42 = dtr.GetOrdinal("CurrencyId");
                            if (!dtr.IsDBNull(index42))
                            {
                                dadosCorpo.CurrencyId = dtr.GetInt32(index42);
                            }
                            int index43 = dtr.GetOrdinal("CurrencyRate");
                            if (!dtr.IsDBNull(index43))
                            {
                                dadosCorpo.CurrencyRate = dtr.GetDecimal(index43);
                            }

                            int indexb = dtr.GetOrdinal("UnitOfMeasure");
                            if (!dtr.IsDBNull(indexb))
                            {
                                // Because of the ifnull in the query, UnitOfMeasure is only NULL
                                // when the unit row exists with a NULL Description; a missing item
                                // or unit yields 'UNI'.
                                dadosCorpo.UnitOfMeasure = dtr.GetString(indexb);
                            }

                            int indexd = dtr.GetOrdinal("TaxCode");
                            if (!dtr.IsDBNull(indexd))
                            {
                                // TaxCode has no fallback in the query, so it stays unset whenever
                                // the tax row is missing.
                                dadosCorpo.TaxCode = dtr.GetString(indexd);
                            }

                            int indexe = dtr.GetOrdinal("TaxType");
                            if (!dtr.IsDBNull(indexe))
                            {
                                // TaxType reaches here as 'IVA' when the tax row is missing, so
                                // this property is normally set for every line.
                                dadosCorpo.TaxType = dtr.GetString(indexe);
                            }

                            int indexc = dtr.GetOrdinal("NetPrice");
                            if (!dtr.IsDBNull(indexc))
                            {
                                // NetPrice is read independently of RetailPrice and Discount; no
                                // price is recalculated here, each value is taken as stored.
                                dadosCorpo.NetPrice = dtr.GetDecimal(indexc);
                            }

                            int indexf = dtr.GetOrdinal("OriginWarehouse");
                            if (!dtr.IsDBNull(indexf))
                            {
                                // OriginWarehouse and DestinationWarehouse are integer columns
                                // copied as they are; a NULL leaves them at the entity default.
                                dadosCorpo.OriginWarehouse = dtr.GetInt32(indexf);
                            }

                            int indexg = dtr.GetOrdinal("DestinationWarehouse");
                            if (!dtr.IsDBNull(indexg))
                            {
                                dadosCorpo.DestinationWarehouse = dtr.GetInt32(indexg);
                            }

                            int indexh = dtr.GetOrdinal("TotalNetAmount");
                            if (!dtr.IsDBNull(indexh))
                            {
                                // TotalNetAmount, TotalTaxAmount and TotalAmount are copied as
                                // stored; no total is summed or checked against the others here.
                                dadosCorpo.TotalNetAmount = dtr.GetDecimal(indexh);
                            }

                            int indexi = dtr.GetOrdinal("TotalTaxAmount");
                            if (!dtr.IsDBNull(indexi))
                            {
                                dadosCorpo.TotalTaxAmount = dtr.GetDecimal(indexi);
                            }

                            int indexj = dtr.GetOrdinal("TotalAmount");
                            if (!dtr.IsDBNull(indexj))
                            {
                                dadosCorpo.TotalAmount = dtr.GetDecimal(indexj);
                            }

                            int indexk = dtr.GetOrdinal("TaxPointDate");
                            if (!dtr.IsDBNull(indexk))
                            {
                                // A stored TaxPointDate is used as is.
                                dadosCorpo.TaxPointDate = dtr.GetDateTime(indexk);
                            }
                            else
                            {
                                // When TaxPointDate is NULL the line gets this fixed value instead
                                // of the entity default, so every returned line carries a
                                // TaxPointDate.
                                dadosCorpo.TaxPointDate = new DateTime(1900, 1, 1);
                            }

                            int index9a = dtr.GetOrdinal("ProductDescription");
                            if (!dtr.IsDBNull(index9a))
                            {
                                // Read through the indexer and ToString, so any column type the
                                // provider returns becomes text here, unlike the typed getters
                                // used above.
                                dadosCorpo.ProductDescription = dtr["ProductDescription"].ToString();
                            }

                            // All origin columns come from left joins, so each can be NULL
                            // independently, for example when a reference names only a header or
                            // only a body.
                            int OriginDocReference = dtr.GetOrdinal("OriginDocReference");
                            int OriginXDTKeyId = dtr.GetOrdinal("OriginXDTKeyId");
                            int OriginDBDocumentTypeId = dtr.GetOrdinal("OriginDBDocumentTypeId");
                            int OriginDBSerieId = dtr.GetOrdinal("OriginDBSerieId");
                            int OriginDBNumber = dtr.GetOrdinal("OriginDBNumber");
                            int OrderDate = dtr.GetOrdinal("OrderDate");


                            // The header reference wins: when DocReference holds non-empty text,
                            // OriginatingON is built from it and the body-based origin columns are
                            // not used.
                            if (!dtr.IsDBNull(OriginDocReference) && !string.IsNullOrEmpty(dtr.GetString(OriginDocReference)))
                            {
                                // The reference text is handed to ExternalDocumentPrimaryKey
                                // through ConcatenatedString, and KeyId, Series and Number are
                                // read back from that structure.
                                CommonStructures.ExternalDocumentPrimaryKey kid;
                                kid = new CommonStructures.ExternalDocumentPrimaryKey();
                                kid.ConcatenatedString = dtr["OriginDocReference"].ToString();
                                // OriginatingON is written as "KeyId Series/Number", the same
                                // layout as the fallback branch below, so both branches produce
                                // one format.
                                dadosCorpo.OriginatingON = kid.KeyId + " " + kid.Series + "/" + kid.Number;
                                // OrderDate comes from OriginDB, which can be NULL when only a
                                // header matched. In that case OrderDate is left unset.
                                if (!dtr.IsDBNull(OrderDate))
                                    dadosCorpo.OrderDate = Convert.ToDateTime(dtr["OrderDate"].ToString());
                            }
                            else if(!dtr.IsDBNull(OriginXDTKeyId) && !dtr.IsDBNull(OriginDBDocumentTypeId) && !dtr.IsDBNull(OriginDBSerieId) && !dtr.IsDBNull(OriginDBNumber) && !dtr.IsDBNull(OrderDate))
                            {
                                // This branch runs only when all five origin columns are non-NULL,
                                // which needs both OriginDH and OriginDB to have matched; for key
                                // "FT", series 3 and number 42 the result is "FT 3/42". If neither
                                // branch applies, OriginatingON and OrderDate stay unset.
                                dadosCorpo.OriginatingON = dtr.GetString(OriginXDTKeyId) + " " + dtr.GetInt32(OriginDBSerieId) + "/" + dtr.GetInt32(OriginDBNumber);
                                // Here OrderDate is read with the typed getter, while the header
                                // branch converts the indexer text with Convert.ToDateTime.
                                dadosCorpo.OrderDate = dtr.GetDateTime(OrderDate);
                            }


                            // Rows are added in the order the database returns them; the query has
                            // no ORDER BY, so callers cannot rely on any particular order.
                            dadosCorpos.Add(dadosCorpo);
                        }

                        // The reader is closed before returning; the enclosing using then disposes
                        // it again, which adds no new effect.
                        if (!dtr.IsClosed)
                        {
                            dtr.Close(); 
                            dtr.Dispose();
                        }
                        // The list may hold more entries than distinct lines, because each
                        // matching reference produces its own row.
                        return dadosCorpos;
                    }
                    else
                        return dadosCorpos;
                }
            }
            catch (Exception e)
            {
                // The reader may already be closed by the time control reaches here, so IsClosed
                // is checked before closing and disposing it.
                if (dtr != null && !dtr.IsClosed)
                {
                    dtr.Close();
                    dtr.Dispose();
                }

                // Skipped when the failure happened before the first row was created; otherwise
                // the log names Id, type and Series/Number of the row in progress.
                if (dadosCorpo != null)
                    Log.Write("LASTBODY ID: " + dadosCorpo.Id + " - " + dadosCorpo.DocumentTypeId + " " + dadosCorpo.SerieId + "/" + dadosCorpo.Number);

                // The exception itself is logged after the row context so both entries appear
                // together.
                Log.Write(e);
                // Null signals failure, as distinct from the empty list returned when no line
                // matches, so callers must test for null before using the result.
                return null;
            }
        }

        #endregion
    }
}
