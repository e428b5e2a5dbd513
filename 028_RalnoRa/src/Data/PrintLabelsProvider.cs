/*
 * Gathers the item quantities used to print labels, either from a range of sale or purchase
 * documents or from warehouse stock. The connection is chosen at construction: the parameterless
 * form takes Db.CurrentDatabase, and the other takes a given DbUniversal. GetItemsFromDocuments
 * groups the document lines by item and attribute combination. GetQuantityStockbyWarehouse then
 * returns the available stock for one such combination, so the attribute code built by the first
 * query must match the format stored in ItemStock.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data.Common;

namespace RalnoRa.Data
{
    public class PrintLabelsProvider
    {
        readonly DbUniversal _currentDb;

        public PrintLabelsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PrintLabelsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region Methods

        /// <summary>
        /// Returns a map from item key to tuples of (attribute code, summed quantity, line guid).
        /// Document numbers from startDocNumber to finalDocNumber are included at both ends.
        /// </summary>
        public Dictionary<string, List<Tuple<string, decimal, string>>> GetItemsFromDocuments(int docType, int serieId, int startDocNumber, int finalDocNumber)
        {
            DbParameter[] parameters = new DbParameter[4];
            Dictionary<string, List<Tuple<string, decimal, string>>> itemsList = new Dictionary<string, List<Tuple<string, decimal, string>>>();
            // The subquery builds each line's attribute code as {attributeId,valueId} pairs sorted
            // by attribute id and joined with ';'. Pairs (3,7) and (1,2) give "{1,2};{3,7}". Lines
            // without attributes get a null code and are grouped together.
            string query = @" 
                            SELECT
                                docBodys.ItemKeyId AS ItemKeyId, 
                                SUM(docBodys.Quantity) AS Quantity,
                                Attribs.AttributeCode,
                                docBodys.Guid AS DocDetailGuid
                            FROM
                                documentsbodys AS docBodys 
                            LEFT JOIN 
                                (SELECT DocumentGuid, DetailGuid, ItemKeyId, group_concat('{', Attributeid, ',', attributevalueid,'}' ORDER BY Attributeid SEPARATOR ';') AS attributecode FROM
                                    detailitemattributesmapping GROUP BY DocumentGuid, DetailGuid, ItemKeyId) AS attribs ON docBodys.documentguid=attribs.documentguid AND docBodys.guid = attribs.detailGuid
                            WHERE 
                                docBodys.DocumentTypeId = @p_docType AND
                                docBodys.SerieId = @p_serieId AND 
                                (docBodys.Number >= @p_startDocNumber AND docBodys.Number <= @p_finalDocNumber) AND
                                docBodys.ItemType != 12 
                            GROUP BY docBodys.ItemKeyId, Attribs.AttributeCode
                            ORDER BY Id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_docType", docType);
                parameters[1] = _currentDb.CreateParameter("@p_serieId", serieId);
                parameters[2] = _currentDb.CreateParameter("@p_startDocNumber", startDocNumber);
                parameters[3] = _currentDb.CreateParameter("@p_finalDocNumber", finalDocNumber);

                DataTable rdr = _currentDb.GetDataTable(query, parameters);
                if (rdr != null)
                {
                    for (int i = 0; i < rdr.Rows.Count; i++)
                    {
                        DataRow row = rdr.Rows[i];
                        // Rows with no item key or no quantity are skipped rather than recorded as
                        // zero.
                        if (!row.IsNull("ItemKeyId") && !row.IsNull("Quantity"))
                        {
                            string itemKeyId = rdr.Rows[i]["ItemKeyId"].ToString();
                            if (!itemsList.ContainsKey(itemKeyId))
                            {
                                itemsList.Add(itemKeyId, new List<Tuple<string, decimal, string>>());
                            }
                            // A null attribute code becomes an empty string. The guid is that of a
                            // line within the group, since DocDetailGuid is not part of the GROUP
                            // BY.
                            string attrCode = !row.IsNull("AttributeCode") ? row["AttributeCode"].ToString() : string.Empty;
                            string detailGuid = !row.IsNull("DocDetailGuid") ? row["DocDetailGuid"].ToString() : string.Empty;
                            itemsList[itemKeyId].Add(new Tuple<string, decimal, string>(attrCode, Convert.ToDecimal(rdr.Rows[i]["Quantity"].ToString()), detailGuid));
                        }
                    }
                    return itemsList;
                }
                // A null table returns null, while an empty result returns an empty dictionary.
                return null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns AvailableQuantity for one item and attribute code. A positive warehouseId limits
        /// the search to that warehouse, and zero or less searches all of them.
        /// </summary>
        public decimal GetQuantityStockbyWarehouse(string itemKeyId, string attributeCode, int warehouseId)
        {
            DbParameter[] parameters = new DbParameter[3];

            string query = @"SELECT
                               ItemKeyId,
                           	   AvailableQuantity
                           FROM
                               ItemStock
                           WHERE
                               <<ALLWAREHOUSES>> 
                               ItemKeyId = @p_itemKeyId AND 
                               AttributeCode = @p_attributeCode
                           ;";

            if (warehouseId > 0)
            {
                // The placeholder is replaced by a condition ending in "and" so that the next
                // condition still reads correctly; the empty replacement drops it entirely.
                query = query.Replace("<<ALLWAREHOUSES>>", " WarehouseId = @p_warehouseId and");
            }
            else
            {
                query = query.Replace("<<ALLWAREHOUSES>>", "");
            }
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
				parameters[1] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
				parameters[2] = _currentDb.CreateParameter("@p_attributeCode", attributeCode);

				// Only the row GetDataRow returns is read. Without a warehouse filter, that row
				// stands for one warehouse, not a total. No row, or a null key or quantity, yields
				// 0.
				DataRow rdr = _currentDb.GetDataRow(query, parameters);
				if (rdr != null)
				{
					if (!rdr.IsNull("ItemKeyId") && !rdr.IsNull("AvailableQuantity"))
					{
						return Convert.ToDecimal(rdr["AvailableQuantity"].ToString());
					}
					return 0;
				}
				return 0;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
        }

        #endregion Methods
    }
}
