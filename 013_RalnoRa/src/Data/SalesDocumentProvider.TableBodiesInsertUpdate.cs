/*
 * Reads, inserts and updates document body rows in whichever table the caller names, and builds
 * the WHERE clause for body searches. Each method builds its SQL by joining strings, puts the
 * table name directly into the text, and runs it through _currentDb. Rows are read with
 * GetAllTableDocuments, which fills three placeholders and maps each result row to a
 * DocumentBodyBE. DocumentBodyInsert and the two update methods take their parameter values from
 * _documentBodyProvider.GetDocumentBodyParameters, so the @p_ names in their SQL must match the
 * names that method produces. GetBodiesConditions turns a DocumentSelectionCriteria into a WHERE
 * clause for callers to append to their own queries.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dapper;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
		/// <summary>
		/// Returns every body row of dataTable, optionally only those for one sale zone object and
		/// optionally without ItemType 3 rows, sorted by the terminal's DocumentSortMode. Returns
		/// null instead of throwing when anything fails.
		/// </summary>
		public List<DocumentBodyBE> GetAllTableDocuments(string dataTable, int table, bool withoutComplements = false)
        {
            try
            {
                // PrintItemOrder keeps the group's DocumentsPrintingOrder when it is positive or
                // null, and turns zero or negative values into 999999999: 5 stays 5, null stays
                // null, 0 becomes 999999999. SortKey defaults to 0, CurrencyId to 1, and both unit
                // columns to an empty string when the item has no unit. All joins are LEFT JOINs,
                // so a body row whose group, item or unit is missing is still returned with nulls
                // in those columns. WHERE 1 = 1 lets each placeholder below add an AND clause or
                // nothing.
                string sql = "SELECT tmpDocTable.Id,\r\n" +
                                        "    tmpDocTable.Session, \r\n" +
                                        "    tmpDocTable.Shift, \r\n" +
                                        "    tmpDocTable.SaleZoneAreaObjectId, \r\n" +
                                        "    tmpDocTable.DocumentTypeId,\r\n" +
                                        "    tmpDocTable.SerieId, \r\n" +
                                        "    tmpDocTable.Terminal,\r\n" +
                                        "    tmpDocTable.NumDocCX,\r\n" +
                                        "    tmpDocTable.Number,\r\n" +
                                        "    tmpDocTable.OrderNumber,\r\n" +
                                        "    tmpDocTable.SessionDate,\r\n" +
                                        "    tmpDocTable.CreationUserId,\r\n" +
                                        "    tmpDocTable.CreationDate,\r\n" +
                                        "    tmpDocTable.CloseUserId,\r\n" +
                                        "    tmpDocTable.CloseDate,\r\n" +
                                        "    tmpDocTable.SortNumber,\r\n" +
                                        "    tmpDocTable.SortLevel,\r\n" +
                                        "    tmpDocTable.EntityKeyId,\r\n" +
                                        "    tmpDocTable.ItemKeyId,\r\n" +
                                        "    tmpDocTable.ItemGroupId,\r\n" +
                                        "    tmpDocTable.ItemDescription,\r\n" +
                                        "    tmpDocTable.ItemType,\r\n" +
                                        "    tmpDocTable.Quantity,\r\n" +
                                        "    tmpDocTable.RetailPrice,\r\n" +
                                        "    tmpDocTable.TaxId,\r\n" +
                                        "    tmpDocTable.TaxValue,\r\n" +
                                        "    tmpDocTable.Discount,\r\n" +
                                        "    tmpDocTable.DiscountValue,\r\n" +
                                        "    tmpDocTable.TotalIncome,\r\n" +
                                        "    tmpDocTable.TotalTaxes,\r\n" +
                                        "    tmpDocTable.TotalDiscounts,\r\n" +
                                        "    tmpDocTable.Total, \r\n" +
                                        "    tmpDocTable.PaymentType,\r\n" +
                                        "    tmpDocTable.Deleted,\r\n" +
                                        "    tmpDocTable.DeletedDate,\r\n" +
                                        "    tmpDocTable.Bar,\r\n" +
                                        "    tmpDocTable.IdShop,\r\n" +
                                        "    tmpDocTable.ReasonsCancellation,\r\n" +
                                        "    tmpDocTable.Observation,\r\n" +
                                        "    tmpDocTable.IsOffer,\r\n" +
                                        "    case when IGroups.DocumentsPrintingOrder > 0 or  IGroups.DocumentsPrintingOrder is null\r\n" +
                                        "         then  IGroups.DocumentsPrintingOrder\r\n" +
                                        "         else 999999999 end AS PrintItemOrder,\r\n" +
                                        "    ifnull(tmpDocTable.SortKey,0) as SortKey,\r\n" +
                                        "    tmpDocTable.HoldingTaxValue,\r\n" +
                                        "    tmpDocTable.TotalHoldingTaxes,\r\n" +
                                        "    ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId,\r\n" +
                                        "    tmpDocTable.CurrencyRate,\r\n" +
                                        "    ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription,\r\n" +
                                        "    ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit,\r\n" +
                                        "    tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount,\r\n" +
                                        "    tmpDocTable.ServiceTaxValue as ServiceTaxValue,\r\n" +
                                        "    tmpDocTable.ServiceTaxUserId as ServiceTaxUserId,\r\n" +
                                        "    tmpDocTable.DocumentGuid as DocumentGuid,\r\n" +
                                        "    tmpDocTable.Guid as Guid,\r\n" +
                                        "    tmpDocTable.ParentGuid as ParentGuid, \r\n" +
                                        "    tmpDocTable.NetPrice as NetPrice, \r\n" +
                                        "    tmpDocTable.OriginWarehouse as OriginWarehouse, \r\n" +
                                        "    tmpDocTable.DestinationWarehouse as DestinationWarehouse, \r\n" +
                                        "    tmpDocTable.DiscountPercent1 as DiscountPercent1,\r\n" +
                                        "    tmpDocTable.DiscountPercent2 as DiscountPercent2,\r\n" +
                                        "    tmpDocTable.DiscountPercent3 as DiscountPercent3,\r\n" +
                                        "    tmpDocTable.TotalNetAmount as TotalNetAmount,\r\n" +
                                        "    tmpDocTable.TotalTaxAmount as TotalTaxAmount,\r\n" +
                                        "    tmpDocTable.TotalAmount as TotalAmount,\r\n" +
                                        "    tmpDocTable.TaxPointDate as TaxPointDate,\r\n" +
                                        "    tmpDocTable.HeaderDiscountAmount as HeaderDiscountAmount,\r\n" +
                                        "    tmpDocTable.Commission as Commission,\r\n" +
                                        "    tmpDocTable.StockFlow as StockFlow,\r\n" +
                                        "    tmpDocTable.StockBehavior as StockBehavior,\r\n" +
                                        "    tmpDocTable.LastCostPrice as LastCostPrice,\r\n" +
                                        "    tmpDocTable.AverageCostPrice as AverageCostPrice,\r\n" +
                                        "    tmpDocTable.TaxAmount,\r\n" +
                                        "    tmpDocTable.SecondTaxAmount,\r\n" +
                                        "    tmpDocTable.SecondTaxId,\r\n" +
                                        "    tmpDocTable.SecondTaxValue,\r\n" +
                                        "    tmpDocTable.Measure1,\r\n" +
                                        "    tmpDocTable.Measure2,\r\n" +
                                        "    tmpDocTable.Measure3,\r\n" +
                                        "    tmpDocTable.ParentGuid,\r\n" +
                                        "    itemattributedetails.AttributeCode\r\n" +
                                        "FROM " + dataTable + " AS tmpDocTable \r\n" +
                                        "    LEFT JOIN ItemsGroups AS IGroups\r\n" +
                                        "           ON tmpDocTable.ItemGroupId = IGroups.Id\r\n" +
                                        "    LEFT JOIN Items on\r\n" +
                                        "           tmpDocTable.ItemKeyId = Items.KeyId\r\n" +
                                        "    LEFT JOIN XConfigItemsUnits on\r\n" +
                                        "           Items.UnitOfSale = XConfigItemsUnits.Id\r\n" +
                                        "    LEFT JOIN itemattributedetails ON\r\n" +
                                        "            tmpDocTable.guid = itemattributedetails.DetailGuid\r\n" +
                                        "    WHERE 1 = 1 <<SALEZONEAREAOBJECT>>\r\n" +
                                        "        <<COMPLEMENTS>> \r\n" +
                                        "ORDER BY <<SORTMODE>>;";

                // Only a positive table number filters rows. For example, 7 adds " AND
                // SaleZoneAreaObjectId = 7", while 0 or a negative number removes the placeholder
                // and returns rows for every zone object.
                sql = table > 0 ? sql.Replace("<<SALEZONEAREAOBJECT>>", " AND SaleZoneAreaObjectId = " + table) : sql.Replace("<<SALEZONEAREAOBJECT>>", "");
                // When withoutComplements is true, rows with ItemType 3 are excluded. Otherwise
                // the placeholder is removed and all item types are kept.
                sql = sql.Replace("<<COMPLEMENTS>>", withoutComplements ? "AND tmpDocTable.ItemType <> 3" : "");
                // In sort mode 0, rows are ordered by the absolute SortLevel, so levels 2 and -2
                // sort together. Within a level above 1 or below 0, rows with ItemType 4 or 6 get
                // key 0 and come before the others, which follow in Id order. For levels 0 and 1
                // the CASE yields null for every row, so those rows are ordered only by the
                // group's OrdersPrintingOrder (999998 when missing) and then by description. Any
                // other sort mode orders by Id alone.
                sql = sql.Replace("<<SORTMODE>>", IniFile.TerminalConfiguration.DocumentSortMode == 0 ? " Abs(tmpDocTable.SortLevel),\r\n" +
                                                                                            "                            CASE WHEN (tmpDocTable.SortLevel > 1 OR tmpDocTable.SortLevel < 0) THEN\r\n" +
                                                                                            "                                 CASE\r\n" +
                                                                                            "                                     WHEN (tmpDocTable.ItemType = 4 OR tmpDocTable.ItemType = 6) THEN 0 ELSE tmpDocTable.Id END END,\r\n" +
                                                                                            "                            ifnull(IGroups.OrdersPrintingOrder,999998),\r\n" +
                                                                                            "                            tmpDocTable.ItemDescription" : " tmpDocTable.Id ");
                // Runs the finished query and loads all matching rows into memory at once.
                DataTable db = _currentDb.GetDataTable(sql);
                List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
                // Each DataRow is mapped in result order, so the list keeps the ORDER BY sequence.
                for (int i = 0; i < db.Rows.Count; i++)
                {
					var documentBody = GetDocumentBodyFromDataRow(db.Rows[i]);

                    bodyList.Add(documentBody);
                }
                // A query with no matching rows returns an empty list, not null.
                return bodyList;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad table name, is logged and turned into a null
                // return. Callers must treat null as an error and an empty list as "no rows".
                Log.Write(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Inserts one body row into dataTable, also writes its extra-info fields for tables other
        /// than those in the list below, and stores the new row's Id back into documentBody.Id.
        /// Returns 0 on success and throws on failure.
        /// </summary>
        public int DocumentBodyInsert(DocumentBodyBE documentBody, string dataTable)
        {
            // Only for the DocumentsBodys table (table name compared ignoring case), a body with
            // TaxAmount exactly zero but a positive TotalTaxAmount is rejected. For example,
            // TaxAmount 0 with TotalTaxAmount 2.30 throws, while TaxAmount 0 with TotalTaxAmount 0
            // passes. This check sits outside the try, so the exception is not logged here.
            if (dataTable.Equals("DocumentsBodys", StringComparison.InvariantCultureIgnoreCase) && 
                documentBody.TaxAmount == decimal.Zero &&
                documentBody.TotalTaxAmount > decimal.Zero)
            {
                throw new Exception(Language.Translate(41269));
            }

			// Parameter values for every @p_ name used in the insert come from this provider call.
			var paym = _documentBodyProvider.GetDocumentBodyParameters(documentBody);
			// The array holds the body parameters first and leaves NumFields empty slots after
			// them for the extra-info values. For example, with N body parameters and 3 extra
			// fields the array has N + 3 entries, and slots N to N + 2 are filled later by
			// FillDbParameter.
			DbParameter[] parameters = new DbParameter[paym.Length + _extraInfoHelper.NumFields];
            // The column list and the values list must stay in the same order, one placeholder per
            // column. VolumeCount is written here but is not in either update statement, so
            // updates leave its stored value unchanged.
            string sql = "Insert into " + dataTable +
                "(" +
                "     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate" +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice" +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType" +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount" +
                "    , ServiceTaxValue, ServiceTaxUserId " +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate " +
                "    , Commission " +
                "    , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, VolumeCount, Measure1, Measure2, Measure3 " +
                ")" +
                "values(" +
                "    @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_sessionDate, @p_creationUserId, @p_creationDate" +
                "    , @p_closeUserId, @p_closeDate, @p_sortNumber, @p_sortLevel, @p_entityKeyId, @p_itemKeyId, @p_itemGroupId, @p_itemDescription" +
                "    , @p_itemType, @p_quantity, @p_retailPrice, @p_taxId, @p_taxValue, @p_discount, @p_discountValue, @p_totalIncome" +
                "    , @p_totalTaxes, @p_totalDiscounts, @p_headerDiscountAmount, @p_total, @p_paymentType, @p_deleted, @p_deletedDate, @p_orderNumber, @p_terminal" +
                "    , @p_numDocCX, @p_bar, @p_documentTypeId, @p_idShop, @p_reasonsCancellation, @p_observation, @p_isOffer, @p_sortKey " +
                "    , @p_holdingTaxValue, @p_totalHoldingTaxes, @p_currencyId, @p_currencyRate, @p_paymentDivisionDiscount" +
                "    , @p_serviceTaxValue, @p_serviceTaxUserId " +
                "    , @p_documentGuid, @p_guid, @p_parentGuid, @p_netPrice, @p_originWarehouse, @p_destinationWarehouse, @p_discountPercent1, @p_discountPercent2, @p_discountPercent3, @p_totalNetAmount, @p_totalTaxAmount, @p_totalAmount, @p_taxPointDate " +
                "    , @p_commission " +
                "    , @p_stockFlow, @p_stockBehavior, @p_lastCostPrice, @p_averageCostPrice, @p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue, @p_volumeCount, @p_measure1, @p_measure2, @p_measure3 " +
                ");";

                //DocBodysCanceled does not take extra tables (ExtraInfoHelper.NumFields).
                if (dataTable.Equals("DocBodysCanceled", StringComparison.InvariantCultureIgnoreCase) ||
                    dataTable.Equals("DocumentsBodysDeleted", StringComparison.InvariantCultureIgnoreCase) ||
                    dataTable.Equals("tmpdocumentstables", StringComparison.InvariantCultureIgnoreCase) ||
                    StringUtils.Contains(dataTable, "tmpdocumentsbodys", StringComparison.InvariantCultureIgnoreCase))
                    sql += String.Empty;
                else
                    sql += _extraInfoHelper.GetInsertStatement("@p_guid", "@p_documentGuid");

                // The last statement of the batch reads back the highest Id in the table as the
                // new row's Id. On an empty table ifnull makes it 0.
                sql += "select ifnull(max(Id),0) as Id from " + dataTable + ";";
            // Only the part that runs the SQL is inside this try. Errors raised while building the
            // statement, and the tax check above, are not logged here.
            try
            {
				// Copies the body parameters into the front of the larger array, so the extra-info
				// slots start at index paym.Length.
				Array.Copy(paym, parameters, paym.Length);

				//params included to complete the latest parameters that corresponds to the extra info fields 
				_extraInfoHelper.FillDbParameter(_currentDb, parameters, paym.Length, documentBody);

				// Sends the whole batch in one call: the body insert, the optional extra-info
				// insert, and the closing select whose row is read back.
				var data = _currentDb.GetDataRow(sql, parameters);
                // The first column of the returned row is the Id from the closing select. It is
                // parsed from text into an int.
                documentBody.Id = Convert.ToInt32(data[0].ToString());
                // The return value is always 0. The new Id reaches the caller through
                // documentBody.Id.
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike GetAllTableDocuments, insert failures are logged and then rethrown. The
                // caller sees the original exception and documentBody.Id keeps its old value.
                Log.Write(ex);
                throw;
            }
        }

        public int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
        {
			var paym = _documentBodyProvider.GetDocumentBodyParameters(documentBody);
            string sql = "Update " + dataTable +
                "    Set " +
                "        Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId" +
                "        , SerieId = @p_serieId, Number = @p_number, SessionDate = @p_sessionDate, CreationUserId = @p_creationUserId, CreationDate = @p_creationDate" +
                "        , CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, SortNumber = @p_sortNumber, SortLevel = @p_sortLevel, EntityKeyId = @p_entityKeyId" +
                "        , ItemKeyId = @p_itemKeyId, ItemGroupId = @p_itemGroupId, ItemDescription = @p_itemDescription, ItemType = @p_itemType" +
                "        , Quantity = @p_quantity, RetailPrice = @p_retailPrice, TaxId = @p_taxId, TaxValue = @p_taxValue, Discount = @p_discount" +
                "        , DiscountValue = @p_discountValue, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts" +
                "        , Total = @p_total, PaymentType = @p_paymentType, Deleted = @p_deleted, DeletedDate = @p_deletedDate, OrderNumber = @p_orderNumber" +
                "        , Terminal = @p_terminal " +
                "        , NumDocCX = @p_numDocCX, Bar = @p_bar " +
                "        , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop " +
				"		 , ReasonsCancellation = @p_reasonsCancellation, Observation = @p_observation, IsOffer = @p_isOffer, SortKey = @p_sortKey " +
                "        , HoldingTaxValue = @p_holdingTaxValue, TotalHoldingTaxes = @p_totalHoldingTaxes, CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate " +
                "        , PaymentDivisionDiscount = @p_paymentDivisionDiscount, ServiceTaxValue = @p_serviceTaxValue, ServiceTaxUserId = @p_serviceTaxUserId" +
                "        , DocumentGuid = @p_documentGuid, Guid = @p_guid, ParentGuid = @p_parentGuid, NetPrice = @p_netPrice, OriginWarehouse = @p_originWarehouse" +
                "        , DestinationWarehouse = @p_destinationWarehouse, DiscountPercent1 = @p_discountPercent1" +
                "        , DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3 " +
                "        , TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount, TotalAmount = @p_totalAmount, TaxPointDate = @p_taxPointDate, HeaderDiscountAmount = @p_headerDiscountAmount " +
                "        , Commission = @p_commission " +
                "        , StockFlow = @p_stockFlow, StockBehavior = @p_stockBehavior, LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice " +
                "        , TaxAmount = @p_taxAmount, SecondTaxAmount = @p_secondTaxAmount, SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue " +
                "        , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3 " +
                "    Where " +
                "        id = @p_id;";

			try
			{
				// Only the body parameters are passed, with no extra-info slots, because this
				// statement references only @p_ names.
				return _currentDb.ExecuteCommand(sql, paym);
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown with the original stack trace kept by the bare
				// throw.
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Same update as DocumentBodyUpdate, but rows are matched on Guid instead of id. Guid is
		/// left out of the SET list because it is the match key. Every row in dataTable with that
		/// Guid is overwritten.
		/// </summary>
		public int DocumentBodyUpdateByGuid(DocumentBodyBE documentBody, string dataTable)
		{
			var paym = _documentBodyProvider.GetDocumentBodyParameters(documentBody);
			string sql = "Update " + dataTable +
				"    Set " +
				"        Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId" +
				"        , SerieId = @p_serieId, Number = @p_number, SessionDate = @p_sessionDate, CreationUserId = @p_creationUserId, CreationDate = @p_creationDate" +
				"        , CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, SortNumber = @p_sortNumber, SortLevel = @p_sortLevel, EntityKeyId = @p_entityKeyId" +
				"        , ItemKeyId = @p_itemKeyId, ItemGroupId = @p_itemGroupId, ItemDescription = @p_itemDescription, ItemType = @p_itemType" +
				"        , Quantity = @p_quantity, RetailPrice = @p_retailPrice, TaxId = @p_taxId, TaxValue = @p_taxValue, Discount = @p_discount" +
				"        , DiscountValue = @p_discountValue, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts" +
				"        , Total = @p_total, PaymentType = @p_paymentType, Deleted = @p_deleted, DeletedDate = @p_deletedDate, OrderNumber = @p_orderNumber" +
				"        , Terminal = @p_terminal " +
				"        , NumDocCX = @p_numDocCX, Bar = @p_bar " +
				"        , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop " +
				"		 , ReasonsCancellation = @p_reasonsCancellation, Observation = @p_observation, IsOffer = @p_isOffer, SortKey = @p_sortKey " +
				"        , HoldingTaxValue = @p_holdingTaxValue, TotalHoldingTaxes = @p_totalHoldingTaxes, CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate " +
				"        , PaymentDivisionDiscount = @p_paymentDivisionDiscount, ServiceTaxValue = @p_serviceTaxValue, ServiceTaxUserId = @p_serviceTaxUserId" +
				"        , DocumentGuid = @p_documentGuid, ParentGuid = @p_parentGuid, NetPrice = @p_netPrice, OriginWarehouse = @p_originWarehouse" +
				"        , DestinationWarehouse = @p_destinationWarehouse, DiscountPercent1 = @p_discountPercent1" +
				"        , DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3 " +
				"        , TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount, TotalAmount = @p_totalAmount, TaxPointDate = @p_taxPointDate, HeaderDiscountAmount = @p_headerDiscountAmount " +
				"        , Commission = @p_commission " +
				"        , StockFlow = @p_stockFlow, StockBehavior = @p_stockBehavior, LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice " +
				"        , TaxAmount = @p_taxAmount, SecondTaxAmount = @p_secondTaxAmount, SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue " +
				"        , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3 " +
				"    Where " +
				"        Guid = @p_guid;";

			try
			{
				// Returns ExecuteCommand's result unchanged, as the id-based update does.
				return _currentDb.ExecuteCommand(sql, paym);
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown, as in the other write methods.
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Builds a WHERE clause from the non-null fields of criteria, joining each condition with
		/// AND. Returns null when no field is set; in C# concatenation a null string adds nothing,
		/// so a caller can append the result directly. Values are written into the SQL text as
		/// literals, not as parameters.
		/// </summary>
		private string GetBodiesConditions(DocumentSelectionCriteria criteria)
        {
            
            var conditions = new List<string>();

            // TypeId and SeriesId are inserted as plain numbers through string.Format.
            if (criteria.TypeId != null) { conditions.Add(string.Format("DocumentTypeId={0}", criteria.TypeId)); }

            // A null DocumentType column counts as 0, so a criterion of value 0 also matches rows
            // with no DocumentType. The enum is written as its integer value.
            if (criteria.DocumentType != null) { conditions.Add(string.Format("ifnull(DocumentType,0) = {0}", (int)criteria.DocumentType)); }

            if (criteria.SeriesId != null) { conditions.Add(string.Format("SerieId={0}", criteria.SeriesId)); }

            // With both bounds the range is inclusive, for example "Number BETWEEN 10 AND 20".
            // With only one bound the range is open on the other side.
            if (criteria.InitialNumber != null && criteria.FinalNumber != null)
            {
                conditions.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
            } else if (criteria.InitialNumber != null)
            {
                conditions.Add(string.Format("Number >= {0}", criteria.InitialNumber));
            } else if (criteria.FinalNumber != null)
            {
                conditions.Add(string.Format("Number <= {0}", criteria.FinalNumber));
            }

            // Entity keys are compared as quoted text, so order is by characters: '10' sorts
            // before '9'. Each single quote is doubled to stay inside the literal, so A'B becomes
            // 'A''B'.
            if (criteria.InitialEntity != null && criteria.FinalEntity != null)
            {
                conditions.Add("EntityKeyId BETWEEN '" + criteria.InitialEntity.Replace("'", "''") + "' AND '" + criteria.FinalEntity.Replace("'", "''") + "'");
            } else if (criteria.InitialEntity != null)
            {
                conditions.Add("EntityKeyId >= '" + criteria.InitialEntity.Replace("'", "''") + "'");
            } else if (criteria.FinalEntity != null)
            {
                conditions.Add("EntityKeyId <= '" + criteria.FinalEntity.Replace("'", "''") + "'");
            }

            // The salesman range filters on CreationUserId, with the same inclusive and one-sided
            // rules as the number range.
            if (criteria.InitialSalesman != null && criteria.FinalSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
            } else if (criteria.InitialSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));
            } else if (criteria.FinalSalesman != null)
            {
                conditions.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));
            }

            // Dates are compared on date() of the column against yyyy-MM-dd text, so the time of
            // day is ignored and both end days are fully included. Only
            // DateFilterCriteria.CreationDate selects CreationDate. A null criterion or any other
            // value filters on CloseDate.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                DateTime initialDateValue = criteria.InitialDate.Value;
                DateTime finalDateValue = criteria.FinalDate.Value;
                if (criteria.DateFilterCriteria != null)
                {
                    conditions.Add(criteria.DateFilterCriteria == DateFilterCriteria.CreationDate ? 
                        string.Format("date(CreationDate) BETWEEN '{0:yyyy-MM-dd}' AND '{1:yyyy-MM-dd}'", initialDateValue,finalDateValue) :
                        string.Format("date(CloseDate) BETWEEN '{0:yyyy-MM-dd}' AND '{1:yyyy-MM-dd}'", initialDateValue, finalDateValue));
                } else
                {
                    conditions.Add(string.Format("date(CloseDate) BETWEEN '{0:yyyy-MM-dd}' AND '{1:yyyy-MM-dd}'", initialDateValue, finalDateValue));
                }
                
            } else if (criteria.InitialDate != null)
            {
                // With only a start date, rows from that day onward match, using the same column
                // choice as above.
                DateTime initialDateValue = criteria.InitialDate.Value;
                if (criteria.DateFilterCriteria != null)
                {
                    conditions.Add(criteria.DateFilterCriteria == DateFilterCriteria.CreationDate ? 
                        string.Format("date(CreationDate) >= '{0:yyyy-MM-dd}'", initialDateValue) :
                        string.Format("date(CloseDate) >= '{0:yyyy-MM-dd}'", initialDateValue));
                } else
                {
                    conditions.Add(string.Format("date(CloseDate) >= '{0:yyyy-MM-dd}'", initialDateValue));
                }
                
            } else if (criteria.FinalDate != null)
            {
                // With only an end date, rows up to and including that day match.
                DateTime finalDateValue = criteria.FinalDate.Value;
                if (criteria.DateFilterCriteria != null)
                {
                    conditions.Add(criteria.DateFilterCriteria == DateFilterCriteria.CreationDate ?
                        string.Format("date(CreationDate) <= '{0:yyyy-MM-dd}'", finalDateValue) :
                        string.Format("date(CloseDate) <= '{0:yyyy-MM-dd}'", finalDateValue));
                }
                else
                {
                    conditions.Add(string.Format("date(CloseDate) <= '{0:yyyy-MM-dd}'", finalDateValue));
                }
            }

			// Invoice types are matched as quoted text with quotes doubled. A null entry becomes
			// an empty string, which matches rows whose InvoiceType is null or empty because of
			// the ifnull.
			var invoiceTypes = criteria.InvoiceTypes;

			if (invoiceTypes != null && invoiceTypes.Count > 0)
			{
				var array = criteria.InvoiceTypes.Select(t => (t ?? string.Empty).Replace("'", "''")).ToArray();
				conditions.Add(" ifnull(InvoiceType,'') IN ('" + string.Join("','", array) + "') ");
			}

			// SeriesIds adds its own IN clause, ANDed with any single SeriesId condition. For
			// example, SeriesId 2 together with SeriesIds {3, 4} matches no rows. An empty list
			// adds nothing.
			var seriesIds = criteria.SeriesIds;
			if (seriesIds != null && seriesIds.Count > 0)
			{
				var array = criteria.SeriesIds.ToArray();
				conditions.Add(" SerieId IN (" + string.Join(",",array) +") ");
			}

			// Conditions appear in the fixed order they were added, for example " WHERE
			// DocumentTypeId=1 AND SerieId=2".
			if (conditions != null && conditions.Count > 0) {
                return " WHERE " + string.Join(" AND ", conditions.ToArray());
            }

            // Null, not an empty string, means that no criterion was set.
            return null;
        }
    }
}
