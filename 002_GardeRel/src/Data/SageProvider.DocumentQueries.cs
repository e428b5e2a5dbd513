/*
 * Builds SQL text for contacts, document headers, document lines, tax totals, receipts, payments,
 * item suppliers and stock documents, and hands each statement to GetDataTable, which returns the
 * result as a DataTable. Header queries take a list of document types and a starting year. Line
 * and detail queries take one document's type, series and number, so a caller can read a header
 * row and then fetch that document's lines. The shared _config.ExtConnection.ConnType picks the
 * SQL dialect where the engines differ. Customer contacts use a bound parameter, while the other
 * queries embed their values as literal text, with string values passed through EscapeSqlValue
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardeRel.Entities;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using MySql.Data;
using MySql.Data.MySqlClient;
using RalnoRa.Utils;
using System.Windows.Controls.Primitives;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Returns one row per email address and one row per telephone number for the persons of
        /// one party. The party is matched on Person.PartyID against customerId. Email rows carry
        /// NULL telephone columns, and telephone rows carry NULL email columns. For example, a
        /// person with two emails and one phone gives three rows, and a person with neither gives
        /// none.
        /// </summary>
        private System.Data.DataTable GetCustomerContacts(string customerId)
        {
            #region SQL

            // Both branches below assign sql, so it is always set before GetDataTable is called.
            string sql;

            // Holds the single customer id parameter. Each branch fills slot 0 with the parameter
            // class of its own provider.
            DbParameter[] paramArray = new DbParameter[1];

            // Only SQL Server takes the first branch. Every other connection type gets the
            // bracketed, parenthesised text and an OleDbParameter.
            if (_config.ExtConnection.ConnType == ExtConnType.SQLServer)
            {
                // UNION ALL needs both SELECTs to have the same column count and order, so the
                // NULL AS columns keep email and telephone values in fixed positions. The WHERE
                // tests on the joined tables' columns (> 0) reject the NULLs a LEFT JOIN yields
                // for unmatched rows, so each half acts like an inner join. ORDER BY only groups
                // rows by party and person; it does not fix whether a person's email rows come
                // before the phone rows.
                sql = @"SELECT 
                          	Person.PartyID AS PPartyId,
                          	Name, 
                          	Title, 
                          	Person.PersonID AS PPersonId, 
                          	PersonalIDNumber, 
                          	BirthDate, 
                          	Position, 
                          	Comments, 
                          	EmailAddressID, 
                          	EmailAddress, 
                          	NULL AS TelephoneTypeCode, 
                          	NULL AS TelephoneNumber
                          	FROM Person 
                          	LEFT JOIN EmailAddress AS EM ON EM.PartyID = Person.PartyID AND EM.PersonID = Person.PersonID
                          WHERE 
                          	EM.EmailAddressID > 0 AND Person.PersonID > 0 AND Person.PartyID = @p_customerId
                          UNION ALL
                          SELECT 
                          	Person.PartyID AS PPartyId,
                          	Name, 
                          	Title, 
                          	Person.PersonID AS PPersonId, 
                          	PersonalIDNumber, 
                          	BirthDate, 
                          	Position, 
                          	Comments, 
                          	NULL AS EmailAddressID, 
                          	NULL AS EmailAddress, 
                          	TelephoneTypeCode, 
                          	TelephoneNumber
                          FROM Person 
                          LEFT JOIN Telephone AS TP ON TP.PartyID = Person.PartyID AND TP.PersonID = Person.PersonID
                          WHERE 
                          	TP.PersonID > 0 AND Person.PersonID > 0 AND Person.PartyID = @p_customerId
                          ORDER BY PPartyId, PPersonId;";

                // The same named value fills both @p_customerId occurrences in the statement.
                paramArray[0] = new SqlParameter("@p_customerId", customerId);
            }
            else
            {
                // Name and Position are bracketed, and each join is wrapped in parentheses. Apart
                // from that, the statement matches the SQL Server text column for column.
                sql = @"SELECT 
                          	Person.PartyID AS PPartyId,
                          	[Name], 
                          	Title, 
                          	Person.PersonID AS PPersonId, 
                          	PersonalIDNumber, 
                          	BirthDate, 
                          	[Position], 
                          	Comments, 
                          	EmailAddressID, 
                          	EmailAddress, 
                          	NULL AS TelephoneTypeCode, 
                          	NULL AS TelephoneNumber
                          	FROM ( Person 
                          	LEFT JOIN EmailAddress AS EM ON EM.PartyID = Person.PartyID AND EM.PersonID = Person.PersonID)
                          WHERE 
                          	EM.EmailAddressID > 0 AND Person.PersonID > 0 AND Person.PartyID = @p_customerId
                          UNION ALL
                          SELECT 
                          	Person.PartyID AS PPartyId,
                          	[Name], 
                          	Title, 
                          	Person.PersonID AS PPersonId, 
                          	PersonalIDNumber, 
                          	BirthDate, 
                          	[Position], 
                          	Comments, 
                          	NULL AS EmailAddressID, 
                          	NULL AS EmailAddress, 
                          	TelephoneTypeCode, 
                          	TelephoneNumber
                          FROM ( Person 
                          LEFT JOIN Telephone AS TP ON TP.PartyID = Person.PartyID AND TP.PersonID = Person.PersonID )
                          WHERE 
                          	TP.PersonID > 0 AND Person.PersonID > 0 AND Person.PartyID = @p_customerId
                          ORDER BY PPartyId, PPersonId;";

                // Built with the same name as the SQL Server parameter, so the query text can keep
                // @p_customerId.
                paramArray[0] = new OleDbParameter("@p_customerId", customerId);
            }
            #endregion

            // The parameter array goes along with the SQL; the other query methods here pass SQL
            // alone.
            return GetDataTable(sql, paramArray);
        }

        /// <summary>
        /// Returns sales document headers of the given types that were created in or after year, or
        /// that still have a pending ledger balance, or that received a non-zero payment from year
        /// on. Each row also carries its tender columns, a total of later payments (paidAfter) and
        /// the cumulative discount columns.
        /// </summary>
        private System.Data.DataTable GetSalesDocuments(IEnumerable<string> documentTypes, int year)
        {
            #region sqlWhere
            // Builds the body of the IN list. For example, the types FA and NC produce "'FA' ,
            // 'NC' ". An empty sequence leaves the string empty, so the query text then contains
            // IN().
            string sqlWhere = "";
            // Each value is escaped and wrapped in single quotes, so it becomes a SQL string
            // literal inside the IN list.
            foreach(var type in documentTypes)
            {
                // Compares by value with the first element, and First() enumerates the sequence
                // again on each pass. A later value equal to the first also takes this branch, so
                // it is written without a leading comma.
                if (type.Equals(documentTypes.First()))
                {
                    // The first literal gets no comma. Every literal is followed by a space.
                    sqlWhere += '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
                else
                {
                    // Every later literal is preceded by a comma separator.
                    sqlWhere += ", " + '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
            }
            #endregion sqlWhere
            #region PCDSQLString
            // This text is put in the select list at {2}. It ends with a comma, so it stays
            // separated from the TotalFreightAmountWithTax column that follows it in the template.
            var sqlPCDString = String.Empty;
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
            {
                sqlPCDString = @"SaleTransaction.PaymentCumulativeDiscountPercent1, SaleTransaction.PaymentCumulativeDiscountPercent2, SaleTransaction.PaymentCumulativeDiscountPercent3,";
            }
            else
            {
                sqlPCDString = @"SaleTransaction.PaymentCumulativeDiscountPercent1, SaleTransaction.PaymentCumulativeDiscountPercent2, SaleTransaction.PaymentCumulativeDiscountPercent3,";
            }
            #endregion
            #region sqlString
            // {0} is the IN list and {2} the discount columns. {1} is the year and is used twice:
            // for payment transactions in the PA subquery and for document creation in the outer
            // WHERE. The ledger subquery sums TotalPendingAmount per document from
            // CustomerLedgerAccount. PA sums TotalPayedAmount from account transaction details,
            // keyed by DocSerial/DocID/DocNumber back to the sale, counting only transactions
            // created from year on. HAVING drops zero sums, so paidAfter is NULL when there was no
            // non-zero payment. For example, with year 2023, a 2021 invoice with a pending sum of
            // 50 is returned, while a 2021 invoice with zero pending and no later payments is not.
            // The joins are nested in parentheses, the same grouping the OleDb text elsewhere in
            // this file uses.
            string sql = string.Format(
                @"SELECT
                    SaleTransaction.TransDocument,
                    SaleTransaction.TransSerial,
                    SaleTransaction.TransDocNumber,
                    SaleTransaction.CreateDate,
                    SaleTransaction.CreateTime,
                    SaleTransaction.PartyID, 
		            SaleTransaction.PartyFederalTaxID, 
		            SaleTransaction.PartyName, 
		            SaleTransaction.PartyAddress1, 
		            SaleTransaction.PartyAddress2, 
		            SaleTransaction.PartyCountryID, 
		            SaleTransaction.PartyPostalCode,
                    SaleTransaction.SalesmanID,
                    SaleTransaction.PaymentID,
                    SaleTransaction.CarrierDescription,
                    SaleTransaction.DefaultWarehouse,
                    SaleTransaction.DeferredPaymentDate,
                    SaleTransaction.LoadPlaceDateTime,
                    SaleTransaction.ShipToAddressDetailLine1,
                    SaleTransaction.ShipToAddressDetailLine2,
                    SaleTransaction.ShipToPostalCode,
                    SaleTransaction.ShipToCountryID,
                    SaleTransaction.UnloadPlaceDateTime,
                    SaleTransaction.ShipFromAddressDetailLine1,
                    SaleTransaction.ShipFromAddressDetailLine2,
                    SaleTransaction.ShipFromPostalCode,
                    SaleTransaction.ShipFromCountryID,
                    SaleTransaction.TransactionTaxIncluded,
                    SaleTransaction.ContractReferenceNumber,
                    {2}
                    SaleTransaction.TotalFreightAmountWithTax,
                    SaleTransaction.ActualDeliveryDate,
                    SaleTransaction.TotalAdjustmentAmount,
                    SaleTransaction.OriginatingON,
                    SaleTransaction.TransStatus,
                    Tender.TenderID,
                    Tender.TenderType,
                    Tender.SAFTPaymentMechanism,
                    SaleTransaction.TransactionCreditSale,
                    SaleTransaction.TotalAmount,
                    SaleTransaction.TotalFreightAmount,
                    SaleTransaction.RetentionTax,
                    SaleTransaction.TotalRetentionAmount,
                    SaleTransaction.Signature,
                    SaleTransaction.SignatureControl,
                    SaleTransaction.SoftwareCertificateNumber,
                    SaleTransaction.FreightTaxableGroupID,
		            PA.paidAfter,
                    SaleTransaction.CurrencyFactor
                FROM
                (
                    (
                        SaleTransaction
                        LEFT JOIN 
		                (
		                    SELECT TransSerial, TransDocument, TransDocNumber, Sum(TotalPendingAmount) AS TPA FROM CustomerLedgerAccount
		                    GROUP BY TransSerial, TransDocument, TransDocNumber
		                ) AS ledger ON SaleTransaction.TransSerial = ledger.TransSerial AND SaleTransaction.TransDocument = ledger.TransDocument AND SaleTransaction.TransDocNumber = ledger.TransDocNumber
                    )
		            LEFT JOIN
                    (
		                    SELECT 
			                details.DocSerial, 
			                details.DocID,
			                details.DocNumber, 
			                SUM(TotalPayedAmount) AS paidAfter
			                FROM AccountTransaction AS accountTrans INNER JOIN AccountTransactionDetails as details on accountTrans.TransSerial = details.TransSerial AND accountTrans.TransDocument = details.TransDocument AND accountTrans.TransDocNumber = details.TransDocNumber
		                    WHERE YEAR(accountTrans.CreateDate) >= {1}
		                    GROUP BY details.DocSerial, details.DocID, details.DocNumber
		                    HAVING SUM(TotalPayedAmount) <> 0
		            ) AS PA ON SaleTransaction.TransSerial = PA.DocSerial AND SaleTransaction.TransDocument = PA.DocID AND SaleTransaction.TransDocNumber = PA.DocNumber
                )
		        LEFT JOIN Tender AS Tender ON Tender.TenderID = SaleTransaction.TenderID
                WHERE SaleTransaction.TransDocument IN({0}) AND (Year(SaleTransaction.CreateDate) >= {1} OR ledger.TPA <> 0 OR PA.paidAfter IS NOT NULL) ORDER BY SaleTransaction.CreateDate, SaleTransaction.CreateTime", sqlWhere,
                year,
                sqlPCDString);
            #endregion sqlString
            // Rows come back in creation date and time order.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Works like GetSalesDocuments, but over BuyTransaction, with pending balances taken from
        /// SupplierLedgerAccount. A purchase header is kept when it was created in or after year,
        /// has a non-zero pending sum, or has a non-zero payment recorded from year on.
        /// </summary>
        private System.Data.DataTable GetPurchaseDocuments(IEnumerable<string> documentTypes, int year)
        {
            #region sqlWhere
            // Builds the same quoted, comma-separated IN list as the sales version. For example,
            // the types VFA and VNC give "'VFA' , 'VNC' ".
            string sqlWhere = "";
            foreach(var type in documentTypes)
            {
                // A value equal to the first element, wherever it appears, is written without a
                // leading comma.
                if (type.Equals(documentTypes.First()))
                {
                    sqlWhere += '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
                else
                {
                    sqlWhere += ", " + '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
            }
            #endregion sqlWhere
            #region PCDSQLString
            // Filled into {2}. The trailing comma separates it from the next column in the
            // template.
            var sqlPCDString = String.Empty;
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
            {
                sqlPCDString = @"BuyTransaction.PaymentCumulativeDiscountPercent1, BuyTransaction.PaymentCumulativeDiscountPercent2, BuyTransaction.PaymentCumulativeDiscountPercent3,";
            }
            else
            {
                sqlPCDString = @"BuyTransaction.PaymentCumulativeDiscountPercent1, BuyTransaction.PaymentCumulativeDiscountPercent2, BuyTransaction.PaymentCumulativeDiscountPercent3,";
            }
            #endregion
            #region sqlString
            // In the pa subquery, the header table AccountTransaction carries the alias
            // AccountTransactionDetails, and atd is the real details table. The YEAR filter
            // therefore tests the payment header's CreateDate, and the grouping keys come from the
            // details rows that point back at the purchase document. {1} again limits both the
            // payments and the outer creation-year test.
            string sql = string.Format(
                @"SELECT
                    BuyTransaction.TransDocument,
                    BuyTransaction.TransSerial,
                    BuyTransaction.TransDocNumber,
                    BuyTransaction.CreateDate,
                    BuyTransaction.CreateTime,
                    BuyTransaction.PartyID, 
		            BuyTransaction.PartyFederalTaxID, 
		            BuyTransaction.PartyName, 
		            BuyTransaction.PartyAddress1, 
		            BuyTransaction.PartyAddress2, 
		            BuyTransaction.PartyCountryID, 
		            BuyTransaction.PartyPostalCode,
                    BuyTransaction.SalesmanID,
                    BuyTransaction.PaymentID,
                    BuyTransaction.CarrierDescription,
                    BuyTransaction.DefaultWarehouse,
                    BuyTransaction.DeferredPaymentDate,
                    BuyTransaction.LoadPlaceDateTime,
                    BuyTransaction.ShipToAddressDetailLine1,
                    BuyTransaction.ShipToAddressDetailLine2,
                    BuyTransaction.ShipToPostalCode,
                    BuyTransaction.ShipToCountryID,
                    BuyTransaction.UnloadPlaceDateTime,
                    BuyTransaction.ShipFromAddressDetailLine1,
                    BuyTransaction.ShipFromAddressDetailLine2,
                    BuyTransaction.ShipFromPostalCode,
                    BuyTransaction.ShipFromCountryID,
                    BuyTransaction.TransactionTaxIncluded,
                    BuyTransaction.ContractReferenceNumber,
                    {2}
                    BuyTransaction.TotalFreightAmountWithTax,
                    BuyTransaction.ActualDeliveryDate,
                    BuyTransaction.TotalAdjustmentAmount,
                    BuyTransaction.OriginatingON,
                    BuyTransaction.TransStatus,
                    Tender.TenderID,
                    Tender.TenderType,
                    Tender.SAFTPaymentMechanism,
                    BuyTransaction.TransactionCreditSale,
                    BuyTransaction.TotalAmount,
                    BuyTransaction.TotalFreightAmount,
                    BuyTransaction.RetentionTax,
                    BuyTransaction.TotalRetentionAmount,
                    BuyTransaction.Signature,
                    BuyTransaction.SignatureControl,
                    BuyTransaction.SoftwareCertificateNumber,
                    BuyTransaction.FreightTaxableGroupID,
		            pa.paidAfter,
                    BuyTransaction.CurrencyFactor
                FROM 
                (
                    (
                        BuyTransaction
                        LEFT JOIN 
		                (
		                    SELECT TransSerial, TransDocument, TransDocNumber, Sum(TotalPendingAmount) AS TPA FROM SupplierLedgerAccount
		                    GROUP BY TransSerial, TransDocument, TransDocNumber
		                ) AS ledger ON BuyTransaction.TransSerial = ledger.TransSerial AND BuyTransaction.TransDocument = ledger.TransDocument AND BuyTransaction.TransDocNumber = ledger.TransDocNumber
                    )  
		            LEFT JOIN
		            (
		                SELECT 
			                atd.DocSerial, 
			                atd.DocID,
			                atd.DocNumber, 
			            SUM(TotalPayedAmount) AS paidAfter
			            FROM AccountTransaction AS AccountTransactionDetails INNER JOIN AccountTransactionDetails as atd on AccountTransactionDetails.TransSerial = atd.TransSerial AND AccountTransactionDetails.TransDocument = atd.TransDocument AND  AccountTransactionDetails.TransDocNumber = atd.TransDocNumber
		                WHERE YEAR(AccountTransactionDetails.CreateDate) >= {1}
		                GROUP BY
			                atd.DocSerial, 
			                atd.DocID,
			                atd.DocNumber
		                HAVING SUM(TotalPayedAmount) <> 0
		            ) AS pa ON BuyTransaction.TransSerial = pa.DocSerial AND BuyTransaction.TransDocument = pa.DocID AND BuyTransaction.TransDocNumber = PA.DocNumber
		        )
                LEFT JOIN Tender AS Tender ON Tender.TenderID = BuyTransaction.TenderID
                WHERE BuyTransaction.TransDocument IN({0}) AND (Year(BuyTransaction.CreateDate) >= {1} OR Ledger.TPA <> 0 OR pa.paidAfter IS NOT NULL) ORDER BY BuyTransaction.CreateDate, BuyTransaction.CreateTime", sqlWhere, year, sqlPCDString);
            #endregion sqlString
            // Purchase headers are returned in creation date and time order, the same order as
            // sales.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Prefixes each supplier id with F, so supplier 12 becomes RSupplierID F12. SQL Server
        /// needs CAST and +, MySQL CONCAT, while Access concatenates with &amp;.
        /// </summary>
        private DataTable GetAllItemSuppliers()
        {
            string sql;
            // Only the SQL Server and MySQL types have their own branches. Every other connection
            // type gets the & concatenation text.
            if (_config.ExtConnection.ConnType == ExtConnType.SQLServer)
            {
                // A CAST to VARCHAR without a length uses SQL Server's default length of 30, which
                // is enough for an integer supplier id.
                sql = @"SELECT ItemID, SizeID, 'F' + CAST(SupplierID AS VARCHAR) AS RSupplierID, ReorderID, CostPrice, TaxIncludedCostPrice, CostPriceDate, CurrencyID, CurrencyExchange, Discount1, Discount2, Discount3, MinOrder
                             FROM ItemSupplier;";
            }
            else if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
            {
                sql = @"SELECT ItemID, SizeID, CONCAT('F', SupplierID) AS RSupplierID, ReorderID, CostPrice, TaxIncludedCostPrice, CostPriceDate, CurrencyID, CurrencyExchange, Discount1, Discount2, Discount3, MinOrder
                             FROM ItemSupplier;";
            }
            else
            {
                sql = @"SELECT ItemID, SizeID, 'F' & SupplierID AS RSupplierID, ReorderID, CostPrice, TaxIncludedCostPrice, CostPriceDate, CurrencyID, CurrencyExchange, Discount1, Discount2, Discount3, MinOrder
                             FROM ItemSupplier;";
            }
            // There is no WHERE clause, so the result has one row for each ItemSupplier row.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns stock transfer or adjustment headers of the given types created in or after
        /// year, leaving out rows whose TransStatus is 1. Unlike the sales and purchase queries,
        /// there is no pending-balance or later-payment test, so only the creation year decides.
        /// </summary>
        private System.Data.DataTable GetStockDocuments(IEnumerable<string> documentTypes, int year)
        {
            #region sqlWhere
            // Same IN list construction as the sales and purchase methods, including the
            // empty-sequence and repeated-first-value behaviour.
            string sqlWhere = "";
            foreach(var type in documentTypes)
            {
                if (type.Equals(documentTypes.First()))
                {
                    sqlWhere += '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
                else
                {
                    sqlWhere += ", " + '\'' + EscapeSqlValue(type) + '\'' + " ";
                }
            }
            #endregion sqlWhere
            #region sqlString
            // The LEFT JOIN adds TransactionNatureID from Documents, matched on the document type.
            // A type with no Documents row still returns its headers, with NULL in that column.
            // The other columns are unqualified, so they resolve to StockTransaction only while
            // Documents has no column of the same name.
            string sql = string.Format(
                @"SELECT
                    TransSerial,
                    TransDocument,
                    TransDocNumber,
                    CreateDate,
                    CreateTime,
                    ContractReferenceNumber,
                    TransactionTaxIncluded,
                    WarehouseReceipt,
                    WarehouseOutgoing,
                    ActualDeliveryDate,
                    TransStatus,
                    Documents.TransactionNatureID
                FROM StockTransaction
                    LEFT JOIN Documents on Documents.TransDocumentID = StockTransaction.TransDocument
                WHERE TransDocument IN({0}) AND Year(CreateDate) >= {1} AND
                      TransStatus <> 1
                ORDER BY CreateDate, CreateTime", sqlWhere, year);
            #endregion sqlString
            // Stock headers are returned oldest first by CreateDate and CreateTime.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns the lines of one sales document, each with its tax rate, zone type and stock
        /// counter. transDocument goes into {0} and serie into {1}, both as quoted escaped
        /// literals. number goes into {2} unquoted.
        /// </summary>
        private System.Data.DataTable GetSaleDetails(string transDocument, string serie, int number)
        {
            #region sqlString
            // The TaxTransactionDetail join is INNER, so a line with no matching tax detail is
            // dropped. The ItemId condition is waived for sub-lines (LineItemSubID > 0), which
            // then match their parent line's tax detail by LineItemID alone. The INNER join to
            // TaxGroup together with SecondHandTaxRegimen = 0 leaves out lines whose tax group has
            // that flag set. StockHistory is a LEFT JOIN, so StockCounter is NULL without history.
            // A line with several matching tax or stock rows appears once per match.
            string sql = string.Format(
            @"
            SELECT
                SaleTransactionDetails.ItemID,
            	SaleTransactionDetails.LineItemID,
            	SaleTransactionDetails.LineItemSubID,
                SaleTransactionDetails.ItemType,
                SaleTransactionDetails.ColorID,
                SaleTransactionDetails.SizeID,
                SaleTransactionDetails.Description,
                SaleTransactionDetails.Quantity,
                SaleTransactionDetails.UnitPrice,
                SaleTransactionDetails.TaxIncludedPrice,
                SaleTransactionDetails.DiscountPercent,
                SaleTransactionDetails.TaxableGroupID,
                TTD.TaxRate,
                STH.StockCounter,
                SaleTransactionDetails.CurrencyFactor,
                SaleTransactionDetails.RetentionTax,
                TTD.ZoneType
            FROM (( SaleTransactionDetails
                INNER JOIN TaxTransactionDetail AS TTD ON SaleTransactionDetails.TransDocument = TTD.TransDocument AND SaleTransactionDetails.TransSerial = TTD.TransSerial AND SaleTransactionDetails.TransDocNumber = TTD.TransDocNumber AND SaleTransactionDetails.LineItemID = TTD.LineItemID AND (SaleTransactionDetails.ItemId = TTD.ItemId OR SaleTransactionDetails.LineItemSubID > 0))
                INNER JOIN TaxGroup AS TG ON TTD.TaxGroupID = TG.TaxGroupID)                
                LEFT JOIN StockHistory  AS STH ON SaleTransactionDetails.TransDocument = STH.TransDocument AND SaleTransactionDetails.TransDocNumber = STH.TransDocNumber AND SaleTransactionDetails.TransSerial = STh.TransSerial AND SaleTransactionDetails.LineItemID = STH.LineItemID AND SaleTransactionDetails.ItemId = STH.ItemId
            WHERE SaleTransactionDetails.TransDocument = '{0}' AND SaleTransactionDetails.TransSerial = '{1}' AND SaleTransactionDetails.TransDocNumber = {2} AND
			      TG.SecondHandTaxRegimen = 0
            ORDER BY SaleTransactionDetails.LineItemID, SaleTransactionDetails.LineItemSubID", EscapeSqlValue(transDocument), EscapeSqlValue(serie), number);
            #endregion sqlString
            // Rows are ordered by LineItemID, then LineItemSubID, so sub-lines follow their parent
            // line.
            return GetDataTable(sql);
        }
        /// <summary>
        /// Returns the per-tax-group totals of one document: net and tax amounts, plus their
        /// chargeable parts, in CreateDate order.
        /// </summary>
        private System.Data.DataTable GetTaxTransaction(string transDocument, string serie, int number)
        {
            #region sqlString
            // The series and document type are escaped and quoted. The number is embedded as a
            // bare integer.
            string sql = string.Format(
                @"SELECT TaxGroupID, TaxSequenceID, TaxRate, TotalNetAmount, TotalTaxAmount, TotalNetChargeableAmount, TotalTaxChargeableAmount FROM TaxTransaction WHERE TransDocument = '{0}' AND TransSerial = '{1}' AND TransDocNumber = {2} ORDER BY CreateDate", EscapeSqlValue(transDocument), EscapeSqlValue(serie), number);
            #endregion sqlString
            return GetDataTable(sql);
        }
        /// <summary>
        /// Returns the lines of one voided document from PostVoidTransaction, with the same columns
        /// as GetSaleDetails. Both joins here are LEFT, so a line without tax detail is kept with
        /// NULL TaxRate and ZoneType. The tax-detail match always requires an equal ItemId, and
        /// there is no second-hand tax group filter.
        /// </summary>
        private System.Data.DataTable GetPostVoidTransaction(string transDocument, string serie, int number)
        {
            #region sqlString
            // The document is identified by type {0}, series {1} and number {2}. The result is
            // ordered by line and then sub-line.
            string sql = string.Format(
                @"SELECT
	                PostVoidTransaction.ItemID,
                    PostVoidTransaction.LineItemID,
            	    PostVoidTransaction.LineItemSubID,
                    PostVoidTransaction.ItemType,
                    PostVoidTransaction.ColorID,
                    PostVoidTransaction.SizeID,
	                PostVoidTransaction.Description,
	                PostVoidTransaction.Quantity,
	                PostVoidTransaction.UnitPrice,
	                PostVoidTransaction.TaxIncludedPrice,
	                PostVoidTransaction.DiscountPercent,
	                PostVoidTransaction.TaxableGroupID,
	                TTD.TaxRate,
	                STH.StockCounter,
                    PostVoidTransaction.CurrencyFactor,
                    PostVoidTransaction.RetentionTax,
                    TTD.ZoneType
                FROM
                (
                    PostVoidTransaction
                    LEFT JOIN TaxTransactionDetail AS TTD ON PostVoidTransaction.TransDocument = TTD.TransDocument AND PostVoidTransaction.TransSerial = TTD.TransSerial AND PostVoidTransaction.TransDocNumber = TTD.TransDocNumber AND PostVoidTransaction.LineItemID = TTD.LineItemID AND PostVoidTransaction.ItemId = TTD.ItemId
                )
                LEFT JOIN StockHistory  AS STH ON PostVoidTransaction.TransDocument = STH.TransDocument AND PostVoidTransaction.TransDocNumber = STH.TransDocNumber AND PostVoidTransaction.TransSerial = STh.TransSerial AND PostVoidTransaction.LineItemID = STH.LineItemID AND PostVoidTransaction.ItemId = STH.ItemId
                WHERE PostVoidTransaction.TransDocument = '{0}' AND PostVoidTransaction.TransSerial = '{1}' AND PostVoidTransaction.TransDocNumber = {2}
                ORDER BY PostVoidTransaction.LineItemID, PostVoidTransaction.LineItemSubID", EscapeSqlValue(transDocument), EscapeSqlValue(serie), number);
            #endregion sqlString
            return GetDataTable(sql);
        }
        /// <summary>
        /// Returns the lines of one purchase document. The column set is that of GetSaleDetails
        /// minus ItemType.
        /// </summary>
        private System.Data.DataTable GetPurchaseDetails(string transDocument, string serie, int number)
        {
            #region sqlString
            // Both joins are LEFT, so every BuyTransactionDetails row of the document appears at
            // least once. TaxRate, ZoneType and StockCounter are NULL when there is no match. Each
            // join matches on the document keys, LineItemID and ItemId.
            string sql = string.Format(
                @"SELECT
	                BuyTransactionDetails.ItemID,
                    BuyTransactionDetails.LineItemID,
            	    BuyTransactionDetails.LineItemSubID,
                    BuyTransactionDetails.ColorID,
                    BuyTransactionDetails.SizeID,
	                BuyTransactionDetails.Description,
	                BuyTransactionDetails.Quantity,
	                BuyTransactionDetails.UnitPrice,
	                BuyTransactionDetails.TaxIncludedPrice,
	                BuyTransactionDetails.DiscountPercent,
	                BuyTransactionDetails.TaxableGroupID,
	                TTD.TaxRate,
	                STH.StockCounter,
                    BuyTransactionDetails.CurrencyFactor,
                    BuyTransactionDetails.RetentionTax,
                    TTD.ZoneType
                FROM ( BuyTransactionDetails
                    LEFT JOIN TaxTransactionDetail AS TTD ON BuyTransactionDetails.TransDocument = TTD.TransDocument AND BuyTransactionDetails.TransSerial = TTD.TransSerial AND BuyTransactionDetails.TransDocNumber = TTD.TransDocNumber AND BuyTransactionDetails.LineItemID = TTD.LineItemID AND BuyTransactionDetails.ItemId = TTD.ItemId)
                    LEFT JOIN StockHistory  AS STH ON BuyTransactionDetails.TransDocument = STH.TransDocument AND BuyTransactionDetails.TransDocNumber = STH.TransDocNumber AND BuyTransactionDetails.TransSerial = STH.TransSerial AND BuyTransactionDetails.LineItemID = STH.LineItemID AND BuyTransactionDetails.ItemId = STH.ItemId
                WHERE BuyTransactionDetails.TransDocument = '{0}' AND BuyTransactionDetails.TransSerial = '{1}' AND BuyTransactionDetails.TransDocNumber = {2}
                ORDER BY BuyTransactionDetails.LineItemID, BuyTransactionDetails.LineItemSubID", EscapeSqlValue(transDocument), EscapeSqlValue(serie), number);
            #endregion sqlString
            // Purchase lines are returned ordered by LineItemID, then LineItemSubID.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns receipt or payment headers from the starting year on. PartyTypeCode 0 is chosen
        /// for EntityBaseType.Customer and 1 for every other entity type.
        /// </summary>
        private DataTable GetReceiptHeaders(EntityBaseType entityType, int year)
        {
            #region SQL

            // string.Format is called here with no arguments, so the text is left unchanged. A
            // brace added to it would make the call throw. The <<WHERE>> marker is replaced
            // further down.
            string sql = string.Format(@"SELECT 
                    AccountTransaction.TransDocument,
                    AccountTransaction.TransSerial,
                    AccountTransaction.TransDocNumber,
                    AccountTransaction.PartyID,
                    AccountTransaction.PartyFederalTaxID,
                    AccountTransaction.CreateDate,
                    AccountTransaction.CreateTime,
                    AccountTransaction.SystemEntryDate,
                    AccountTransaction.PartyName,
                    AccountTransaction.PartyAddress1,
                    AccountTransaction.PartyAddress2,
                    AccountTransaction.PartyCountryID,
                    AccountTransaction.PartyPostalCode,
                    AccountTransaction.SalesmanID,
                    AccountTransaction.TotalAmount,
                    AccountTransaction.TotalNetAmount,
                    AccountTransaction.TotalOtherDebit,
                    AccountTransaction.TotalDiscountAmount,
                    AccountTransaction.TotalRetentionAmount,
                    AccountTransaction.TotalExchangeDifference,
                    AccountTransaction.Comments,
                    AccountTransaction.CurrencyFactor
            FROM AccountTransaction
            <<WHERE>> ORDER BY AccountTransaction.CreateDate, AccountTransaction.CreateTime");

            // Filled with the full WHERE clause, including the keyword, so the marker can be
            // swapped in directly.
            string where = string.Empty;

            // For example, Customer with year 2022 gives "WHERE AccountTransaction.PartyTypeCode =
            // 0 AND Year(AccountTransaction.CreateDate) >= 2022".
            if (entityType == EntityBaseType.Customer)
                where = string.Format("WHERE AccountTransaction.PartyTypeCode = 0 AND Year(AccountTransaction.CreateDate) >= {0}", year);
            else
                where = string.Format("WHERE AccountTransaction.PartyTypeCode = 1 AND Year(AccountTransaction.CreateDate) >= {0}", year);


            // The substitution comes after the text is built, so the ORDER BY clause stays after
            // the filter.
            sql = sql.Replace("<<WHERE>>", where);   
            #endregion

            // Headers are returned in creation date and time order.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns the settled documents of one receipt, one row per original document referenced
        /// by its details. recSerie goes into {0} as TransSerial and recDocument into {1} as
        /// TransDocument, the reverse of the parameter order.
        /// </summary>
        private DataTable GetReceiptDetails(string recDocument, string recSerie, int recNumber)
        {
            #region SQL

            // GROUP BY merges the detail rows that point to the same original document and
            // currency factor into one row, summing the amounts. For example, two rows paying 30
            // and 20 against the same invoice give one row with ASTotalPayedAmount 50. A different
            // DocCurrencyFactor keeps rows apart. The earliest document date and the latest
            // deferred payment date are kept, and rows are ordered by that latest date.
            string sql = string.Format(@"SELECT TransDocument, 
	                                              TransSerial, 
	                                              TransDocNumber, 
	                                              PartyID, 
	                                              DocSerial, 
	                                              DocID, 
	                                              DocNumber, 
	                                              DocContractReference, 
	                                              Min(DocCreateDate) AS ASDocCreateDate, 
	                                              MAX(DocDeferredPaymentDate) AS ASDocDeferredPaymentDate, 
	                                              SUM(TotalPendingAmount) AS ASTotalPendingAmount, 
	                                              SUM(TotalOriginalAmount) AS ASTotalOriginalAmount, 
	                                              SUM(TotalPayedAmount) AS ASTotalPayedAmount, 
	                                              SUM(TotalDiscountAmount) AS ASTotalDiscountAmount, 
	                                              SUM(TotalDiscountPercent) AS ASTotalDiscountPercent, 
	                                              SUM(RetentionPayedAmount) AS ASRetentionPayedAmount, 
	                                              DocCurrencyFactor 
                                           FROM AccountTransactionDetails 
                                           WHERE TransSerial = '{0}' AND TransDocument = '{1}' AND TransDocNumber = {2} 
                                           GROUP BY TransDocument, 
	                                                TransSerial, 
	                                                TransDocNumber,
	                                                PartyID, 
	                                                DocSerial, 
	                                                DocID, 
	                                                DocNumber,
	                                                DocContractReference, 
	                                                DocCurrencyFactor
                                           ORDER BY MAX(DocDeferredPaymentDate)", EscapeSqlValue(recSerie), EscapeSqlValue(recDocument), recNumber);
            #endregion

            // The aggregated columns carry the AS prefix, so callers read them as
            // ASTotalPayedAmount and similar names.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns the tender lines of one receipt or payment, each with its amount, tender type
        /// and payment mechanism.
        /// </summary>
        private DataTable GetPaymentDetails(string transDocument, string transSerie, int transDocNumber)
        {
            #region SQL
            // The INNER join to Tender drops tender lines whose TenderID has no Tender row.
            // transDocument goes into {0} and transSerie into {1}.
            string sql = string.Format(@"SELECT TransSerial, TransDocument, TransDocNumber, CreateDate, SalesmanID, PartyTypeCode, PartyID, PartyName,  Amount, Tender.TenderType, Tender.TenderID, Tender.SAFTPaymentMechanism, CurrencyFactor FROM TenderLineItem INNER JOIN Tender as Tender ON TenderLineItem.TenderID = Tender.TenderID WHERE TransDocument = '{0}' AND TransSerial = '{1}' AND TransDocNumber = {2}", EscapeSqlValue(transDocument), EscapeSqlValue(transSerie), transDocNumber);
            #endregion

            // The query has no ORDER BY, so the order in which the tender lines come back is left
            // to the database.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns the lines of one stock document, with a tax rate when one is found.
        /// </summary>
        private DataTable GetStockDetails(string transDocument, string transSerie, int transDocNumber)
        {
            #region SQL

            // The tax-detail join matches on the document keys and LineItemID but not on ItemId. A
            // line matching several tax detail rows is returned once per match, and a line
            // matching none has a NULL TaxRate. Rows are ordered by LineItemID.
            string sql = string.Format(@"SELECT StockTransactionDetails.ItemID, StockTransactionDetails.ColorID, StockTransactionDetails.SizeID, Description, Quantity, UnitPrice, DiscountPercent, TaxIncludedPrice, TaxableGroupID, TTD.TaxRate, StockTransactionDetails.CurrencyFactor FROM StockTransactionDetails LEFT JOIN TaxTransactionDetail AS TTD ON StockTransactionDetails.TransDocument = TTD.TransDocument AND StockTransactionDetails.TransSerial = TTD.TransSerial AND StockTransactionDetails.TransDocNumber = TTD.TransDocNumber AND StockTransactionDetails.LineItemID = TTD.LineItemID WHERE StockTransactionDetails.TransDocument = '{0}' AND StockTransactionDetails.TransSerial = '{1}' AND StockTransactionDetails.TransDocNumber = {2} ORDER BY StockTransactionDetails.LineItemID", EscapeSqlValue(transDocument), EscapeSqlValue(transSerie), transDocNumber);
            #endregion

            // One stock document's lines are returned in LineItemID order.
            return GetDataTable(sql);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Neil becomes O''Neil, which the database reads back as O'Neil.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // A null value gives null. string.Format and string concatenation then turn that null
            // into empty text, so the literal becomes ''.
            return value?.Replace("'", "''");
        }
        
    }
}
