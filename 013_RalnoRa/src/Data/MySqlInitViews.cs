/*
 * Builds one MySQL script that creates or replaces the reporting views, and hands it to the shared
 * initializer machinery. The script is returned from GetExecuteCommands as a single string of
 * semicolon-separated statements. The views stack on each other. Base views merge rows from the
 * live, manual and canceled line or header tables with UNION ALL. Report views then join those to
 * the document-type, entity, user, item and tax tables. Amounts are signed according to the
 * document type's CashierFlow.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Each view is replaced with CREATE OR REPLACE, so running the script again redefines the
    /// views without failing on existing ones. Statement order matters because report views read
    /// from other views. AllSalesDetailsView comes before SalesDocumentsReportView.
    /// DocumentsDetailsNotCanceledView comes before DocumentsDetailsReportView.
    /// AllDocumentsDetailsView and AllDocumentsHeadersView come before their report views.
    /// </summary>
    public class MySqlInitViews : DatabaseInitializerBase
    {
        /// <summary>
        /// Passes the database access object and the DbScriptRunFromVersion.Version201735 marker to
        /// the base class, which decides when the script runs.
        /// </summary>
        public MySqlInitViews(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        /// <summary>
        /// Returns the ColumnCreationDictionary member as is; nothing in this class adds entries to
        /// it.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary() => ColumnCreationDictionary;

        /// <summary>
        /// Sign rule: CashierFlow 1 keeps a value, 2 negates it, and anything else gives 0, except
        /// in AllDocumentsDetailsReportView, where any flow other than 2 stays positive. A
        /// TotalAmount of 50 with Commission 10 gives CommissionAmount 5, or -5 under flow 2. In
        /// DocumentsDetailsNotCanceledView, TotalDiscounts becomes 0 when DiscountValue equals
        /// PaymentDivisionDiscount. Otherwise, with TotalDiscounts 5, Total 40 and
        /// PaymentDivisionDiscount 10, it becomes 5 - 4.00 = 1.00. Deleted is 1 only for
        /// DocBodysCanceled rows. The sales views filter on DocumentType = 0 after a LEFT JOIN, so
        /// lines with no matching document type drop out.
        /// </summary>
        public override string GetExecuteCommands() =>

            $@"CREATE OR REPLACE VIEW SalesDocumentDetailsView AS " +
            $@"  SELECT DocBodys.EntityKeyId, " +
            $@"      DocBodys.CreationUserId AS SalesmanId, " +
            $@"      DocBodys.ItemKeyId AS ItemKeyId, " +
            $@"      DocBodys.ItemGroupId AS ItemGroupId, " +
            $@"      DATE(DocBodys.CloseDate) AS Date, " +
            $@"      year(DocBodys.CloseDate) AS Year, " +
            $@"      month(DocBodys.CloseDate) AS Month, " +
            $@"      " +
            $@"       ( CASE " +
            $@"           WHEN Doctype.CashierFlow = 1 THEN( Round(DocBodys.Quantity,3) ) " +
            $@"     " +
	        $@"          WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * Round( DocBodys.Quantity,2)  )  " +
            $@"           ELSE 0 " +
            $@"        END ) " +
            $@"      AS Quantity, " +
            $@"      " +
            $@"       ( CASE " +
            $@"           WHEN Doctype.CashierFlow = 1 THEN( Round(DocBodys.TotalAmount,2) ) " +
            $@"     " +
	        $@"          WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * Round(DocBodys.TotalAmount,2)  )  " +
            $@"           ELSE 0 " +
            $@"       END )" +
            $@"      AS Total, " +
            $@"      " +
            $@"       ( CASE " +
            $@"           WHEN Doctype.CashierFlow = 1 THEN( Round(DocBodys.TotalNetAmount,2) ) " +
            $@"     " +
	        $@"          WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * Round(DocBodys.TotalNetAmount,2)  )  " +
            $@"            ELSE 0 " +
            $@"        END ) " +
            $@"      AS TotalNetAmount, " +
            $@"      " +
            $@"       ( CASE " +
            $@"           WHEN Doctype.CashierFlow = 1 THEN( Round(DocBodys.TotalTaxAmount,2) ) " +
            $@"     " +
	        $@"          WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * Round(DocBodys.TotalTaxAmount,2)  )  " +
            $@"           ELSE 0 " +
  	        $@"       END ) " +
            $@"      AS TotalTaxAmount " +
            $@"   FROM DocumentsBodys AS DocBodys " +
            $@"      LEFT JOIN xconfigdocumentstypes AS docType " +
  	        $@"          ON DocBodys.documenttypeid = doctype.id " +
            $@"  WHERE " +
            $@"      docType.DocumentType = 0;" +

            $@"CREATE OR REPLACE VIEW DocumentsDetailsNotCanceledView AS " +
            $@"  SELECT Id AS DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneAreaObjectId AS SaleZoneId, SerieId, " +
            $@"      Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"      ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId, TaxValue, Discount, DiscountValue, " +
            $@"      CASE WHEN DiscountValue = PaymentDivisionDiscount THEN 0 WHEN PaymentDivisionDiscount > 0 THEN Round(TotalDiscounts - round( (Total * (PaymentDivisionDiscount / 100) ), 2), 2) ELSE TotalDiscounts END AS TotalDiscounts, " +
            $@"      Total, PaymentType, CAST(0 AS UNSIGNED) AS Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"      IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, " +
            $@"      DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"      DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, HeaderDiscountAmount, Commission, " +
            $@"      StockFlow, StockBehavior, TotalAmount + TotalDiscounts AS TotalGrossAmount " +
            $@"   FROM DocumentsBodys " +
            $@"    UNION ALL " +
            $@"  SELECT Id AS DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneAreaObjectId AS SaleZoneId, SerieId, " +
            $@"      Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"      ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId, TaxValue, Discount, DiscountValue, " +
            $@"      CASE WHEN DiscountValue = PaymentDivisionDiscount THEN 0 WHEN PaymentDivisionDiscount > 0 THEN Round(TotalDiscounts - round( (Total * (PaymentDivisionDiscount / 100) ), 2), 2) ELSE TotalDiscounts END AS TotalDiscounts, " +
            $@"      Total, PaymentType, CAST(0 AS UNSIGNED) AS Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"      IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, " +
            $@"      DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"      DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, HeaderDiscountAmount, Commission, " +
            $@"      StockFlow, StockBehavior, TotalAmount + TotalDiscounts AS TotalGrossAmount " +
            $@"   FROM DocBodysManual " +
            $@"; " +

            $@"CREATE OR REPLACE VIEW ReceiptsDocumentsView AS " +
            $@"  SELECT  EntityKeyId, " +
            $@"            CreationUserId AS SalesmanId, " +
            $@"            DATE(CreationDate) AS Date, " +
            $@"            year(CreationDate) AS Year, " +
            $@"            month(CreationDate) AS Month, " +
            $@"            " +
            $@"              Total AS Total, " +
            $@"             TotalIncome as TotalNetAmount, " +
            $@"           TotalTaxes  AS TotalTaxAmount " +
            $@"    FROM ReceiptsHeaders WHERE Deleted = 0; " +
                                  
            $@"CREATE OR REPLACE VIEW AllSalesDetailsView AS " +
            $@"  SELECT AllSales.* FROM ( SELECT Terminal, SaleZoneAreaObjectId AS TableId, CloseDate, CreationDate, DocumentTypeId, SerieId, Number, EntityKeyId, CreationUserId, ItemKeyId, ItemDescription, ItemGroupId,ItemType,Quantity,RetailPrice,DiscountValue,TotalDiscounts,TaxId,TaxValue,TotalNetAmount,TotalTaxAmount,TotalAmount,IsOffer,CAST(0 AS UNSIGNED) AS Deleted,Commission FROM DocumentsBodys " +
            $@"      UNION ALL " +
            $@"  SELECT Terminal, SaleZoneAreaObjectId AS TableId, CloseDate, CreationDate, DocumentTypeId, SerieId, Number, EntityKeyId, CreationUserId, ItemKeyId, ItemDescription, ItemGroupId,ItemType,Quantity,RetailPrice,DiscountValue,TotalDiscounts,TaxId,TaxValue,TotalNetAmount,TotalTaxAmount,TotalAmount,IsOffer,CAST(1 AS UNSIGNED) AS Deleted,Commission FROM DocBodysCanceled " +
            $@"      UNION ALL " +
            $@"  SELECT Terminal, SaleZoneAreaObjectId AS TableId, CloseDate, CreationDate, DocumentTypeId, SerieId, Number, EntityKeyId, CreationUserId, ItemKeyId, ItemDescription, ItemGroupId,ItemType,Quantity,RetailPrice,DiscountValue,TotalDiscounts,TaxId,TaxValue,TotalNetAmount,TotalTaxAmount,TotalAmount,IsOffer,CAST(0 AS UNSIGNED) AS Deleted,Commission FROM DocBodysManual ) AS AllSales " +
            $@"      LEFt JOIN XConfigDocumentsTypes as doctype " +
            $@"            ON doctype.Id = AllSales.DocumentTypeId " +
            $@"    WHERE doctype.DocumentType = 0; " +

            $@"CREATE OR REPLACE VIEW SalesDocumentsReportView AS " +
            $@"SELECT " +
            $@"    Terminal, " +
            $@"    TableId, " +
            $@"    CloseDate, " +
            $@"    AllSalesDetailsView.CreationDate AS CreationDate, " +
            $@"    DocType.KeyId AS DocumentKeyId, " +
            $@"    DocType.Description AS DocumentDescription, " +
            $@"    SerieId, " +
            $@"    Number, " +
            $@"    EntityKeyId, " +
            $@"    Cust.Name AS EntityName, " +
            $@"    Cust.Vat AS EntityVat, " +
            $@"    CreationUserId, " +
            $@"    ItemKeyId, " +
            $@"    ItemDescription, " +
            $@"    ItemGroupId, " +
            $@"    ItemType, " +
            $@"    Quantity, " +
            $@"    RetailPrice, " +
            $@"    DiscountValue, " +
            $@"    TotalDiscounts, " +
            $@"    TaxId, " +
            $@"    Taxes.Description AS TaxDescription, " +
            $@"    TaxValue, " +
            $@"    CASE " +
            $@"      WHEN DocType.CashierFlow = 1 THEN ( AllSalesDetailsView.TotalNetAmount ) " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllSalesDetailsView.TotalNetAmount )  " +
            $@"      ELSE 0.000000 " +
            $@"   END " +
            $@"  AS TotalNetAmount, " +
            $@"  " +
            $@"   CASE " +
            $@"      WHEN DocType.CashierFlow = 1 THEN ( AllSalesDetailsView.TotalTaxAmount ) " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllSalesDetailsView.TotalTaxAmount )  " +
            $@"      ELSE 0.000000 " +
            $@"    END " +
            $@"  AS TotalTaxAmount, " +
            $@"  " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 1 THEN ( AllSalesDetailsView.TotalAmount ) " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllSalesDetailsView.TotalAmount )  " +
            $@"      ELSE 0.000000" +
            $@"  END " +
            $@"  AS TotalAmount, " +
            $@"  " +
            $@"  IsOffer, " +
            $@"  Deleted, " +
            $@"  Commission, " +
            $@"  CASE " +
            $@"       WHEN DocType.CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalAmount ) " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalAmount ) )  " +
            $@"      ELSE 0.000000 " +
            $@"   END " +
            $@"AS CommissionAmount, " +
            $@"CASE " +
            $@"      WHEN DocType.CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalNetAmount ) " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalNetAmount ) )  " +
            $@"      ELSE 0.000000 " +
            $@"   END " +
            $@"AS CommissionNetAmount FROM AllSalesDetailsView LEFt JOIN XConfigDocumentsTypes AS DocType " +
            $@"      ON DocType.Id = AllSalesDetailsView.DocumentTypeId LEFt JOIN Entities AS Cust " +
            $@"      ON Cust.KeyId = AllSalesDetailsView.EntityKeyId LEFt JOIN XConfigTaxes AS Taxes " +
            $@"      ON Taxes.Id = AllSalesDetailsView.TaxId " +
            $@"WHERE " +
            $@"        DocType.DocumentType = 0; " +

            $@"CREATE OR REPLACE VIEW AllDocumentsDetailsView AS " +
            $@"  SELECT Id AS DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneAreaObjectId AS SaleZoneId, SerieId, " +
            $@"          Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"          ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId, TaxValue, Discount, DiscountValue, " +
            $@"          TotalDiscounts, Total, PaymentType, CAST(0 AS UNSIGNED) AS Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"          IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, " +
            $@"          DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"          DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, HeaderDiscountAmount, Commission, " +
            $@"          StockFlow, StockBehavior " +
            $@"   FROM DocumentsBodys " +
            $@"      UNION ALL " +
            $@"  SELECT Id AS DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneAreaObjectId AS SaleZoneId, SerieId, " +
            $@"          Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"          ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId, TaxValue, Discount, DiscountValue, " +
            $@"          TotalDiscounts, Total, PaymentType, CAST(1 AS UNSIGNED) AS Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"          IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, " +
            $@"          DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"          DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, HeaderDiscountAmount, Commission, " +
            $@"          StockFlow, StockBehavior " +
            $@"   FROM DocBodysCanceled " +
            $@"      UNION ALL " +
            $@"  SELECT Id AS DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneAreaObjectId AS SaleZoneId, SerieId, " +
            $@"          Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"          ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId, TaxValue, Discount, DiscountValue, " +
            $@"          TotalDiscounts, Total, PaymentType, CAST(0 AS UNSIGNED) AS Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"          IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, " +
            $@"          DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"          DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, HeaderDiscountAmount, Commission, " +
            $@"          StockFlow, StockBehavior " +
            $@"   FROM DocBodysManual " +
            $@"; " +

            $@"CREATE OR REPLACE VIEW AllDocumentsDetailsReportView AS SELECT DocumentLineId, Session, Shift, Terminal, NumDocCX, SaleZoneId, SerieId, " +
            $@"       Number, SessionDate, CreationUserId, AllDocumentsDetailsView.CreationDate AS CreationDate, CloseUserId, CloseDate, EntityKeyId, ItemKeyId, " +
            $@"       ItemGroupId, ItemDescription, ItemType, RetailPrice, TaxId, TaxValue, AllDocumentsDetailsView.Discount AS Discount, " +
            $@"       DiscountValue, TotalDiscounts, PaymentType, Deleted, DeletedDate, Bar, DocumentTypeId, " +
            $@"       IdShop, Observation, IsOffer, SortKey, HoldingTaxValue, CurrencyId, CurrencyRate, " +
            $@"       DocumentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, " +
            $@"       DiscountPercent3, HeaderDiscountAmount, Commission, AllDocumentsDetailsView.StockFlow AS StockFlow, StockBehavior, " +
            $@"       date(CloseDate) AS Date, year(CloseDate) AS Year, month(CloseDate) AS Month, " +
            $@"       DocType.EntityType AS DocTypeEntityType, DocType.Description AS DocTypeDescription, " +
            $@"       DocType.KeyId AS DocTypeKeyId, DocType.DocumentType AS DocTypeDocumentType, DocType.CashierFlow AS DocTypeCashierFlow, " +
            $@"       DocType.InvoiceType AS DocTypeInvoiceType, DocType.StockBehaviour AS DocTypeStockBehaviour, " +
            $@"       Entity.EntityType AS EntityType, Entity.Name AS EntityName, Entity.Address AS EntityAddress, " +
            $@"       Entity.PostalCode AS EntityPostalCode, Entity.City AS EntityCity, Entity.State AS EntityState, " +
            $@"       Entity.Country AS EntityCountry, Entity.Vat AS EntityVat, Entity.SalesMan AS EntitySalesMan, " +
            $@"       Entity.SalesZoneId AS EntitySalesZoneId,   " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN round ( -1 * AllDocumentsDetailsView.Quantity, 2 ) " +
            $@"      ELSE round( AllDocumentsDetailsView.Quantity, 3 ) " +
            $@"  END AS Quantity, " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN round ( -1 * AllDocumentsDetailsView.TotalAmount, 2 ) " +
            $@"      ELSE round( AllDocumentsDetailsView.TotalAmount, 3 ) " +
            $@"  END AS Total, " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllDocumentsDetailsView.TotalNetAmount ) " +
            $@"      ELSE ( AllDocumentsDetailsView.TotalNetAmount )  " +
            $@"  END AS TotalNetAmount, " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllDocumentsDetailsView.TotalTaxAmount ) " +
            $@"      ELSE ( AllDocumentsDetailsView.TotalTaxAmount )  " +
            $@"  END AS TotalTaxAmount, " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllDocumentsDetailsView.TotalAmount ) " +
            $@"      ELSE ( AllDocumentsDetailsView.TotalAmount )  " +
            $@"  END AS TotalAmount, " +
            $@"  CASE " +
            $@"      WHEN DocType.CashierFlow = 2 THEN ( -1 * AllDocumentsDetailsView.TotalHoldingTaxes ) " +
            $@"      ELSE ( AllDocumentsDetailsView.TotalHoldingTaxes )  " +
            $@"  END AS TotalHoldingTaxes, " +
            $@"CASE " +
            $@"     WHEN DocType.CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalAmount ) ) " +
            $@"      ELSE ( ( Commission / 100 ) * TotalAmount ) " +
            $@"   END " +
            $@"AS CommissionAmount, " +
            $@"CASE " +
            $@"     WHEN DocType.CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalNetAmount ) ) " +
            $@"      ELSE ( ( Commission / 100 ) * TotalNetAmount ) " +
            $@"   END " +
            $@"AS CommissionNetAmount FROM AllDocumentsDetailsView LEFt JOIN XConfigDocumentsTypes AS DocType " +
            $@"      ON DocType.Id = AllDocumentsDetailsView.DocumentTypeId LEFt JOIN Entities AS Entity " +
            $@"      ON Entity.KeyId = AllDocumentsDetailsView.EntityKeyId ;" +

            $@"CREATE OR REPLACE VIEW AllDocumentsHeadersView AS " +
            $@"  SELECT Id AS DocumentId, Terminal, Session, Shift, SaleZoneAreaObjectId AS SaleZoneId, SerieId, Number, " +
            $@"          TotalCustomers, OsDate, CreationDate, CreationUserId, CloseUserId, CloseDate, EntityKeyId, " +
            $@"          EntityDescription, EntityAddress, EntityPostalCode, EntityCity, EntityState, EntityVat, " +
            $@"          CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalDiscounts, Total, PaymentType, " +
            $@"          Deleted, DocumentTypeId, Obs, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, " +
            $@"          UnloadPlaceDescription, CarrierDescription, HoldingTaxValue, TotalHoldingTaxes, " +
            $@"          DueValue, ATDocCodeID, NumberCopies, PaymentModeId, Guid, HasTaxIncludedPrices, DiscountPercent1, " +
            $@"          DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, TotalNetAmount, TotalTaxAmount, " +
            $@"          EntityAddressId, EntityCountry, CashierFlow, InvoiceType, DocumentKeyId, ExtraDocReference " +
            $@"   FROM DocumentsHeaders " +
            $@"      UNION ALL " +
            $@"  SELECT Id AS DocumentId, Terminal, Session, Shift, SaleZoneAreaObjectId AS SaleZoneId, SerieId, Number, " +
            $@"          TotalCustomers, OsDate, CreationDate, CreationUserId, CloseUserId, CloseDate, EntityKeyId, " +
            $@"          EntityDescription, EntityAddress, EntityPostalCode, EntityCity, EntityState, EntityVat, " +
            $@"          CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalDiscounts, Total, PaymentType, " +
            $@"          Deleted, DocumentTypeId, Obs, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, " +
            $@"          UnloadPlaceDescription, CarrierDescription, HoldingTaxValue, TotalHoldingTaxes, " +
            $@"          DueValue, ATDocCodeID, NumberCopies, PaymentModeId, Guid, HasTaxIncludedPrices, DiscountPercent1, " +
            $@"          DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, TotalNetAmount, TotalTaxAmount, " +
            $@"          EntityAddressId, EntityCountry, CashierFlow, InvoiceType, DocumentKeyId, ExtraDocReference " +
            $@"   FROM DocHeadersManual " +
            $@"      UNION ALL " +
            $@"  SELECT Id AS DocumentId, Terminal, Session, Shift, SaleZoneAreaObjectId AS SaleZoneId, SerieId, Number, " +
            $@"          TotalCustomers, OsDate, CreationDate, CreationUserId, CloseUserId, CloseDate, EntityKeyId, " +
            $@"          EntityDescription, EntityAddress, EntityPostalCode, EntityCity, EntityState, EntityVat, " +
            $@"          CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalDiscounts, Total, PaymentType, " +
            $@"          Deleted, DocumentTypeId, Obs, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, " +
            $@"          UnloadPlaceDescription, CarrierDescription, HoldingTaxValue, TotalHoldingTaxes, " +
            $@"          DueValue, ATDocCodeID, NumberCopies, PaymentModeId, Guid, HasTaxIncludedPrices, DiscountPercent1, " +
            $@"          DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, TotalNetAmount, TotalTaxAmount, " +
            $@"          EntityAddressId, EntityCountry, CashierFlow, InvoiceType, DocumentKeyId, ExtraDocReference " +
            $@"   FROM DocHeadersCanceled; " +

            $@"CREATE OR REPLACE VIEW AllDocumentsHeadersReportView AS SELECT DocumentId, Terminal, Session, Shift, SaleZoneId, SerieId, Number, " +
            $@"       TotalCustomers, OsDate, AllDocumentsHeadersView.CreationDate AS CreationDate, CreationUserId, CloseUserId, CloseDate, EntityKeyId, " +
            $@"       EntityDescription, EntityAddress, EntityPostalCode, EntityCity, EntityState, EntityVat, " +
            $@"       CurrencyId, CurrencyRate, AllDocumentsHeadersView.Discount AS Discount, DiscountValue, RoundValue, TotalDiscounts, Total, PaymentType, " +
            $@"       Deleted, DocumentTypeId, AllDocumentsHeadersView.Obs AS Obs, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, " +
            $@"       UnloadPlaceDescription, AllDocumentsHeadersView.CarrierDescription AS CarrierDescription, HoldingTaxValue, TotalHoldingTaxes, " +
            $@"       DueValue, ATDocCodeID, NumberCopies, PaymentModeId, Guid, HasTaxIncludedPrices, DiscountPercent1, " +
            $@"       DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, TotalNetAmount, TotalTaxAmount, " +
            $@"       EntityAddressId, EntityCountry, AllDocumentsHeadersView.CashierFlow AS CashierFlow, AllDocumentsHeadersView.InvoiceType AS InvoiceType, DocumentKeyId, ExtraDocReference, " +
            $@"      DocType.EntityType AS DocTypeEntityType, DocType.Description AS DocTypeDescription, " +
            $@"       DocType.KeyId AS DocTypeKeyId, DocType.DocumentType AS DocTypeDocumentType, DocType.StockBehaviour AS DocTypeStockBehaviour, " +
            $@"       Entity.EntityType AS EntityType, Entity.Name AS EntityName, Entity.SalesMan AS EntitySalesMan, Entity.SalesZoneId AS EntitySalesZoneId FROM AllDocumentsHeadersView LEFt JOIN XConfigDocumentsTypes AS DocType " +
            $@"      ON DocType.Id = AllDocumentsHeadersView.DocumentTypeId LEFt JOIN Entities AS Entity " +
            $@"      ON Entity.KeyId = AllDocumentsHeadersView.EntityKeyId ;" +

            $@"CREATE OR REPLACE VIEW DocumentsDetailsReportView AS SELECT DocumentLineId, Terminal, Number, SerieId, DocumentTypeId, CreationUserId, " +
            $@"       EntityKeyId, ItemKeyId, CloseDate, CurrencyId, CASE WHEN DocType.CashierFlow = 1 THEN ( DocBodys.TotalTaxAmount ) WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.TotalTaxAmount ) ELSE 0.000 END AS TotalTaxAmount, " +
            $@"       User.Id AS UserId, User.Name AS UserName, User.Commission AS UserCommision, " +
            $@"       Item.PurchasePrice AS ItemPurchasePrice, Item.PurchaseNetPrice AS ItemPurchaseNetPrice, " +
            $@"       Item.GroupId AS ItemGroupId, Item.Description AS ItemDescription, " +
            $@"       DocType.DocumentType AS DocTypeDocumentType, " +
            $@"       CASE " +
            $@"             WHEN DocType.CashierFlow = 1 THEN ( DocBodys.Quantity ) " +
            $@"             WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.Quantity ) " +
            $@"             ELSE 0.000 " +
            $@"         END AS Qnt, " +
            $@"        CASE " +
            $@"             WHEN DocType.CashierFlow = 1 THEN ( DocBodys.TotalGrossAmount ) " +
            $@"             WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.TotalGrossAmount ) " +
            $@"             ELSE 0.000 " +
            $@"         END AS TotalGrossAmount, " +
            $@"        CASE " +
            $@"             WHEN DocType.CashierFlow = 1 THEN ( DocBodys.TotalDiscounts ) " +
            $@"             WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.TotalDiscounts ) " +
            $@"             ELSE 0.000 " +
            $@"         END AS TotalDiscounts, " +
            $@"        CASE " +
            $@"             WHEN DocType.CashierFlow = 1 THEN ( DocBodys.TotalAmount ) " +
            $@"             WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.TotalAmount ) " +
            $@"             ELSE 0.000 " +
            $@"         END AS TotalAmount, " +
            $@"        CASE " +
            $@"             WHEN DocType.CashierFlow = 1 THEN ( DocBodys.TotalNetAmount ) " +
            $@"             WHEN DocType.CashierFlow = 2 THEN ( (-1) * DocBodys.TotalNetAmount ) " +
            $@"             ELSE 0.000 " +
            $@"         END AS TotalNetAmount " +
            $@"  FROM DocumentsDetailsNotCanceledView AS DocBodys LEFt JOIN Users AS User " +
            $@"      ON User.Id = DocBodys.CreationUserId LEFt JOIN XConfigDocumentsTypes AS DocType " +
            $@"      ON DocType.Id = DocBodys.DocumentTypeId LEFt JOIN Items AS Item " +
            $@"      ON Item.KeyId = DocBodys.ItemKeyId ;";

        /// <summary>
        /// No statements run after the views are created.
        /// </summary>
        public override string GetPostExecuteCommands() => string.Empty;
    }
}
