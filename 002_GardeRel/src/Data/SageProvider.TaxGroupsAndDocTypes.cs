/*
 * Reads reference data and open documents from a Sage database through the configured external
 * connection, and turns the rows into DataTables, dictionaries and lists. Every query goes through
 * GetDataTable, which opens its own connection per call, loads all rows and closes it again. The
 * SQL text depends on _config.ExtConnection.ConnType: Access gets IIF, CDBL and Round, while other
 * engines get CASE or the raw columns. The public readers catch and log exceptions and return
 * whatever they had gathered, but GetBills, the pending-document readers and GetPayments let
 * errors reach the caller. GetPricesForItemID rebuilds the shared _dicPrices field on each call.
 */
using MySql.Data.MySqlClient;
using System.Data;
using System;
using GardeRel.Entities;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Data.Common;
using System.Linq;
using GardeRel.Importer;
using RalnoRa.Entities;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Metodo que retorna un datatable ocn todas las facturas emitidas desde que se inicio el programa que uliza Sage
        /// </summary>
        /// <param name="entityType"> Tipo de entidad, cliente o proveedor </param>
        /// <returns>Datatable con los datos de las facturas emitidas</returns>
        private DataTable GetBills(EntityBaseType entityType)
        {
            // The text has no braces, so string.Format returns it unchanged. The party filter is
            // spliced in later by replacing <<WHERE>>. The LEFT JOINs keep transactions that have
            // no Documents or Operation row, and those columns then read as null. The parentheses
            // around the first join are the form Access needs for chained joins. Rows come back in
            // creation date and time order.
            string sqlQuery = string.Format(@"SELECT
                    TransSerial,
                    TransDocument,
                    TransDocNumber,
                    ContractReferenceNumber,
                    CreateDate,
                    SystemEntryDate,
                    CreateTime,
                    PaymentID,
                    DeferredPaymentDate,
                    SalesmanID,
                    PartyType,
                    PartyID,
                    PartyName,
                    PartyAddress1,
                    PartyAddress2,
                    PartyPostalCode,
                    PartyAddressID,
                    PartyCountryID,
                    PartyProvinceID,
                    PartyLocalityID,
                    PartyFederalTaxID,
                    TaxableGroupID,
                    TotalNetAmount,
                    TotalTaxAmount,
                    TotalRetentionAmount,
                    TotalAmount,
                    Comments,
                    TransStatus,
	                TransDocType,
	                LedgerAccountRule,
                    CurrencyFactor
            FROM (LedgerAccountTransaction
                    LEFT JOIN Documents ON Documents.TransDocumentID = LedgerAccountTransaction.TransDocument)
                    LEFT JOIN Operation On Operation.OperationID = Documents.OperationID
            <<WHERE>> ORDER BY CreateDate, CreateTime");

            // Both filters keep only PartyAccountTypeID 'CC'. Customers take PartyType 0, and
            // every other EntityBaseType value falls to PartyType 1.
            string where = string.Empty;
            if (entityType == EntityBaseType.Customer)
            {
                where = @"WHERE PartyAccountTypeID = 'CC' AND PartyType = 0 ";
            }
            else
            {
                where = @"WHERE PartyAccountTypeID = 'CC' AND PartyType = 1 ";
            }
            // This must run before the query is sent, or the literal <<WHERE>> would reach the
            // database as invalid SQL.
            sqlQuery = sqlQuery.Replace("<<WHERE>>", where);

            // No catch here, so a query error thrown by GetDataTable goes straight to the caller.
            return this.GetDataTable(sqlQuery);
        }

        /// <summary>
        /// Returns one row per customer document (serial, id, number, party) whose pending amounts
        /// sum to non-zero and whose TotalPayedAmount from transactions created before the given
        /// year also sums to non-zero. For example, with year 2024, a document paid 50 in a 2023
        /// transaction and 30 in a 2024 one gets paidBefore 50, and it is kept if it still has a
        /// pending amount.
        /// </summary>
        private DataTable GetPendingSalesDocuments(IEnumerable<string> documentTypes, int year)
        {
            string docTypes = "";

            //Crea la cadena para la consulta en sage
            foreach (string docType in documentTypes)
            {
                // Doubling quotes keeps a value such as O'B as the single literal 'O''B'. A null
                // entry concatenates as nothing, so it becomes the empty literal ''.
                string safeDocType = docType == null ? null : docType.Replace("'", "''");
                // The first element is detected by position, so repeated values still get a
                // leading comma. An empty sequence leaves docTypes empty, and NULL is then used
                // in the IN list so that it matches nothing.
                if (docTypes.Length == 0)
                {
                    docTypes += "'" + safeDocType + "' ";
                }
                else
                {
                    docTypes += ", '" + safeDocType + "' ";
                }
            }

            string modifiedSelect = string.Empty;
            // The same aggregate is built twice because the HAVING clause repeats the expression
            // itself rather than the paidBefore alias.
            string modifiedHaving = string.Empty;

            // Access SQL has IIF but no CASE, so only that connection type gets the IIF form. With
            // year 2024 the select reads SUM(IIF(YEAR(ACT.CreateDate) < 2024, TotalPayedAmount,
            // 0)) AS paidBefore.
            if (_config.ExtConnection.ConnType == ExtConnType.Access)
            {
                modifiedSelect = string.Format("SUM(IIF(YEAR(ACT.CreateDate) < {0}, TotalPayedAmount, 0)) AS paidBefore", year);
                modifiedHaving = string.Format("SUM(IIF(YEAR(ACT.CreateDate) < {0}, TotalPayedAmount, 0)) <> 0", year);
            }
            else
            {
                // The year is written into the SQL as a number. The comparison is strict, so
                // transactions created inside the given year do not count as paid before.
                modifiedSelect = string.Format("SUM(CASE WHEN YEAR(ACT.CreateDate) < {0} THEN TotalPayedAmount ELSE 0 END) AS paidBefore", year);
                modifiedHaving = string.Format("SUM(CASE WHEN YEAR(ACT.CreateDate) < {0} THEN TotalPayedAmount ELSE 0 END) <> 0", year);
            }

            //Estructura la query
            string sqlQuery = string.Format(@"SELECT 
	                atd.DocSerial, 
	                atd.DocID,
	                atd.DocNumber,
                    atd.PartyID, 
                    atd.PartyTypeCode,
                    SUM(atd.TotalPendingAmount) AS TotalPendingAmount,
	                {0}
	                FROM AccountTransaction AS ACT INNER JOIN AccountTransactionDetails AS atd ON ACT.TransSerial = atd.TransSerial AND ACT.TransDocument = atd.TransDocument AND ACT.TransDocNumber = atd.TransDocNumber
	                WHERE atd.DocID IN({1}) AND atd.PartyTypeCode = 0
                GROUP BY 
	                atd.DocSerial, 
	                atd.DocID,
	                atd.DocNumber,
                    atd.PartyID,
                    atd.PartyTypeCode
                HAVING
                    SUM(atd.TotalPendingAmount) <> 0 AND {2} ;",
modifiedSelect, docTypes.Length == 0 ? "NULL" : docTypes, modifiedHaving);

            // Each call is one round trip. A failed query throws to the caller instead of
            // returning an empty table.
            return this.GetDataTable(sqlQuery);
        }

        /// <summary>
        /// Same query and rules as the sales version, but it filters on PartyTypeCode 1 instead of
        /// 0.
        /// </summary>
        private DataTable GetPendingPurchaseDocuments(IEnumerable<string> documentTypes, int year)
        {
            string docTypes = "";

            //Crea la cadena para la consulta en sage
            foreach (string docType in documentTypes)
            {
                // Quotes are doubled exactly as in the sales version, and the list is built and
                // its empty case handled in the same way.
                string safeDocType = docType == null ? null : docType.Replace("'", "''");
                if (docTypes.Length == 0)
                {
                    docTypes += "'" + safeDocType + "' ";
                }
                else
                {
                    docTypes += ", '" + safeDocType + "' ";
                }
            }

            string modifiedSelect = string.Empty;
            string modifiedHaving = string.Empty;

            // The same engine split as in the sales version: IIF for Access, CASE for the rest.
            if (_config.ExtConnection.ConnType == ExtConnType.Access)
            {
                modifiedSelect = string.Format("SUM(IIF(YEAR(ACT.CreateDate) < {0}, TotalPayedAmount, 0)) AS paidBefore", year);
                modifiedHaving = string.Format("SUM(IIF(YEAR(ACT.CreateDate) < {0}, TotalPayedAmount, 0)) <> 0", year);
            }
            else
            {
                modifiedSelect = string.Format("SUM(CASE WHEN YEAR(ACT.CreateDate) < {0} THEN TotalPayedAmount ELSE 0 END) AS paidBefore", year);
                modifiedHaving = string.Format("SUM(CASE WHEN YEAR(ACT.CreateDate) < {0} THEN TotalPayedAmount ELSE 0 END) <> 0", year);
            }

            //Estructura la query
            string sqlQuery = string.Format(@"SELECT
	                atd.DocSerial,
	                atd.DocID,
	                atd.DocNumber,
                    atd.PartyID,
                    atd.PartyTypeCode,
                    SUM(atd.TotalPendingAmount) AS TotalPendingAmount,
	                {0}
	                FROM AccountTransaction AS ACT INNER JOIN AccountTransactionDetails AS atd ON ACT.TransSerial = atd.TransSerial AND ACT.TransDocument = atd.TransDocument AND ACT.TransDocNumber = atd.TransDocNumber
	                WHERE atd.DocID IN({1}) AND atd.PartyTypeCode = 1
                GROUP BY
	                atd.DocSerial,
	                atd.DocID,
	                atd.DocNumber,
                    atd.PartyID,
                    atd.PartyTypeCode
                HAVING
                    SUM(atd.TotalPendingAmount) <> 0 AND {2} ;",
                                                modifiedSelect, docTypes.Length == 0 ? "NULL" : docTypes, modifiedHaving);

            // Errors are not caught here either; they propagate from GetDataTable.
            return this.GetDataTable(sqlQuery);
        }

        /// <summary>
        /// Maps each PaymentId to its PaymentDays, but only for payment terms whose PaymentDateType
        /// is 0 or 3.
        /// </summary>
        private Dictionary<int, int> GetPayments()
        {
            Dictionary<int, int> paymentsDays = new Dictionary<int, int>();
            String querySalePayments = "SELECT PaymentId, PaymentDays FROM Payment WHERE PaymentDateType = 0 or PaymentDateType = 3";

            DataTable sageSalePayments = this.GetDataTable(querySalePayments);
            for (Int32 i = 0; i < sageSalePayments.Rows.Count; i++)
            {
                // Columns are read by position, so they must keep the select order: id first, days
                // second. A DBNull in either column makes Convert.ToInt32 throw.
                int paymentId = Convert.ToInt32(sageSalePayments.Rows[i][0]);
                int paymentDays = Convert.ToInt32(sageSalePayments.Rows[i][1]);
                // A repeated PaymentId makes Dictionary.Add throw, and nothing here catches it.
                paymentsDays.Add(paymentId, paymentDays);
            }

            return paymentsDays;
        }

        /// <summary>
        /// Obtiene los precios de los articulos en sage y los guarda en un diccionario por articulo y talla
        /// </summary>
        /// <returns></returns>
        public bool GetPricesForItemID()
        {
            // The field is replaced before the query runs. A failure partway through therefore
            // leaves _dicPrices holding only the rows read so far, while the method returns false.
            _dicPrices = new Dictionary<string, PricesSage>();
            PricesSage sagePrice = new PricesSage();
            string sageItemsPricesQuery = string.Empty;

            // Only price lines up to 5 with a non-zero UnitPrice are read. Ordering by item, size
            // and line brings the rows of one item and size together. Outside SQL Server the query
            // also rounds to 6 places with the Access functions CDBL and Round.
            if (_config.ExtConnection.ConnType == ExtConnType.SQLServer)
                sageItemsPricesQuery = "SELECT ItemID, SIZEID, PriceLineID, TaxIncludedPrice, UnitPrice FROM ITEMSELLINGPRICES WHERE PriceLineId <= 5 AND UnitPrice <> 0 ORDER BY ItemID, SIZEID, PRICELINEID";
            else
                sageItemsPricesQuery = "SELECT ItemID, SIZEID, PriceLineID, Round(CDBL(TaxIncludedPrice),6), Round(CDBL(UnitPrice),6) FROM ITEMSELLINGPRICES WHERE PriceLineId <= 5 AND UnitPrice <> 0 ORDER BY ItemID, SIZEID, PRICELINEID";

            try
            {
                DataTable priceDataTable = GetDataTable(sageItemsPricesQuery);

                int totalRowsInDataTable = priceDataTable.Rows.Count;

                string itemIdKey = "";
                int sizeIdKey = 0;
                int priceIdKey = 0;
                decimal priceValue;
                decimal price;
                bool isNewPrice;

                //Recorrer los resultados y guardarlos en un diccionario
                for (int i = 0; i < totalRowsInDataTable; i++)
                {
                    //Obtengo los datos
                    itemIdKey = priceDataTable.Rows[i][0].ToString();
                    // Size and price line come back as strings and are parsed. A non-numeric or
                    // empty value throws FormatException, which the catch below turns into a false
                    // result.
                    sizeIdKey = Convert.ToInt32(priceDataTable.Rows[i][1].ToString());
                    priceIdKey = Convert.ToInt32(priceDataTable.Rows[i][2].ToString());
                    // Both prices are later rounded to 6 places with AwayFromZero, so 1.2345675
                    // becomes 1.234568. On SQL Server this is the only rounding; elsewhere it
                    // repeats what the query did.
                    priceValue = 0;
                    //Precio con impuestos
                    //Comprobamos el valor de la celda
                    StringUtils.TryGetDecimal(priceDataTable.Rows[i][3].ToString(), out priceValue);

                    //Redondear a 6 decimales
                    priceValue = Decimal.Round(priceValue, 6, MidpointRounding.AwayFromZero);

                    price = 0;
                    //Precio sin impuestos
                    //Comprobamos el valor de la celda
                    StringUtils.TryGetDecimal(priceDataTable.Rows[i][4].ToString(), out price);

                    //Redondear a 6 decimales
                    price = Decimal.Round(price, 6, MidpointRounding.AwayFromZero);


                    //LLeno el diccionario

                    // Si se encuentra ya un objeto con esta clave entonces debemos indicar el precio
                    if (_dicPrices.ContainsKey(itemIdKey + PricesSage.DICSEPARATOR + sizeIdKey.ToString()))
                    {
                        // The key is the item id, then PricesSage.DICSEPARATOR, then the size.
                        // Item "A1" with size 3 gives "A1" + separator + "3". Later rows for the
                        // same key reuse the stored entry and are not added again.
                        sagePrice = _dicPrices[itemIdKey + PricesSage.DICSEPARATOR + sizeIdKey.ToString()];
                        isNewPrice = false;
                    }
                    //En caso de no se debe de crear un nuevo objeto 
                    else
                    {
                        // A first-seen item and size gets a fresh entry that holds only its
                        // identifiers until the switch fills one price pair.
                        sagePrice = new PricesSage();
                        sagePrice.ItemID = itemIdKey;
                        sagePrice.SizeId = sizeIdKey;
                        isNewPrice = true;
                    }

                    switch (priceIdKey)
                    {
                        //Precio de compra
                        case 0:
                            sagePrice.PurchasePrice = priceValue;
                            sagePrice.PurchaseNetPrice = price;
                            break;
                        case 1:
                            sagePrice.RetailPrice1 = priceValue;
                            sagePrice.NetPrice1 = price;
                            break;
                        case 2:
                            sagePrice.RetailPrice2 = priceValue;
                            sagePrice.NetPrice2 = price;
                            break;
                        case 3:
                            sagePrice.RetailPrice3 = priceValue;
                            sagePrice.NetPrice3 = price;
                            break;
                        case 4:
                            sagePrice.RetailPrice4 = priceValue;
                            sagePrice.NetPrice4 = price;
                            break;
                        case 5:
                            sagePrice.RetailPrice5 = priceValue;
                            sagePrice.NetPrice5 = price;
                            break;
                    }

                    // Only new entries are added. Adding an existing key would throw.
                    if (isNewPrice)
                        _dicPrices.Add(itemIdKey + PricesSage.DICSEPARATOR + sizeIdKey.ToString(), sagePrice);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether parsing or query, is logged and reported as false instead
                // of being thrown.
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Metodo que obtiene una lista en donde cada item es un grupo impositivo actual de Sage (Venta) 
        /// </summary>
        /// <returns></returns>
        public List<Tuple<int, string>> GetSageSaleTaxableGroups()
        {
            // Lists the distinct taxable groups used by sale lines as (id, description) pairs. The
            // list comes back even on failure, holding whatever rows were read before the
            // exception.
            List<Tuple<int, string>> taxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string sageCurrentSaleTaxableGroupsQuery = "SELECT DISTINCT taxablegroup.taxablegroupid, taxablegroup.description FROM taxablegroup INNER JOIN SaleTransactionDetails ON taxablegroup.taxablegroupId = SaleTransactionDetails.TaxableGroupID";

                DataTable dataTable = GetDataTable(sageCurrentSaleTaxableGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // DataRow lookup by name falls back to a case-insensitive match, so
                        // "TaxableGroupId" finds the column the query names taxablegroupid.
                        int taxableGroupID = Convert.ToInt32(row["TaxableGroupId"].ToString());
                        string description = row["Description"].ToString();
                        taxableGroupList.Add(new Tuple<int, string>(taxableGroupID, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return taxableGroupList;
        }

        /// <summary>
        /// Same as the sale version, but it reads the groups set as FreightTaxableGroupID on
        /// SaleTransaction headers instead of on the lines.
        /// </summary>
        public List<Tuple<int, string>> GetSageSaleFreightTaxableGroups()
        {
            List<Tuple<int, string>> freightTaxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string SageCurrentFreigthSaleTaxableGroupsQuery = "SELECT DISTINCT taxablegroup.taxablegroupid, taxablegroup.description FROM taxablegroup INNER JOIN SaleTransaction ON taxablegroup.taxablegroupId = SaleTransaction.FreightTaxableGroupID";

                DataTable dataTable = GetDataTable(SageCurrentFreigthSaleTaxableGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        int freigthTaxableGroupId = Convert.ToInt32(row["TaxableGroupId"].ToString());
                        string description = row["Description"].ToString();
                        freightTaxableGroupList.Add(new Tuple<int, string>(freigthTaxableGroupId, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return freightTaxableGroupList;
        }

        /// <summary>
        /// Metodo que obtiene una lista en donde cada item es un grupo impositivo actual de Sage (Compra) 
        /// </summary>
        /// <returns></returns>
        public List<Tuple<int, string>> GetSagePurchaseTaxableGroups()
        {
            // Purchase counterpart: the groups used by BuyTransactionDetails lines.
            List<Tuple<int, string>> taxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string sageCurrentPurchaseTaxableGroupsQuery = "SELECT DISTINCT taxablegroup.taxablegroupid, taxablegroup.description FROM taxablegroup INNER JOIN BuyTransactionDetails ON taxablegroup.taxablegroupId = BuyTransactionDetails.TaxableGroupID";

                DataTable dataTable = this.GetDataTable(sageCurrentPurchaseTaxableGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        int taxableGroupID = Convert.ToInt32(row["TaxableGroupId"].ToString());
                        string description = row["Description"].ToString();
                        taxableGroupList.Add(new Tuple<int, string>(taxableGroupID, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return taxableGroupList;
        }

        /// <summary>
        /// Purchase freight counterpart: the groups referenced by
        /// BuyTransaction.FreightTaxableGroupID.
        /// </summary>
        public List<Tuple<int, string>> GetSagePurchaseFreightTaxableGroups()
        {
            List<Tuple<int, string>> taxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string sageCurrentPurchaseFreightTaxableGroupsQuery = "SELECT DISTINCT taxablegroup.taxablegroupid, taxablegroup.description FROM taxablegroup INNER JOIN BuyTransaction ON taxablegroup.taxablegroupId = BuyTransaction.FreightTaxableGroupID";

                DataTable dataTable = GetDataTable(sageCurrentPurchaseFreightTaxableGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        int taxableGroupID = Convert.ToInt32(row["TaxableGroupId"].ToString());
                        string description = row["Description"].ToString();
                        taxableGroupList.Add(new Tuple<int, string>(taxableGroupID, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return taxableGroupList;
        }

        /// <summary>
        /// The groups assigned to items, whether or not any document uses them.
        /// </summary>
        public List<Tuple<int, string>> GetSageItemTaxableGroups()
        {
            List<Tuple<int, string>> taxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string sageCurrentItemTaxableGroupsQuery = "SELECT DISTINCT taxablegroup.taxablegroupid, taxablegroup.description FROM taxablegroup INNER JOIN Item ON taxablegroup.taxablegroupId = item.taxablegroupId";

                DataTable dataTable = GetDataTable(sageCurrentItemTaxableGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        int taxableGroupID = Convert.ToInt32(row["TaxableGroupId"].ToString());
                        string description = row["Description"].ToString();
                        taxableGroupList.Add(new Tuple<int, string>(taxableGroupID, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return taxableGroupList;
        }


        /// <summary>
        /// Reads TaxGroup rather than taxablegroup, limited to the groups that appear in
        /// TaxTransaction. The id column is TaxGroupID here.
        /// </summary>
        public List<Tuple<int, string>> GetSageTaxGroups()
        {
            List<Tuple<int, string>> taxableGroupList = new List<Tuple<int, string>>();

            try
            {
                string sageCurrentTaxGroupsQuery = "SELECT DISTINCT TaxGroup.TaxGroupID, TaxGroup.Description FROM TaxGroup INNER JOIN TaxTransaction ON TaxGroup.TaxGroupId = TaxTransaction.TaxGroupID";

                DataTable dataTable = GetDataTable(sageCurrentTaxGroupsQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        int taxableGroupID = Convert.ToInt32(row["TaxGroupID"].ToString());
                        string description = row["Description"].ToString();
                        taxableGroupList.Add(new Tuple<int, string>(taxableGroupID, description));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return taxableGroupList;
        }

        /// <summary>
        /// Metodo que obtiene un diccionario en donde cada item es una serie de documentos actual de Sage
        /// </summary>
        /// <returns>Diccionario con las series de Sage</returns>
        public Dictionary<string, int> GetSageContractsDocumentsSeries()
        {
            // The dictionary acts as a set of series names, and every value is 0. Only series
            // named as SERIALTOCREATE by a customer contract are included, and empty or '###'
            // series are left out.
            Dictionary<string, int> seriesList = new Dictionary<string, int>();

            try
            {
                string sageCurrentDocumentSeriesQuery = "SELECT * FROM DOCUMENTSSERIES  INNER JOIN CUSTOMERCONTRACT ON DOCUMENTSSERIES.SERIES = CUSTOMERCONTRACT.SERIALTOCREATE WHERE SERIES <> '' AND SERIALTOCREATE <> '###'";

                DataTable dataTable = GetDataTable(sageCurrentDocumentSeriesQuery);
                foreach (DataRow row in dataTable.Rows)
                {
                    string series = row["Series"].ToString();
                    // The join returns one row per contract, so a series shared by several
                    // contracts shows up repeatedly and is added once.
                    if (!seriesList.ContainsKey(series))
                        seriesList.Add(series, 0);
                }


            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return seriesList;
        }

        /// <summary>
        /// Metodo que obtiene un diccionario en donde cada item es un tipo de documento actual de Sage
        /// </summary>
        /// <returns>Diccionario con los tipos de Sage</returns>
        public Dictionary<string, string> GetSageContractsDocumentsTypes()
        {
            Dictionary<string, string> documentTypesList = new Dictionary<string, string>();

            try
            {
                // There are no format arguments, so the text is used as written. The LEFT JOIN
                // keeps documents that have no DocumentsName row, and their description reads as
                // an empty string.
                string sageCurrentDocumentTypesQuery = string.Format("SELECT Documents.TransDocumentID, Documents.TransDocType, DocumentsName.Description FROM (DOCUMENTS LEFT JOIN DocumentsName ON Documents.TransDocumentID = DocumentsName.TransDocumentID) INNER JOIN CUSTOMERCONTRACT ON DOCUMENTS.TRANSDOCUMENTID = CUSTOMERCONTRACT.DOCUMENTTOCREATE ORDER BY ListOrder");

                DataTable dataTable = GetDataTable(sageCurrentDocumentTypesQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        string transDocumentID = row["TransDocumentID"].ToString();
                        string description = row["Description"].ToString();

                        // Rows arrive in ListOrder, so when a document type repeats, the
                        // description from its first row is the one kept.
                        if (!documentTypesList.ContainsKey(transDocumentID))
                        {
                            documentTypesList.Add(transDocumentID, description);
                        }
                    }
                }

                return documentTypesList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return documentTypesList;
            }
        }

        public Dictionary<string, string> GetSageSaleDocTypes()
        {
            // Sale documents are those with TransDocType 1 in SaleTransaction. With no docType
            // given, no party filter applies.
            return this.GetSageDocTypes("SaleTransaction", 1);
        }
        public Dictionary<string, string> GetSagePurchaseDocTypes()
        {
            // Purchase documents are those with TransDocType 0 in BuyTransaction.
            return this.GetSageDocTypes("BuyTransaction", 0);
        }
        public Dictionary<string, string> GetSageStockDocTypes()
        {
            // Stock documents are those with TransDocType 2 in StockTransaction.
            return this.GetSageDocTypes("StockTransaction", 2);
        }
        public Dictionary<string, string> GetReceiptsDocTypes(EDocumentType docType)
        {
            // Only receipts pass a docType, so only they can be narrowed to customers or suppliers
            // within AccountTransaction.
            return this.GetSageDocTypes("AccountTransaction", 3, docType);
        }
        /// <summary>
        /// Sales (customers) and Purchase (suppliers) narrow the result by PartyTypeCode (0 and 1), so the target table
        /// must have that column. Any other docType filters by TransDocType only.
        /// </summary>
        private Dictionary<string, string> GetSageDocTypes(string table, int transDocType, EDocumentType docType = EDocumentType.NotDefined)
        {
            Dictionary<string, string> seriesList = new Dictionary<string, string>();

            try
            {
                // The table name fills all three {0} slots. GetSageSaleDocTypes, for example, ends
                // in INNER JOIN SaleTransaction ON SaleTransaction.TransDocument =
                // Documents.TransDocumentID WHERE TransDocType = 1.
                string sageCurrentDocumentSeriesQuery = string.Format("SELECT DISTINCT {0}.TransDocument, DocumentsName.Description FROM (DOCUMENTS LEFT JOIN DocumentsName ON Documents.TransDocumentID = DocumentsName.TransDocumentID ) INNER JOIN {0} ON {0}.TransDocument = Documents.TransDocumentID <<WHERE>> ", table);

                string where = string.Empty;
                if (docType == EDocumentType.Sales)
                {
                    where = string.Format("WHERE TransDocType = {0} AND PartyTypeCode = {1}", transDocType, 0);
                }
                else if (docType == EDocumentType.Purchase)
                {
                    where = string.Format("WHERE TransDocType = {0} AND PartyTypeCode = {1}", transDocType, 1);
                }
                else
                {
                    where = string.Format("WHERE TransDocType = {0}", transDocType);
                }
                sageCurrentDocumentSeriesQuery = sageCurrentDocumentSeriesQuery.Replace("<<WHERE>>", where);

                DataTable dataTable = GetDataTable(sageCurrentDocumentSeriesQuery);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        string transDocument = row["TransDocument"].ToString();
                        string description = row["Description"].ToString();
                        // DISTINCT applies to the (TransDocument, Description) pair, so a document
                        // can still appear twice. The first description read is the one kept.
                        if (!seriesList.ContainsKey(transDocument))
                        {
                            seriesList.Add(transDocument, description);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return seriesList;
        }

        /// <summary>
        /// Collects every creation year found in sale, purchase and stock transactions, newest
        /// first. UNION removes years repeated across the three tables.
        /// </summary>
        public List<int> GetDocumentDates()
        {
            List<int> years = new List<int>();

            try
            {
                string query = "SELECT YEAR(CreateDate) AS Years FROM SaleTransaction GROUP BY Year(CreateDate) UNION SELECT YEAR(CreateDate) AS Years FROM BuyTransaction GROUP BY Year(CreateDate) UNION SELECT YEAR(CreateDate) AS Years FROM StockTransaction GROUP BY Year(CreateDate) ORDER BY Years DESC";

                DataTable dataTable = GetDataTable(query);
                foreach (DataRow row in dataTable.Rows)
                {
                    // A null CreateDate yields an empty string here, which Convert.ToInt32
                    // rejects. The catch then returns only the years read before that row.
                    int year = Convert.ToInt32(row["Years"].ToString());
                    years.Add(year);
                }


            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return years;
        }

        /// <summary>
        /// Each call creates and opens its own connection from the configured ExtConnection, so no
        /// connection state is shared between queries. Parameters, when given, are added to the
        /// command unchanged.
        /// </summary>
        private DataTable GetDataTable(string query, System.Array parameters = null)
        {
            DbConnection cn = _config.ExtConnection.CreateConnection();
            DbCommand cmd = cn.CreateCommand();

            cmd.CommandText = query;

            // Allows 300 seconds for long queries on large Sage tables instead of the provider
            // default.
            cmd.CommandTimeout = 300;
            if (parameters != null)
                cmd.Parameters.AddRange(parameters);

            try
            {
                cn.Open();
                DbDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                // Load reads every row into memory before the connection is closed, so the
                // returned table stays usable offline.
                dt.Load(dr);
                cn.Close();

                return dt;
            }
            catch (Exception ex)
            {
                // The connection is closed before the exception is rethrown to the caller.
                cn.Close();
                throw ex;
            }
        }
    }
}
