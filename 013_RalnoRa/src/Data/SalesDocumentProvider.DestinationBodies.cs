/*
 * Loads document body lines in two ways: the origin lines that a destination document references,
 * and a single body line together with its direct children. The first method joins the body table
 * to the reference table and copies each DataRow onto a DocumentBodyBE one column at a time. It
 * then nests lines under a parent line it has already loaded. The second method builds a query for
 * one line plus every line whose ParentGuid points at it, passes the table to
 * GetAllDocumentBodyOf, and picks the requested line from the result. Both methods read through
 * the shared _currentDb and its parameter factory.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
    /// <summary>
    /// Returns the origin body lines linked to destinationDocumentGuid. A line is picked when its
    /// DocumentGuid and Guid match OriginDocumentGuid and OriginBodyGuid of a reference row whose
    /// DestinationDocumentGuid is the argument. When JustConversion is true, only reference rows
    /// with relationType 2 count. A null table or an empty result gives an empty list, never null.
    /// Child lines are nested under their parents rather than returned flat, so the list can hold
    /// fewer entries than the table has rows.
    /// </summary>
    public System.Collections.Generic.List<RalnoRa.Entities.DocumentBodyBE> GetAllDocumentBodyFromDestination(System.Guid destinationDocumentGuid, bool JustConversion)
    {
      System.Data.Common.DbParameter[] dbParams = new System.Data.Common.DbParameter[1];
      // The one named parameter is bound here and used only in the WHERE clause, so the optional
      // relationType filter below needs no parameter of its own.
      dbParams[0] = _currentDb.CreateParameter("@p_guid", destinationDocumentGuid);
      // DR.Quantity is aliased OriginQuantity so it does not clash with the DB.Quantity that DB.*
      // already brings in. The mapping below reads this alias and not the body's own quantity.
      string query = "SELECT DB.*, DR.Quantity AS OriginQuantity FROM DocumentsBodys AS DB INNER JOIN Documentsreferences AS DR ON DB.DocumentGuid=DR.OriginDocumentGuid AND DB.Guid=DR.OriginBodyGuid WHERE DR.DestinationDocumentGuid=@p_guid";
      if (JustConversion)
      {
        // This text is added after the WHERE clause with AND, so it must stay the last thing added
        // to the query. Anything appended after it, such as an ORDER BY, would have to come after
        // this filter.
        query += " AND DR.relationType=2";
      }

      System.Data.DataTable table = _currentDb.GetDataTable(query, dbParams);
      System.Collections.Generic.List<RalnoRa.Entities.DocumentBodyBE> list = new System.Collections.Generic.List<RalnoRa.Entities.DocumentBodyBE>();
      // When the data layer gives no table, the loop is skipped and the same empty list is
      // returned.
      if (table != null)
      {
        for (int i = 0; i < table.Rows.Count; i++)
        {
          RalnoRa.Entities.DocumentBodyBE documentBody = new RalnoRa.Entities.DocumentBodyBE();
          System.Data.DataRow row = table.Rows[i];
          // Id is the only column read without an IsNull check, so every joined row is expected to
          // carry one. Convert.ToInt32 on a DBNull value would throw an InvalidCastException.
          documentBody.Id = System.Convert.ToInt32(row["Id"]);

          // Every column from here on follows one pattern. A DBNull value leaves the property at
          // whatever the entity set at construction. Numeric values are turned into text and then
          // parsed, so integers go through Convert.ToInt32(string) using the current culture, and
          // decimals go through StringUtils.StringToDecimal.
          if (!row.IsNull("Session"))
          {
            documentBody.Session = System.Convert.ToInt32(row["Session"].ToString());
          }

          if (!row.IsNull("Shift"))
          {
            documentBody.Shift = System.Convert.ToInt32(row["Shift"].ToString());
          }

          if (!row.IsNull("SaleZoneAreaObjectId"))
          {
            documentBody.SaleZoneAreaObjectId = System.Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
          }

          if (!row.IsNull("DocumentTypeId"))
          {
            documentBody.DocumentTypeId = System.Convert.ToInt32(row["DocumentTypeId"].ToString());
          }

          if (!row.IsNull("SerieId"))
          {
            documentBody.SerieId = System.Convert.ToInt32(row["SerieId"].ToString());
          }

          if (!row.IsNull("Number"))
          {
            documentBody.Number = System.Convert.ToInt32(row["Number"].ToString());
          }

          if (!row.IsNull("SessionDate"))
          {
            documentBody.SessionDate = System.Convert.ToDateTime(row["SessionDate"].ToString());
          }

          if (!row.IsNull("CreationUserId"))
          {
            documentBody.CreationUserId = System.Convert.ToInt32(row["CreationUserId"].ToString());
          }

          if (!row.IsNull("CloseUserId"))
          {
            documentBody.CloseUserId = System.Convert.ToInt32(row["CloseUserId"].ToString());
          }

          if (!row.IsNull("SortNumber"))
          {
            documentBody.SortNumber = System.Convert.ToInt32(row["SortNumber"].ToString());
          }

          if (!row.IsNull("SortLevel"))
          {
            documentBody.SortLevel = System.Convert.ToInt32(row["SortLevel"].ToString());
          }

          if (!row.IsNull("EntityKeyId"))
          {
            documentBody.EntityKeyId = row["EntityKeyId"].ToString();
          }

          if (!row.IsNull("ItemKeyId"))
          {
            documentBody.ItemKeyId = row["ItemKeyId"].ToString();
          }

          if (!row.IsNull("ItemGroupId"))
          {
            documentBody.ItemGroupId = System.Convert.ToInt32(row["ItemGroupId"].ToString());
          }

          if (!row.IsNull("ItemDescription"))
          {
            documentBody.ItemDescription = row["ItemDescription"].ToString();
          }

          if (!row.IsNull("ItemType"))
          {
            documentBody.ItemType = System.Convert.ToInt32(row["ItemType"].ToString());
          }

          if (!row.IsNull("Quantity"))
          {
            // The null check is on the body's own Quantity column, but the value comes from
            // OriginQuantity, which is the quantity stored on the reference row. For example, a
            // body line of 10 units referenced with quantity 4 comes back with Quantity 4.
            documentBody.Quantity = RalnoRa.Utils.StringUtils.StringToDecimal(row["OriginQuantity"].ToString());
          }

          if (!row.IsNull("RetailPrice"))
          {
            documentBody.RetailPrice = RalnoRa.Utils.StringUtils.StringToDecimal(row["RetailPrice"].ToString());
          }

          if (!row.IsNull("TaxId"))
          {
            documentBody.TaxId = System.Convert.ToInt32(row["TaxId"].ToString());
          }

          if (!row.IsNull("TaxValue"))
          {
            documentBody.TaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(row["TaxValue"].ToString());
          }

          if (!row.IsNull("Discount"))
          {
            documentBody.Discount = row["Discount"].ToString();
          }

          if (!row.IsNull("DiscountValue"))
          {
            documentBody.DiscountValue = RalnoRa.Utils.StringUtils.StringToDecimal(row["DiscountValue"].ToString());
          }

          if (!row.IsNull("TotalIncome"))
          {
            documentBody.TotalIncome = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalIncome"].ToString());
          }

          if (!row.IsNull("TotalTaxes"))
          {
            documentBody.TotalTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
          }

          if (!row.IsNull("TotalDiscounts"))
          {
            documentBody.TotalDiscounts = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
          }

          if (!row.IsNull("Total"))
          {
            documentBody.Total = RalnoRa.Utils.StringUtils.StringToDecimal(row["Total"].ToString());
          }

          if (!row.IsNull("PaymentType"))
          {
            documentBody.PaymentType = System.Convert.ToInt32(row["PaymentType"].ToString());
          }

          if (!row.IsNull("Deleted"))
          {
            // The raw Deleted value goes to DbUtil.GetBoolean together with _currentDb.DbType, so
            // how it becomes a bool depends on the database engine in use and not on a fixed text
            // comparison.
            documentBody.Deleted = DbUtil.GetBoolean(_currentDb.DbType, row["Deleted"]);
          }

          if (!row.IsNull("OrderNumber"))
          {
            documentBody.OrderNumber = System.Convert.ToInt32(row["OrderNumber"].ToString());
          }

          if (!row.IsNull("CreationDate"))
          {
            documentBody.CreationDate = System.Convert.ToDateTime(row["CreationDate"].ToString());
          }

          if (!row.IsNull("CloseDate"))
          {
            // The column is CloseDate, but the property it fills is ClosedDate.
            documentBody.ClosedDate = System.Convert.ToDateTime(row["CloseDate"].ToString());
          }

          if (!row.IsNull("DeletedDate"))
          {
            documentBody.DeletedDate = System.Convert.ToDateTime(row["DeletedDate"].ToString());
          }

          if (!row.IsNull("Terminal"))
          {
            documentBody.Terminal = System.Convert.ToInt32(row["Terminal"].ToString());
          }

          if (!row.IsNull("NumDocCX"))
          {
            documentBody.NumDocCX = System.Convert.ToInt32(row["NumDocCX"].ToString());
          }

          if (!row.IsNull("Bar"))
          {
            documentBody.Bar = System.Convert.ToInt32(row["Bar"].ToString());
          }

          if (!row.IsNull("IdShop"))
          {
            documentBody.IdShop = System.Convert.ToInt32(row["IdShop"].ToString());
          }

          if (!row.IsNull("ReasonsCancellation"))
          {
            documentBody.ReasonsCancellation = System.Convert.ToInt32(row["ReasonsCancellation"].ToString());
          }

          if (!row.IsNull("Observation"))
          {
            documentBody.Observation = row["Observation"].ToString();
          }

          if (!row.IsNull("IsOffer"))
          {
            // The value is compared as text. "2" maps to Automatic and "1" maps to Manual. Any
            // other non-null value, for example "0", maps to None.
            string value = row["IsOffer"].ToString();
            if (value == "2")
            {
              documentBody.IsOffer = RalnoRa.Utils.OfferMethod.Automatic;
            }
            else
              if (value == "1")
            {
              documentBody.IsOffer = RalnoRa.Utils.OfferMethod.Manual;
            }
            else
            {
              documentBody.IsOffer = RalnoRa.Utils.OfferMethod.None;
            }
          }

          if (!row.IsNull("SortKey"))
          {
            documentBody.SortKey = System.Convert.ToInt32(row["SortKey"].ToString());
          }

          if (!row.IsNull("HoldingTaxValue"))
          {
            documentBody.HoldingTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
          }

          if (!row.IsNull("TotalHoldingTaxes"))
          {
            documentBody.TotalHoldingTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
          }

          if (!row.IsNull("CurrencyId"))
          {
            documentBody.CurrencyId = System.Convert.ToInt32(row["CurrencyId"].ToString());
          }

          if (!row.IsNull("CurrencyRate"))
          {
            documentBody.CurrencyRate = RalnoRa.Utils.StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
          }

          if (!row.IsNull("PaymentDivisionDiscount"))
          {
            documentBody.PaymentDivisionDiscount = RalnoRa.Utils.StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
          }

          if (!row.IsNull("ServiceTaxValue"))
          {
            documentBody.ServiceTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
          }

          if (!row.IsNull("ServiceTaxUserId"))
          {
            documentBody.ServiceTaxUserId = System.Convert.ToInt32(row["ServiceTaxUserId"].ToString());
          }

          // Guid columns also need non-empty text, because new Guid("") throws a FormatException.
          // An empty or null column therefore leaves the property unassigned instead of failing
          // the whole load.
          if (!row.IsNull("DocumentGuid") && !string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
          {
            documentBody.DocumentGuid = new System.Guid(row["DocumentGuid"].ToString());
          }

          if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
          {
            documentBody.Guid = new System.Guid(row["Guid"].ToString());
          }

          if (!row.IsNull("ParentGuid") && !string.IsNullOrEmpty(row["ParentGuid"].ToString()))
          {
            documentBody.ParentGuid = new System.Guid(row["ParentGuid"].ToString());
          }

          if (!row.IsNull("NetPrice"))
          {
            documentBody.NetPrice = RalnoRa.Utils.StringUtils.StringToDecimal(row["NetPrice"].ToString());
          }

          if (!row.IsNull("OriginWarehouse"))
          {
            documentBody.OriginWarehouse = System.Convert.ToInt32(row["OriginWarehouse"].ToString());
          }

          if (!row.IsNull("DestinationWarehouse"))
          {
            documentBody.DestinationWarehouse = System.Convert.ToInt32(row["DestinationWarehouse"].ToString());
          }

          if (!row.IsNull("DiscountPercent1"))
          {
            documentBody.DiscountPercent1 = RalnoRa.Utils.StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
          }

          if (!row.IsNull("DiscountPercent2"))
          {
            documentBody.DiscountPercent2 = RalnoRa.Utils.StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
          }

          if (!row.IsNull("DiscountPercent3"))
          {
            documentBody.DiscountPercent3 = RalnoRa.Utils.StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
          }

          if (!row.IsNull("TotalNetAmount"))
          {
            documentBody.TotalNetAmount = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
          }

          if (!row.IsNull("TotalTaxAmount"))
          {
            documentBody.TotalTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
          }

          if (!row.IsNull("TotalAmount"))
          {
            documentBody.TotalAmount = RalnoRa.Utils.StringUtils.StringToDecimal(row["TotalAmount"].ToString());
          }

          if (!row.IsNull("TaxPointDate"))
          {
            documentBody.TaxPointDate = System.Convert.ToDateTime(row["TaxPointDate"].ToString());
          }

          if (!row.IsNull("StockFlow"))
          {
            documentBody.StockFlow = System.Convert.ToInt32(row["StockFlow"].ToString());
          }

          if (!row.IsNull("StockBehavior"))
          {
            documentBody.StockBehavior = System.Convert.ToInt32(row["StockBehavior"].ToString());
          }

          if (!row.IsNull("LastCostPrice"))
          {
            documentBody.LastCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
          }

          if (!row.IsNull("AverageCostPrice"))
          {
            documentBody.AverageCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
          }

          if (!row.IsNull("VolumeCount"))
          {
            documentBody.VolumeCount = RalnoRa.Utils.StringUtils.StringToDecimal(row["VolumeCount"].ToString());
          }

          _ = documentBody.ParentGuid;
          // Lines with a ParentGuid are nested, except EcoTax items, which always stay at the top
          // level. Only top-level entries are searched, and only those already added, so a parent
          // must come earlier in the table. The query has no ORDER BY, so row order comes from the
          // database. Example: rows A (no parent), B (parent A), C (parent B) give the list [A, C]
          // with A.ChildList = [B], because C's parent B is not at the top level.
          if (documentBody.ParentGuid != System.Guid.Empty && documentBody.ItemType != (int)RalnoRa.Utils.ItemType.EcoTax)
          {
            RalnoRa.Entities.DocumentBodyBE value2 = list.FirstOrDefault((RalnoRa.Entities.DocumentBodyBE x) => x.Guid == documentBody.ParentGuid);
            if (value2 != null)
            {
              value2.ChildList.Add(documentBody);
            }
            else
            {
              // A child whose parent has not been found among the top-level entries so far is kept
              // as a top-level line, so it is not dropped.
              list.Add(documentBody);
            }
          }
          else
          {
            list.Add(documentBody);
          }
        }
        return list;
      }

      return list;
    }

    /// <summary>
    /// Loads one body line by its guid, along with the lines whose ParentGuid is that guid. If a
    /// matching line is found it is returned. Otherwise the first line that GetAllDocumentBodyOf
    /// produced is returned, and null comes back when it returns null or an empty list. Any
    /// exception is logged and thrown again.
    /// </summary>
    public RalnoRa.Entities.DocumentBodyBE DocumentBodySelect(System.Guid documentBodyGuid)
    {
      // The derived table temp unions @p_guid with the guids of its direct children, and UNION
      // removes duplicates, so the JOIN yields the requested line and its children only.
      // Grandchildren are not included. IFNULL supplies 0 for SortKey and both holding-tax
      // columns, 1 for CurrencyId, and empty text for the unit columns. The extra-info fields from
      // _extraInfoHelper.GetFields("DBEX") are placed into the select list, so that alias must
      // match the LEFT JOIN alias of DocumentsBodysExtraInfo. Rows come back ordered by DB.Id.
      string query = "SELECT \r\n                                DB.Id,\r\n                                DB.Session,\r\n                                DB.Shift,\r\n                                DB.SaleZoneAreaObjectId,\r\n                                DB.DocumentTypeId,\r\n                                DB.SerieId,\r\n                                DB.Number,\r\n                                DB.SessionDate,\r\n                                DB.CreationUserId,\r\n                                DB.CreationDate,\r\n                                DB.CloseUserId,\r\n                                DB.CloseDate,\r\n                                DB.SortNumber,\r\n                                DB.SortLevel,\r\n                                DB.EntityKeyId,\r\n                                DB.ItemKeyId,\r\n                                DB.ItemGroupId,\r\n                                DB.ItemDescription,\r\n                                DB.ItemType,\r\n                                DB.Quantity,\r\n                                DB.RetailPrice,\r\n                                DB.TaxId,\r\n                                DB.TaxValue,\r\n                                DB.Discount,\r\n                                DB.DiscountValue,\r\n                                DB.TotalIncome,\r\n                                DB.TotalTaxes,\r\n                                DB.TotalDiscounts,\r\n                                DB.HeaderDiscountAmount,\r\n                                DB.Total,\r\n                                DB.PaymentType,\r\n                                DB.Deleted,\r\n                                DB.DeletedDate,\r\n                                DB.OrderNumber,\r\n                                DB.Terminal,\r\n                                DB.NumDocCX,\r\n                                DB.Bar,\r\n                                DB.IdShop,\r\n                                DB.ReasonsCancellation,\r\n                                DB.Observation,\r\n                                DB.IsOffer,\r\n                                IFNULL(DB.SortKey, 0) AS SortKey,\r\n                                IFNULL(HoldingTaxValue, 0) AS HoldingTaxValue,\r\n                                IFNULL(TotalHoldingTaxes, 0) AS TotalHoldingTaxes,\r\n                                IFNULL(DB.CurrencyId, 1) AS CurrencyId,\r\n                                DB.CurrencyRate,\r\n                                XT.DocumentDescription AS TaxDocDescriptionHolder,\r\n                                IFNULL(XConfigItemsUnits.Description, '') AS ItemUnitDescription,\r\n                                IFNULL(XConfigItemsUnits.ShortName, '') AS ItemUnit,\r\n                                DB.PaymentDivisionDiscount,\r\n                                DB.ServiceTaxValue,\r\n                                DB.ServiceTaxUserId,\r\n                                DB.DocumentGuid,\r\n                                DB.Guid,\r\n                                DB.ParentGuid,\r\n                                DB.NetPrice,\r\n                                DB.OriginWarehouse,\r\n                                DB.DestinationWarehouse,\r\n                                DB.DiscountPercent1,\r\n                                DB.DiscountPercent2,\r\n                                DB.DiscountPercent3,\r\n                                DB.TotalNetAmount,\r\n                                DB.TotalTaxAmount,\r\n                                DB.TotalAmount,\r\n                                DB.TaxPointDate,\r\n                                DB.Commission,\r\n                                DB.StockFlow,\r\n                                DB.StockBehavior,\r\n                                DB.LastCostPrice,\r\n                                DB.AverageCostPrice,\r\n                                DB.VolumeCount,\r\n                                DB.Measure1,\r\n                                DB.Measure2,\r\n                                DB.Measure3,\r\n                                " + _extraInfoHelper.GetFields("DBEX") + "\r\n                            FROM\r\n                                DocumentsBodys AS DB\r\n                                    JOIN\r\n                                (SELECT @p_guid AS guid UNION SELECT \r\n                                    Guid\r\n                                FROM\r\n                                    DocumentsBodys\r\n                                WHERE\r\n                                    ParentGuid = @p_guid) AS temp ON DB.Guid = temp.guid\r\n                                    LEFT JOIN\r\n                                DocumentsBodysExtraInfo AS DBEX ON DB.Guid = DBEX.Guid AND DB.DocumentGuid = DBEX.DocumentGuid\r\n                                    LEFT JOIN\r\n                                xconfigtaxes AS XT ON DB.TaxId = XT.Id\r\n                                    LEFT JOIN\r\n                                ItemsGroups ON DB.ItemGroupId = ItemsGroups.Id\r\n                                    LEFT JOIN\r\n                                Items ON DB.ItemKeyId = Items.KeyId\r\n                                    LEFT JOIN\r\n                                XConfigItemsUnits ON Items.UnitOfSale = XConfigItemsUnits.Id\r\n                            ORDER BY DB.Id;";
      try
      {
        System.Data.Common.DbParameter[] dbParams = new System.Data.Common.DbParameter[1];
        dbParams[0] = _currentDb.CreateParameter("@p_guid", documentBodyGuid);
        // @p_guid appears twice in the query text, in the union and in the child filter. The
        // single named parameter created above is bound to both places.
        var table = _currentDb.GetDataTable(query, dbParams);
        List<RalnoRa.Entities.DocumentBodyBE> bodyList = GetAllDocumentBodyOf(table);
        if (bodyList != null && bodyList.Count > 0)
        {
          // The requested guid is searched for in the mapped list first. If the requested row is
          // absent, the union still returns its children, so the fallback can hand back a child
          // line. For example, with no row for G but one child whose ParentGuid is G, the result
          // is that child.
          RalnoRa.Entities.DocumentBodyBE items = bodyList.Find((RalnoRa.Entities.DocumentBodyBE x) => x.Guid == documentBodyGuid);
          if (items != null)
          {
            return items;
          }

          return bodyList[0];
        }

        // Null here means the mapping produced no lines at all, so callers must check for null
        // before using the result.
        return null;
      }
      catch (System.Exception ex)
      {
        // The exception is logged and then rethrown with a bare throw, which keeps the original
        // stack trace for the caller.
        RalnoRa.Utils.Log.Write(ex);
        throw;
      }
    }
  }
}
