/*
 * Maps rows of the ItemsGroups table, joined with any ExtraConfigData row tagged with the
 * ItemGroupBE type name, to ItemGroupBE objects and writes them back. Get reads one group by id
 * and GetAll reads every group ordered by id. Save sends an entity to Insert or Update, and Delete
 * removes it; each write also touches the extra config data, and on MySQL the extendable-object
 * data as well. Every query runs on the single DbUniversal captured at construction, whose DbType
 * also picks the boolean and cast handling. Tree helpers move a group under a new parent, walk the
 * parent chain to refuse loops, refuse deletes of non-empty groups and suggest the next id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalnoRa.Entities;
using System.Data.Common;
using System.Data;
using System.Xml.XPath;


namespace RalnoRa.Data
{
    /// <summary>
    /// Implements IEntityProvider for ItemGroupBE, but Fill only throws NotSupportedException.
    /// Callers going through the interface must therefore populate entities with Get or GetAll.
    /// </summary>
    public class ItemGroupProvider : IEntityProvider<ItemGroupBE>
    {
        /// <summary>
        /// Connection wrapper used by every query and command in the class. Its DbType also selects
        /// the SQL cast in Get, the boolean conversion in DbUtil.GetBoolean, and whether the
        /// MySQL-only extendable-object provider runs.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Copies Db.CurrentDatabase once, at construction. If Db.CurrentDatabase is pointed at
        /// another database later, this instance keeps the one it received.
        /// </summary>
        public ItemGroupProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the caller choose the database, for example to share one DbUniversal with other
        /// providers. The same object is passed on to the ExtendableObjectDataProvider instances
        /// created in Delete, Insert and Update.
        /// </summary>
        public ItemGroupProvider(DbUniversal context)
        {
            _currentDb = context;
        }


        /// <summary>
        /// Loads one group with a single-row query and maps every column by hand. NULL columns
        /// become 0, "", false or true, depending on the field. Returns null when GetDataRow
        /// returns no row. Any failure is logged and rethrown.
        /// </summary>
        public ItemGroupBE Get(int itemGroupId)
        {
            try
            {
                // The only placeholder in the query is @p_id, so one slot is enough.
                DbParameter[] parameters = new DbParameter[1];

                // The three VisibleOn columns are wrapped by DbUtil.CastToInt for the current
                // DbType and aliased back to their own names, so the mapping below reads them
                // unchanged. The left join keeps groups that have no ExtraConfigData row; for
                // those, Data comes back NULL. The ObjectType filter is the full type name from
                // typeof(...).ToString(), so only config rows written for ItemGroupBE match.
                string sql = @"Select 
                                        IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission
                                        , MaxDiscount
	                                    , OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3
	                                    , Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13
	                                    , Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3
	                                    , Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp
	                                    , " + DbUtil.CastToInt(_currentDb.DbType, "VisibleOnFAMIX", 1) + @" as VisibleOnFAMIX
	                                    , " + DbUtil.CastToInt(_currentDb.DbType, "VisibleOnAUTOPLU", 1) + @" as VisibleOnAUTOPLU
	                                    , " + DbUtil.CastToInt(_currentDb.DbType, "VisibleOnDELIVERY", 1) + @" as VisibleOnDELIVERY, Commission, VisibleOnMobile, Data 
                                    From ItemsGroups
                                    left join ExtraConfigData on itemsgroups.id = ExtraConfigData.id and ExtraConfigData.ObjectType = '"+typeof(ItemGroupBE).ToString()+@"' 
                                    Where 
                                        itemsgroups.Id = @p_id;";

                // The id is bound as a parameter, not concatenated, so only the type name is
                // spliced into the SQL text.
                parameters[0] = _currentDb.CreateParameter("@p_id", itemGroupId);

                // GetDataRow yields a single DataRow rather than a reader, so no connection-side
                // cursor has to be closed here.
                DataRow reader = _currentDb.GetDataRow(sql, parameters);

                // A null row means no group matched the id, and the method returns null instead of
                // throwing.
                if (reader != null)
                {
                    ItemGroupBE itemGroup = new ItemGroupBE();

                    // Id is not in the select list, so it is taken from the argument that matched
                    // the WHERE clause.
                    itemGroup.Id = itemGroupId;
                    // Integer columns are turned to text and parsed with Convert.ToInt32, so any
                    // numeric type the provider returns converts as long as its text is a whole
                    // number. For example, a long 12 becomes "12" and then 12, while text such as
                    // "12.5" throws FormatException and ends in the catch block.
                    if (!reader.IsNull("IdParent"))
                    {
                        itemGroup.IdParent = Convert.ToInt32(reader["IdParent"].ToString());
                    }
                    else
                    {
                        itemGroup.IdParent = 0;
                    }

                    if (!reader.IsNull("ParentOrder"))
                    {
                        itemGroup.ParentOrder = Convert.ToInt32(reader["ParentOrder"].ToString());
                    }
                    else
                    {
                        itemGroup.ParentOrder = 0;
                    }

                    // Text fields default to an empty string, never null, so callers can use
                    // Description without a null check.
                    if (!reader.IsNull("Description"))
                    {
                        itemGroup.Description = reader["Description"].ToString();
                    }
                    else
                    {
                        itemGroup.Description = "";
                    }

                    if (!reader.IsNull("ItemType"))
                    {
                        itemGroup.ItemType = Convert.ToInt32(reader["ItemType"].ToString());
                    }
                    else
                    {
                        itemGroup.ItemType = 0;
                    }

                    if (!reader.IsNull("UnitOfSale"))
                    {
                        itemGroup.UnitOfSale = Convert.ToInt32(reader["UnitOfSale"].ToString());
                    }
                    else
                    {
                        itemGroup.UnitOfSale = 0;
                    }

                    if (!reader.IsNull("ProductionWarehouse"))
                    {
                        itemGroup.ProductionWarehouse = Convert.ToInt32(reader["ProductionWarehouse"].ToString());
                    }
                    else
                    {
                        itemGroup.ProductionWarehouse = 0;
                    }

                    // Decimal columns are parsed from their text form by
                    // Utils.StringUtils.StringToDecimal rather than read with a typed getter. The
                    // outcome therefore follows that helper's parsing rules.
                    if (!reader.IsNull("SaleComission"))
                    {
                        itemGroup.SaleComission = Utils.StringUtils.StringToDecimal(reader["SaleComission"].ToString());
                    }
                    else
                    {
                        itemGroup.SaleComission = 0;
                    }

                    if (!reader.IsNull("MaxDiscount"))
                    {
                        itemGroup.MaxDiscount = Utils.StringUtils.StringToDecimal(reader["MaxDiscount"].ToString());
                    }
                    else
                    {
                        itemGroup.MaxDiscount = 0;
                    }

                    if (!reader.IsNull("OrdersPrintingOrder"))
                    {
                        itemGroup.OrdersPrintingOrder = Convert.ToInt32(reader["OrdersPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemGroup.OrdersPrintingOrder = 0;
                    }

                    if (!reader.IsNull("DocumentsPrintingOrder"))
                    {
                        itemGroup.DocumentsPrintingOrder = Convert.ToInt32(reader["DocumentsPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemGroup.DocumentsPrintingOrder = 0;
                    }

                    // Boolean columns go through DbUtil.GetBoolean with the current DbType,
                    // because databases store flags differently. NULL maps to false.
                    if (!reader.IsNull("ReplacementReportsIncluded"))
                    {
                        itemGroup.ReplacementReportsIncluded = DbUtil.GetBoolean(_currentDb.DbType, reader["ReplacementReportsIncluded"]);
                    }
                    else
                    {
                        itemGroup.ReplacementReportsIncluded = false;
                    }

                    // Printer1 through Printer20 all follow the same rule: the flag is converted
                    // when present and set to false when NULL. Adding a printer column needs the
                    // select list, this mapping, GetAll, both SQL statements in Insert and Update,
                    // and the parameter arrays changed together.
                    if (!reader.IsNull("Printer1"))
                    {
                        itemGroup.Printer1 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer1"]);
                    }
                    else
                    {
                        itemGroup.Printer1 = false;
                    }

                    if (!reader.IsNull("Printer2"))
                    {
                        itemGroup.Printer2 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer2"]);
                    }
                    else
                    {
                        itemGroup.Printer2 = false;
                    }

                    if (!reader.IsNull("Printer3"))
                    {
                        itemGroup.Printer3 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer3"]);
                    }
                    else
                    {
                        itemGroup.Printer3 = false;
                    }

                    if (!reader.IsNull("Printer4"))
                    {
                        itemGroup.Printer4 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer4"]);
                    }
                    else
                    {
                        itemGroup.Printer4 = false;
                    }

                    if (!reader.IsNull("Printer5"))
                    {
                        itemGroup.Printer5 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer5"]);
                    }
                    else
                    {
                        itemGroup.Printer5 = false;
                    }

                    if (!reader.IsNull("Printer6"))
                    {
                        itemGroup.Printer6 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer6"]);
                    }
                    else
                    {
                        itemGroup.Printer6 = false;
                    }

                    if (!reader.IsNull("Printer7"))
                    {
                        itemGroup.Printer7 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer7"]);
                    }
                    else
                    {
                        itemGroup.Printer7 = false;
                    }

                    if (!reader.IsNull("Printer8"))
                    {
                        itemGroup.Printer8 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer8"]);
                    }
                    else
                    {
                        itemGroup.Printer8 = false;
                    }

                    if (!reader.IsNull("Printer9"))
                    {
                        itemGroup.Printer9 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer9"]);
                    }
                    else
                    {
                        itemGroup.Printer9 = false;
                    }

                    if (!reader.IsNull("Printer10"))
                    {
                        itemGroup.Printer10 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer10"]);
                    }
                    else
                    {
                        itemGroup.Printer10 = false;
                    }

                    if (!reader.IsNull("Printer11"))
                    {
                        itemGroup.Printer11 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer11"]);
                    }
                    else
                    {
                        itemGroup.Printer11 = false;
                    }

                    if (!reader.IsNull("Printer12"))
                    {
                        itemGroup.Printer12 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer12"]);
                    }
                    else
                    {
                        itemGroup.Printer12 = false;
                    }

                    if (!reader.IsNull("Printer13"))
                    {
                        itemGroup.Printer13 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer13"]);
                    }
                    else
                    {
                        itemGroup.Printer13 = false;
                    }

                    if (!reader.IsNull("Printer14"))
                    {
                        itemGroup.Printer14 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer14"]);
                    }
                    else
                    {
                        itemGroup.Printer14 = false;
                    }

                    if (!reader.IsNull("Printer15"))
                    {
                        itemGroup.Printer15 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer15"]);
                    }
                    else
                    {
                        itemGroup.Printer15 = false;
                    }

                    if (!reader.IsNull("Printer16"))
                    {
                        itemGroup.Printer16 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer16"]);
                    }
                    else
                    {
                        itemGroup.Printer16 = false;
                    }

                    if (!reader.IsNull("Printer17"))
                    {
                        itemGroup.Printer17 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer17"]);
                    }
                    else
                    {
                        itemGroup.Printer17 = false;
                    }

                    if (!reader.IsNull("Printer18"))
                    {
                        itemGroup.Printer18 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer18"]);
                    }
                    else
                    {
                        itemGroup.Printer18 = false;
                    }

                    if (!reader.IsNull("Printer19"))
                    {
                        itemGroup.Printer19 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer19"]);
                    }
                    else
                    {
                        itemGroup.Printer19 = false;
                    }

                    if (!reader.IsNull("Printer20"))
                    {
                        itemGroup.Printer20 = DbUtil.GetBoolean(_currentDb.DbType, reader["Printer20"]);
                    }
                    else
                    {
                        itemGroup.Printer20 = false;
                    }

                    // Remote1 through Remote5 are whole numbers, parsed the same way as the other
                    // integer columns, with NULL read as 0.
                    if (!reader.IsNull("Remote1"))
                    {
                        itemGroup.Remote1 = Convert.ToInt32(reader["Remote1"].ToString());
                    }
                    else
                    {
                        itemGroup.Remote1 = 0;
                    }

                    if (!reader.IsNull("Remote2"))
                    {
                        itemGroup.Remote2 = Convert.ToInt32(reader["Remote2"].ToString());
                    }
                    else
                    {
                        itemGroup.Remote2 = 0;
                    }

                    if (!reader.IsNull("Remote3"))
                    {
                        itemGroup.Remote3 = Convert.ToInt32(reader["Remote3"].ToString());
                    }
                    else
                    {
                        itemGroup.Remote3 = 0;
                    }

                    if (!reader.IsNull("Remote4"))
                    {
                        itemGroup.Remote4 = Convert.ToInt32(reader["Remote4"].ToString());
                    }
                    else
                    {
                        itemGroup.Remote4 = 0;
                    }

                    if (!reader.IsNull("Remote5"))
                    {
                        itemGroup.Remote5 = Convert.ToInt32(reader["Remote5"].ToString());
                    }
                    else
                    {
                        itemGroup.Remote5 = 0;
                    }

                    // StockControl follows the boolean rule: converted by DbType, false on NULL.
                    if (!reader.IsNull("StockControl"))
                    {
                        itemGroup.StockControl = DbUtil.GetBoolean(_currentDb.DbType, reader["StockControl"]);
                    }
                    else
                    {
                        itemGroup.StockControl = false;
                    }

                    // Calories, Proteins, Fats and CarbonHydrates are decimals parsed through
                    // StringToDecimal, and NULL gives 0.
                    if (!reader.IsNull("Calories"))
                    {
                        itemGroup.Calories = Utils.StringUtils.StringToDecimal(reader["Calories"].ToString());
                    }
                    else
                    {
                        itemGroup.Calories = 0;
                    }

                    if (!reader.IsNull("Proteins"))
                    {
                        itemGroup.Proteins = Utils.StringUtils.StringToDecimal(reader["Proteins"].ToString());
                    }
                    else
                    {
                        itemGroup.Proteins = 0;
                    }

                    if (!reader.IsNull("Fats"))
                    {
                        itemGroup.Fats = Utils.StringUtils.StringToDecimal(reader["Fats"].ToString());
                    }
                    else
                    {
                        itemGroup.Fats = 0;
                    }

                    if (!reader.IsNull("CarbonHydrates"))
                    {
                        itemGroup.CarbonHydrates = Utils.StringUtils.StringToDecimal(reader["CarbonHydrates"].ToString());
                    }
                    else
                    {
                        itemGroup.CarbonHydrates = 0;
                    }

                    // Image, Video and ExtraDescription are kept as plain strings, with an empty
                    // string for NULL.
                    if (!reader.IsNull("Image"))
                    {
                        itemGroup.Image = reader["Image"].ToString();
                    }
                    else
                    {
                        itemGroup.Image = "";
                    }
                    if (!reader.IsNull("Video"))
                    {
                        itemGroup.Video = reader["Video"].ToString();
                    }
                    else
                    {
                        itemGroup.Video = "";
                    }

                    if (!reader.IsNull("ExtraDescription"))
                    {
                        itemGroup.ExtraDescription = reader["ExtraDescription"].ToString();
                    }
                    else
                    {
                        itemGroup.ExtraDescription = "";
                    }

                    // The timestamp is turned to text and parsed back with Convert.ToDateTime
                    // under the current culture. A NULL stamp is replaced by the current local
                    // time, so the entity never carries DateTime.MinValue from here.
                    if (!reader.IsNull("SyncStamp"))
                    {
                        itemGroup.SyncStamp = Convert.ToDateTime(reader["SyncStamp"].ToString());
                    }
                    else
                    {
                        itemGroup.SyncStamp = System.DateTime.Now;
                    }

                    Console.WriteLine(reader["VisibleOnFAMIX"].ToString());
                    
                    // Unlike the printer flags, the three VisibleOn flags default to true when
                    // NULL, so a group without a stored value stays visible.
                    if(!reader.IsNull("VisibleOnFAMIX"))
                        itemGroup.VisibleOnFAMIX = DbUtil.GetBoolean(_currentDb.DbType, reader["VisibleOnFAMIX"]);
                    else
                        itemGroup.VisibleOnFAMIX = true;

                    if(!reader.IsNull("VisibleOnAUTOPLU"))
                        itemGroup.VisibleOnAUTOPLU = DbUtil.GetBoolean(_currentDb.DbType, reader["VisibleOnAUTOPLU"]);
                    else
                        itemGroup.VisibleOnAUTOPLU = true;

                    if(!reader.IsNull("VisibleOnDELIVERY"))
                        itemGroup.VisibleOnDELIVERY = DbUtil.GetBoolean(_currentDb.DbType, reader["VisibleOnDELIVERY"]);
                    else
                        itemGroup.VisibleOnDELIVERY = true;

                    // When Commission is NULL, nothing is assigned and the property keeps whatever
                    // value a new ItemGroupBE holds.
                    if (!reader.IsNull("Commission"))
                        itemGroup.Commission = Utils.StringUtils.StringToDecimal(reader["Commission"].ToString());

                    // VisibleOnMobile is read with the one-argument DbUtil.GetBoolean and no null
                    // check, so its handling of NULL is whatever that overload does.
                    itemGroup.VisibleOnMobile = DbUtil.GetBoolean(reader["VisibleOnMobile"]);

                    // Data is NULL when the left join found no config row. In that case
                    // ExtraConfigData is left as a new ItemGroupBE holds it; otherwise a fresh
                    // ItemGroupExtraConfigData is filled from the stored text.
                    if (!reader.IsNull("Data"))
                    {
                        string data = reader["Data"].ToString();
                        itemGroup.ExtraConfigData = new ItemGroupExtraConfigData();
                        itemGroup.ExtraConfigData.Deserialize(data);
                    }


                    // The entity is returned only after every column has been mapped; a conversion
                    // failure on any column aborts the whole load.
                    return itemGroup;
                }

                return null;
            }
            catch (Exception ex)
            {
                // The exception is logged here before being rethrown, so callers that also log
                // will record it again.
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Accepts the key as text. "7" loads group 7, and non-numeric text throws FormatException.
        /// A null string converts to 0, which calls Get(0) and returns null unless a group with id
        /// 0 exists.
        /// </summary>
        public ItemGroupBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        /// <summary>
        /// Reads every group in one pass over a data reader. Unlike Get, it uses typed getters
        /// (GetInt32, GetDecimal, GetBoolean, GetString, GetDateTime), so each column's stored type
        /// must match the getter or an InvalidCastException is raised. Returns an empty list when
        /// no rows exist.
        /// </summary>
        public List<ItemGroupBE> GetAll()
        {
            // Declared outside the try block so the catch block can still reach it and close it
            // after a failure.
            DbDataReader reader = null;

            try
            {
                List<ItemGroupBE> itemGroupList = new List<ItemGroupBE>();
                
                // Selects all columns of both tables in the join, ordered by group id, so the list
                // comes back in ascending id order. Data is NULL for groups without a matching
                // config row.
                using (reader = _currentDb.GetDataReader("select * from ItemsGroups left join ExtraConfigData on ItemsGroups.Id = ExtraConfigData.Id and ExtraConfigData.ObjectType = '" + typeof(ItemGroupBE).ToString() + "' order by ItemsGroups.Id;"))
                {
                    // When GetDataReader returns null, the loop is skipped and the empty list is
                    // returned.
                    if (reader != null)
                    {
                        // One ItemGroupBE is built per row, and each column is resolved by name
                        // with GetOrdinal on every row.
                        while (reader.Read())
                        {
                            ItemGroupBE itemGroup = new ItemGroupBE();
                            
                            // A NULL Id leaves the entity's Id unassigned, which also affects the
                            // self-parent check below, because that check compares against this
                            // value.
                            int idOrdinal = reader.GetOrdinal("Id");
                            if (!reader.IsDBNull(idOrdinal))
                                itemGroup.Id = reader.GetInt32(idOrdinal);

                            // The self-parent reset below happens only in GetAll, not in Get. For
                            // example, a row with Id 4 and IdParent 4 is listed as a root here but
                            // keeps IdParent 4 when loaded through Get.
                            int idParentOrdinal = reader.GetOrdinal("IdParent");
                            if (!reader.IsDBNull(idParentOrdinal))
                            {
                                itemGroup.IdParent = reader.GetInt32(idParentOrdinal);
                            }
                            else
                            {
                                itemGroup.IdParent = 0;
                            }
                            
                            // Caso o Id do Pai seja o próprio Id, zerar relação.
                            if (itemGroup.IdParent == itemGroup.Id)
                            {
                                itemGroup.IdParent = 0;
                            }
                            
                            int parentOrderOrdinal = reader.GetOrdinal("ParentOrder");
                            if (!reader.IsDBNull(parentOrderOrdinal))
                            {
                                itemGroup.ParentOrder = reader.GetInt32(parentOrderOrdinal);
                            }
                            else
                            {
                                itemGroup.ParentOrder = 0;
                            }

                            // GetString needs a character column; NULL maps to an empty string, as
                            // in Get.
                            int descriptionOrdinal = reader.GetOrdinal("Description");
                            if (!reader.IsDBNull(descriptionOrdinal))
                            {
                                itemGroup.Description = reader.GetString(descriptionOrdinal);
                            }
                            else
                            {
                                itemGroup.Description = "";
                            }

                            int itemTypeOrdinal = reader.GetOrdinal("ItemType");
                            if (!reader.IsDBNull(itemTypeOrdinal))
                            {
                                itemGroup.ItemType = reader.GetInt32(itemTypeOrdinal);
                            }
                            else
                            {
                                itemGroup.ItemType = 0;
                            }

                            int unitOfSaleOrdinal = reader.GetOrdinal("UnitOfSale");
                            if (!reader.IsDBNull(unitOfSaleOrdinal))
                            {
                                itemGroup.UnitOfSale = reader.GetInt32(unitOfSaleOrdinal);
                            }
                            else
                            {
                                itemGroup.UnitOfSale = 0;
                            }

                            int productionWarehouseOrdinal = reader.GetOrdinal("ProductionWarehouse");
                            if (!reader.IsDBNull(productionWarehouseOrdinal))
                            {
                                itemGroup.ProductionWarehouse = reader.GetInt32(productionWarehouseOrdinal);
                            }
                            else
                            {
                                itemGroup.ProductionWarehouse = 0;
                            }

                            // GetDecimal reads the provider's decimal value directly, so no text
                            // parsing or culture applies, unlike the StringToDecimal path in Get.
                            int saleComissionOrdinal = reader.GetOrdinal("SaleComission");
                            if (!reader.IsDBNull(saleComissionOrdinal))
                            {
                                itemGroup.SaleComission = reader.GetDecimal(saleComissionOrdinal);
                            }
                            else
                            {
                                itemGroup.SaleComission = 0;
                            }

                            int maxDiscountOrdinal = reader.GetOrdinal("MaxDiscount");
                            if (!reader.IsDBNull(maxDiscountOrdinal))
                            {
                                itemGroup.MaxDiscount = reader.GetDecimal(maxDiscountOrdinal);
                            }
                            else
                            {
                                itemGroup.MaxDiscount = 0;
                            }

                            int ordersPrintingOrderOrdinal = reader.GetOrdinal("OrdersPrintingOrder");
                            if (!reader.IsDBNull(ordersPrintingOrderOrdinal))
                            {
                                itemGroup.OrdersPrintingOrder = reader.GetInt32(ordersPrintingOrderOrdinal);
                            }
                            else
                            {
                                itemGroup.OrdersPrintingOrder = 0;
                            }

                            int documentsPrintingOrderOrdinal = reader.GetOrdinal("DocumentsPrintingOrder");
                            if (!reader.IsDBNull(documentsPrintingOrderOrdinal))
                            {
                                itemGroup.DocumentsPrintingOrder = reader.GetInt32(documentsPrintingOrderOrdinal);
                            }
                            else
                            {
                                itemGroup.DocumentsPrintingOrder = 0;
                            }

                            // ReplacementReportsIncluded uses the reader's own GetBoolean, not
                            // DbUtil.GetBoolean, so the conversion relies on the provider exposing
                            // the column as a boolean.
                            int replaceReportOrdinal = reader.GetOrdinal("ReplacementReportsIncluded");
                            if (!reader.IsDBNull(replaceReportOrdinal))
                            {
                                itemGroup.ReplacementReportsIncluded = reader.GetBoolean(replaceReportOrdinal);
                            }
                            else
                            {
                                itemGroup.ReplacementReportsIncluded = false;
                            }

                            // From here down to StockControl and the nutrition values, a NULL
                            // column is simply skipped. The property then keeps the value a new
                            // ItemGroupBE holds, instead of the explicit false or 0 that Get
                            // assigns.
                            int printer1Ordinal = reader.GetOrdinal("Printer1");
                            if (!reader.IsDBNull(printer1Ordinal))
                            {
                                itemGroup.Printer1 = reader.GetBoolean(printer1Ordinal);
                            }

                            int printer2Ordinal = reader.GetOrdinal("Printer2");
                            if (!reader.IsDBNull(printer2Ordinal))
                            {
                                itemGroup.Printer2 = reader.GetBoolean(printer2Ordinal);
                            }

                            int printer3Ordinal = reader.GetOrdinal("Printer3");
                            if (!reader.IsDBNull(printer3Ordinal))
                            {
                                itemGroup.Printer3 = reader.GetBoolean(printer3Ordinal);
                            }

                            int printer4Ordinal = reader.GetOrdinal("Printer4");
                            if (!reader.IsDBNull(printer4Ordinal))
                            {
                                itemGroup.Printer4 = reader.GetBoolean(printer4Ordinal);
                            }

                            int printer5Ordinal = reader.GetOrdinal("Printer5");
                            if (!reader.IsDBNull(printer5Ordinal))
                            {
                                itemGroup.Printer5 = reader.GetBoolean(printer5Ordinal);
                            }

                            int printer6Ordinal = reader.GetOrdinal("Printer6");
                            if (!reader.IsDBNull(printer6Ordinal))
                            {
                                itemGroup.Printer6 = reader.GetBoolean(printer6Ordinal);
                            }

                            int printer7Ordinal = reader.GetOrdinal("Printer7");
                            if (!reader.IsDBNull(printer7Ordinal))
                            {
                                itemGroup.Printer7 = reader.GetBoolean(printer7Ordinal);
                            }

                            int printer8Ordinal = reader.GetOrdinal("Printer8");
                            if (!reader.IsDBNull(printer8Ordinal))
                            {
                                itemGroup.Printer8 = reader.GetBoolean(printer8Ordinal);
                            }

                            int printer9Ordinal = reader.GetOrdinal("Printer9");
                            if (!reader.IsDBNull(printer9Ordinal))
                            {
                                itemGroup.Printer9 = reader.GetBoolean(reader.GetOrdinal("Printer9"));
                            }

                            int printer10Ordinal = reader.GetOrdinal("Printer10");
                            if (!reader.IsDBNull(printer10Ordinal))
                            {
                                itemGroup.Printer10 = reader.GetBoolean(printer10Ordinal);
                            }

                            int printer11Ordinal = reader.GetOrdinal("Printer11");
                            if (!reader.IsDBNull(printer11Ordinal))
                            {
                                itemGroup.Printer11 = reader.GetBoolean(printer11Ordinal);
                            }

                            int printer12Ordinal = reader.GetOrdinal("Printer12");
                            if (!reader.IsDBNull(printer12Ordinal))
                            {
                                itemGroup.Printer12 = reader.GetBoolean(printer12Ordinal);
                            }

                            int printer13Ordinal = reader.GetOrdinal("Printer13");
                            if (!reader.IsDBNull(printer13Ordinal))
                            {
                                itemGroup.Printer13 = reader.GetBoolean(printer13Ordinal);
                            }

                            int printer14Ordinal = reader.GetOrdinal("Printer14");
                            if (!reader.IsDBNull(printer14Ordinal))
                            {
                                itemGroup.Printer14 = reader.GetBoolean(printer14Ordinal);
                            }

                            int printer15Ordinal = reader.GetOrdinal("Printer15");
                            if (!reader.IsDBNull(printer15Ordinal))
                            {
                                itemGroup.Printer15 = reader.GetBoolean(printer15Ordinal);
                            }

                            int printer16Ordinal = reader.GetOrdinal("Printer16");
                            if (!reader.IsDBNull(printer16Ordinal))
                            {
                                itemGroup.Printer16 = reader.GetBoolean(printer16Ordinal);
                            }

                            int printer17Ordinal = reader.GetOrdinal("Printer17");
                            if (!reader.IsDBNull(printer17Ordinal))
                            {
                                itemGroup.Printer17 = reader.GetBoolean(printer17Ordinal);
                            }

                            int printer18Ordinal = reader.GetOrdinal("Printer18");
                            if (!reader.IsDBNull(printer18Ordinal))
                            {
                                itemGroup.Printer18 = reader.GetBoolean(printer18Ordinal);
                            }

                            int printer19Ordinal = reader.GetOrdinal("Printer19");
                            if (!reader.IsDBNull(printer19Ordinal))
                            {
                                itemGroup.Printer19 = reader.GetBoolean(printer19Ordinal);
                            }

                            int printer20Ordinal = reader.GetOrdinal("Printer20");
                            if (!reader.IsDBNull(printer20Ordinal))
                            {
                                itemGroup.Printer20 = reader.GetBoolean(printer20Ordinal);
                            }

                            // Remote values are read with GetInt32, so the column must be a 32-bit
                            // integer type in the provider's view.
                            int remote1Ordinal = reader.GetOrdinal("Remote1");
                            if (!reader.IsDBNull(remote1Ordinal))
                            {
                                itemGroup.Remote1 = reader.GetInt32(remote1Ordinal);
                            }

                            int remote2Ordinal = reader.GetOrdinal("Remote2");
                            if (!reader.IsDBNull(remote2Ordinal))
                            {
                                itemGroup.Remote2 = reader.GetInt32(remote2Ordinal);
                            }

                            int remote3Ordinal = reader.GetOrdinal("Remote3");
                            if (!reader.IsDBNull(remote3Ordinal))
                            {
                                itemGroup.Remote3 = reader.GetInt32(remote3Ordinal);
                            }

                            int remote4Ordinal = reader.GetOrdinal("Remote4");
                            if (!reader.IsDBNull(remote4Ordinal))
                            {
                                itemGroup.Remote4 = reader.GetInt32(remote4Ordinal);
                            }

                            int remote5Ordinal = reader.GetOrdinal("Remote5");
                            if (!reader.IsDBNull(remote5Ordinal))
                            {
                                itemGroup.Remote5 = reader.GetInt32(remote5Ordinal);
                            }

                            int stockControlOrdinal = reader.GetOrdinal("StockControl");
                            if (!reader.IsDBNull(stockControlOrdinal))
                            {
                                itemGroup.StockControl = reader.GetBoolean(stockControlOrdinal);
                            }

                            // Nutrition values are read with GetDecimal; a NULL value leaves the
                            // property at its initial value.
                            int caloriesOrdinal = reader.GetOrdinal("Calories");
                            if (!reader.IsDBNull(caloriesOrdinal))
                            {
                                itemGroup.Calories = reader.GetDecimal(caloriesOrdinal);
                            }

                            int proteinsOrdinal = reader.GetOrdinal("Proteins");
                            if (!reader.IsDBNull(proteinsOrdinal))
                            {
                                itemGroup.Proteins = reader.GetDecimal(proteinsOrdinal);
                            }

                            int fatsOrdinal = reader.GetOrdinal("Fats");
                            if (!reader.IsDBNull(fatsOrdinal))
                            {
                                itemGroup.Fats = reader.GetDecimal(fatsOrdinal);
                            }

                            int carbonHidratesOrdinal = reader.GetOrdinal("CarbonHydrates");
                            if (!reader.IsDBNull(carbonHidratesOrdinal))
                            {
                                itemGroup.CarbonHydrates = reader.GetDecimal(carbonHidratesOrdinal);
                            }

                            // Image and Video default to an empty string on NULL, matching Get.
                            int imageOrdinal = reader.GetOrdinal("Image");
                            if (!reader.IsDBNull(imageOrdinal))
                            {
                                itemGroup.Image = reader.GetString(imageOrdinal);
                            }
                            else
                            {
                                itemGroup.Image = "";
                            }

                            int videoOrdinal = reader.GetOrdinal("Video");
                            if (!reader.IsDBNull(videoOrdinal))
                            {
                                itemGroup.Video = reader.GetString(videoOrdinal);
                            }
                            else
                            {
                                itemGroup.Video = "";
                            }

                            int extraDescriptionOrdinal = reader.GetOrdinal("ExtraDescription");
                            if (!reader.IsDBNull(extraDescriptionOrdinal))
                            {
                                // This column is read through the indexer and ToString rather than
                                // GetString, so a non-string column type is tolerated here.
                                itemGroup.ExtraDescription = reader["ExtraDescription"].ToString();
                            }
                            else
                            {
                                itemGroup.ExtraDescription = "";
                            }

                            // GetDateTime returns the provider's value directly, with no text
                            // round trip. A NULL stamp becomes the current local time, as in Get.
                            int SyncOrdinal = reader.GetOrdinal("SyncStamp");
                            if (!reader.IsDBNull(SyncOrdinal))
                            {
                                itemGroup.SyncStamp = reader.GetDateTime(SyncOrdinal);
                            }
                            else
                            {
                                itemGroup.SyncStamp = System.DateTime.Now;
                            }

                            // Without the CastToInt wrapper used in Get, these columns are read as
                            // stored and must be readable by GetBoolean. NULL still defaults to
                            // true.
                            int visibleOnFAMIXOrdinal = reader.GetOrdinal("VisibleOnFAMIX");
                            if (!reader.IsDBNull(visibleOnFAMIXOrdinal))
                                itemGroup.VisibleOnFAMIX = reader.GetBoolean(visibleOnFAMIXOrdinal);
                            else
                                itemGroup.VisibleOnFAMIX = true;

                            int visibleOnAUTOPLUOrdinal = reader.GetOrdinal("VisibleOnAUTOPLU");
                            if (!reader.IsDBNull(visibleOnAUTOPLUOrdinal))
                                itemGroup.VisibleOnAUTOPLU = reader.GetBoolean(visibleOnAUTOPLUOrdinal);
                            else
                                itemGroup.VisibleOnAUTOPLU = true;

                            int visibleOnDELIVERYOrdinal = reader.GetOrdinal("VisibleOnDELIVERY");
                            if (!reader.IsDBNull(visibleOnDELIVERYOrdinal))
                                itemGroup.VisibleOnDELIVERY = reader.GetBoolean(visibleOnDELIVERYOrdinal);
                            else
                                itemGroup.VisibleOnDELIVERY = true;

                            // Commission is assigned only when present, mirroring Get.
                            int commissionOrdinal = reader.GetOrdinal("Commission");
                            if (!reader.IsDBNull(commissionOrdinal))
                                itemGroup.Commission = reader.GetDecimal(commissionOrdinal);

                            // There is no null check, so a NULL VisibleOnMobile makes GetBoolean
                            // throw and aborts the whole list through the catch block.
                            int visibleOnMobileOrdinal = reader.GetOrdinal("VisibleOnMobile");
                            itemGroup.VisibleOnMobile = reader.GetBoolean(visibleOnMobileOrdinal);

                            // Each group with a config row gets its own ItemGroupExtraConfigData,
                            // deserialized from the joined Data text.
                            int dataOrdinal = reader.GetOrdinal("Data");
                            if (!reader.IsDBNull(dataOrdinal))
                            {
                                string data = reader.GetString(dataOrdinal);
                                itemGroup.ExtraConfigData = new ItemGroupExtraConfigData();
                                itemGroup.ExtraConfigData.Deserialize(data);
                            }


                            // Groups are appended in reader order, which is ascending
                            // ItemsGroups.Id.
                            itemGroupList.Add(itemGroup);

                        }

                        // The reader is closed and disposed inside the using block, which disposes
                        // it again on exit. The IsClosed guard avoids calling Close on a reader
                        // that is already closed.
                        if (!reader.IsClosed)
                        {
                            reader.Close();
                        }
                        reader.Dispose();
                    }
                }

                // Reached both for an empty result and after a full read.
                return itemGroupList;
            }
            catch (Exception ex)
            {
                // On failure the reader may still be open, because the using block is left by the
                // exception, so it is closed here before logging and rethrowing.
                if (reader != null && (!reader.IsClosed))
                {
                    reader.Close();
                }

                Utils.Log.Write(ex);
               
                throw ex;
            }
        }

        /// <summary>
        /// Removes one group and its related data, returning true once every step has run. It does
        /// not check for items or sub-groups; CanDeleteItemGroup holds that rule. Any failure is
        /// logged and rethrown, so a false result never comes back.
        /// </summary>
        public bool Delete(ItemGroupBE itemGroup)
        {
            // A single placeholder, @p_id, covers the whole statement.
            DbParameter[] parameters = new DbParameter[1];

            const string sql = @"Delete from ItemsGroups 
                                   Where 
                                       Id = @p_id;";
            try
            {
                // On MySQL the extendable-object data for the entity is deleted first, before the
                // ItemsGroups row. Other database types skip this step.
                if( _currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL )
                    new Providers.ExtendableObjectDataProvider<ItemGroupBE>(_currentDb).Delete(itemGroup);

                // Only itemGroup.Id is used, so the rest of the entity may hold stale values.
                parameters[0] = _currentDb.CreateParameter("@p_id", itemGroup.Id);

                // The row count is not checked, so deleting an id that does not exist still
                // reaches the return true below.
                _currentDb.ExecuteCommand(sql, parameters);
                // The config row is deleted only when the entity carries ExtraConfigData. An
                // entity loaded without a Data column leaves any orphan config row in place.
                if (itemGroup.ExtraConfigData != null)
                {
                    new ExtraConfigDataProvider().Delete(itemGroup.ExtraConfigData);
                }
                // True means the statements ran without throwing, not that a row was removed.
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Chooses Insert or Update from isNew alone; nothing here checks whether a row with
        /// Entity.Id already exists. Insert and Update log their own failures before rethrowing, so
        /// one failure is written to the log twice.
        /// </summary>
        public bool Save(ItemGroupBE Entity, bool isNew)
        {
            try
            {
                // With isNew true and an id already in the table, the outcome depends on the
                // table's key constraint, reached through Insert.
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes a new row using the caller's Id, which might come from GetNextSugestedId. The
        /// MySQL extendable-object data and the extra config data are written before the
        /// ItemsGroups row.
        /// </summary>
        private void Insert(ItemGroupBE itemGroup)
        {
            // The 51 slots match the 51 placeholders in the statement below, in the same order.
            // Adding a column means growing this array and the SQL together.
            DbParameter[] parameters = new DbParameter[51];

            // Column and placeholder lists run in parallel. Id is supplied explicitly, not
            // generated, so it must be set on the entity before saving.
            const string sql = @"Insert into ItemsGroups(
	                                Id, IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission
	                                , MaxDiscount
	                                , OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3
	                                , Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13
	                                , Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3
	                                , Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp, VisibleOnFAMIX, VisibleOnAUTOPLU
	                                ,VisibleOnDELIVERY, Commission
	                                , VisibleOnMobile
                                ) values (
	                                @p_id, @p_idParent, @p_parentOrder, @p_description, @p_itemType, @p_unitOfSale, @p_productionWarehouse, @p_saleComission
	                                , @p_maxDiscount, @p_ordersPrintingOrder, @p_documentsPrintingOrder, @p_replacementReportsIncluded, @p_printer1
	                                , @p_printer2, @p_printer3, @p_printer4, @p_printer5, @p_printer6, @p_printer7, @p_printer8, @p_printer9
	                                , @p_printer10, @p_printer11, @p_printer12, @p_printer13, @p_printer14, @p_printer15, @p_printer16, @p_printer17
	                                , @p_printer18, @p_printer19, @p_printer20, @p_remote1, @p_remote2, @p_remote3, @p_remote4, @p_remote5
	                                , @p_stockControl, @p_calories, @p_proteins, @p_fats, @p_carbonHydrates, @p_image, @p_video, @p_extraDescription, @p_syncStamp, @p_visibleOnFAMIX, @p_visibleOnAUTOPLU
	                                , @p_VisibleOnDELIVERY, @p_commission
	                                , @p_visibleOnMobile
                                );";

          
            try
            {
                // Parameters are created by name, so each name must match a placeholder in the SQL
                // exactly, including case as in @p_VisibleOnDELIVERY.
                parameters[0] = _currentDb.CreateParameter("@p_id", itemGroup.Id);
                parameters[1] = _currentDb.CreateParameter("@p_idParent", itemGroup.IdParent);
                parameters[2] = _currentDb.CreateParameter("@p_parentOrder", itemGroup.ParentOrder);
                parameters[3] = _currentDb.CreateParameter("@p_description", itemGroup.Description);
                parameters[4] = _currentDb.CreateParameter("@p_itemType", itemGroup.ItemType);
                parameters[5] = _currentDb.CreateParameter("@p_unitOfSale", itemGroup.UnitOfSale);
                parameters[6] = _currentDb.CreateParameter("@p_productionWarehouse", itemGroup.ProductionWarehouse);
                parameters[7] = _currentDb.CreateParameter("@p_saleComission", itemGroup.SaleComission);
                parameters[8] = _currentDb.CreateParameter("@p_maxDiscount", itemGroup.MaxDiscount);
                parameters[9] = _currentDb.CreateParameter("@p_ordersPrintingOrder", itemGroup.OrdersPrintingOrder);
                parameters[10] = _currentDb.CreateParameter("@p_documentsPrintingOrder", itemGroup.DocumentsPrintingOrder);
                parameters[11] = _currentDb.CreateParameter("@p_replacementReportsIncluded", itemGroup.ReplacementReportsIncluded);
                parameters[12] = _currentDb.CreateParameter("@p_printer1", itemGroup.Printer1);
                parameters[13] = _currentDb.CreateParameter("@p_printer2", itemGroup.Printer2);
                parameters[14] = _currentDb.CreateParameter("@p_printer3", itemGroup.Printer3);
                parameters[15] = _currentDb.CreateParameter("@p_printer4", itemGroup.Printer4);
                parameters[16] = _currentDb.CreateParameter("@p_printer5", itemGroup.Printer5);
                parameters[17] = _currentDb.CreateParameter("@p_printer6", itemGroup.Printer6);
                parameters[18] = _currentDb.CreateParameter("@p_printer7", itemGroup.Printer7);
                parameters[19] = _currentDb.CreateParameter("@p_printer8", itemGroup.Printer8);
                parameters[20] = _currentDb.CreateParameter("@p_printer9", itemGroup.Printer9);
                parameters[21] = _currentDb.CreateParameter("@p_printer10", itemGroup.Printer10);
                parameters[22] = _currentDb.CreateParameter("@p_printer11", itemGroup.Printer11);
                parameters[23] = _currentDb.CreateParameter("@p_printer12", itemGroup.Printer12);
                parameters[24] = _currentDb.CreateParameter("@p_printer13", itemGroup.Printer13);
                parameters[25] = _currentDb.CreateParameter("@p_printer14", itemGroup.Printer14);
                parameters[26] = _currentDb.CreateParameter("@p_printer15", itemGroup.Printer15);
                parameters[27] = _currentDb.CreateParameter("@p_printer16", itemGroup.Printer16);
                parameters[28] = _currentDb.CreateParameter("@p_printer17", itemGroup.Printer17);
                parameters[29] = _currentDb.CreateParameter("@p_printer18", itemGroup.Printer18);
                parameters[30] = _currentDb.CreateParameter("@p_printer19", itemGroup.Printer19);
                parameters[31] = _currentDb.CreateParameter("@p_printer20", itemGroup.Printer20);
                parameters[32] = _currentDb.CreateParameter("@p_remote1", itemGroup.Remote1);
                parameters[33] = _currentDb.CreateParameter("@p_remote2", itemGroup.Remote2);
                parameters[34] = _currentDb.CreateParameter("@p_remote3", itemGroup.Remote3);
                parameters[35] = _currentDb.CreateParameter("@p_remote4", itemGroup.Remote4);
                parameters[36] = _currentDb.CreateParameter("@p_remote5", itemGroup.Remote5);
                parameters[37] = _currentDb.CreateParameter("@p_stockControl", itemGroup.StockControl);
                parameters[38] = _currentDb.CreateParameter("@p_calories", itemGroup.Calories);
                parameters[39] = _currentDb.CreateParameter("@p_proteins", itemGroup.Proteins);
                parameters[40] = _currentDb.CreateParameter("@p_fats", itemGroup.Fats);
                parameters[41] = _currentDb.CreateParameter("@p_carbonHydrates", itemGroup.CarbonHydrates);
                // Image, Video and ExtraDescription are passed as they are on the entity; Get and
                // GetAll never produce null for them, so a loaded entity round-trips unchanged.
                parameters[42] = _currentDb.CreateParameter("@p_image", itemGroup.Image);
                parameters[43] = _currentDb.CreateParameter("@p_video", itemGroup.Video);
                parameters[44] = _currentDb.CreateParameter("@p_extraDescription", itemGroup.ExtraDescription);
                // The stored stamp is always the current local time, not itemGroup.SyncStamp, so
                // each insert marks the row as changed now.
                parameters[45] = _currentDb.CreateParameter("@p_syncStamp", System.DateTime.Now);
                parameters[46] = _currentDb.CreateParameter("@p_visibleOnFAMIX", itemGroup.VisibleOnFAMIX);
                parameters[47] = _currentDb.CreateParameter("@p_visibleOnAUTOPLU", itemGroup.VisibleOnAUTOPLU);
                parameters[48] = _currentDb.CreateParameter("@p_VisibleOnDELIVERY", itemGroup.VisibleOnDELIVERY);
                parameters[49] = _currentDb.CreateParameter("@p_commission", itemGroup.Commission);
                parameters[50] = _currentDb.CreateParameter("@p_visibleOnMobile", itemGroup.VisibleOnMobile);
                
                // On MySQL the extendable-object provider is called with false for its second
                // argument, before the ItemsGroups row is written.
                if (_currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL)
                    new Providers.ExtendableObjectDataProvider<ItemGroupBE>(_currentDb).Save(itemGroup, false);

                // Config data is saved with true as the second argument on insert, while Update
                // uses the one-argument call.
                if (itemGroup.ExtraConfigData != null)
                {
                    new ExtraConfigDataProvider().Save(itemGroup.ExtraConfigData, true);
                }

                // The ItemsGroups row is written last. An exception here comes after the config
                // and extendable-object writes have already run.
                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites every column of an existing row, keyed by Id, with the same 51 parameters as
        /// Insert. On MySQL the extendable-object data is saved first, then the config data, then
        /// the row.
        /// </summary>
        private void Update(ItemGroupBE itemGroup)
        {
            // Same slot layout as Insert; @p_id sits at index 0 even though it is used only in the
            // WHERE clause.
            DbParameter[] parameters = new DbParameter[51];

            // Every column except Id is overwritten, so a partially filled entity replaces stored
            // values with its defaults.
            const string sql = @"Update ItemsGroups 
                                    Set
                                        IdParent = @p_idParent,
                                        ParentOrder = @p_parentOrder,
                                        Description = @p_description,
                                        ItemType = @p_itemType
	                                    , UnitOfSale = @p_unitOfSale, ProductionWarehouse = @p_productionWarehouse, SaleComission = @p_saleComission
	                                    , MaxDiscount = @p_maxDiscount, OrdersPrintingOrder = @p_ordersPrintingOrder, DocumentsPrintingOrder = @p_documentsPrintingOrder
	                                    , ReplacementReportsIncluded = @p_replacementReportsIncluded, Printer1 = @p_printer1, Printer2 = @p_printer2
	                                    , Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5, Printer6 = @p_printer6, Printer7 = @p_printer7
	                                    , Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10, Printer11 = @p_printer11, Printer12 = @p_printer12
	                                    , Printer13 = @p_printer13, Printer14 = @p_printer14, Printer15 = @p_printer15, Printer16 = @p_printer16
	                                    , Printer17 = @p_printer17, Printer18 = @p_printer18, Printer19 = @p_printer19, Printer20 = @p_printer20
	                                    , Remote1 = @p_remote1, Remote2 = @p_remote2, Remote3 = @p_remote3, Remote4 = @p_remote4, Remote5 = @p_remote5
	                                    , StockControl = @p_stockControl, Calories = @p_calories, Proteins = @p_proteins, Fats = @p_fats, CarbonHydrates = @p_carbonHydrates
	                                    , Image = @p_image, Video = @p_video, ExtraDescription = @p_extraDescription, SyncStamp = @p_syncStamp, VisibleOnFAMIX = @p_visibleOnFAMIX, VisibleOnAUTOPLU = @p_visibleOnAUTOPLU, VisibleOnDELIVERY = @p_VisibleOnDELIVERY, Commission = @p_commission 
                                        , VisibleOnMobile = @p_visibleOnMobile 
                                    Where 
                                        Id = @p_id;";
          
            try
            {
                // Id only selects the row; it cannot be changed through this method.
                parameters[0] = _currentDb.CreateParameter("@p_id", itemGroup.Id);
                parameters[1] = _currentDb.CreateParameter("@p_idParent", itemGroup.IdParent);
                parameters[2] = _currentDb.CreateParameter("@p_parentOrder", itemGroup.ParentOrder);
                parameters[3] = _currentDb.CreateParameter("@p_description", itemGroup.Description);
                parameters[4] = _currentDb.CreateParameter("@p_itemType", itemGroup.ItemType);
                parameters[5] = _currentDb.CreateParameter("@p_unitOfSale", itemGroup.UnitOfSale);
                parameters[6] = _currentDb.CreateParameter("@p_productionWarehouse", itemGroup.ProductionWarehouse);
                parameters[7] = _currentDb.CreateParameter("@p_saleComission", itemGroup.SaleComission);
                parameters[8] = _currentDb.CreateParameter("@p_maxDiscount", itemGroup.MaxDiscount);
                parameters[9] = _currentDb.CreateParameter("@p_ordersPrintingOrder", itemGroup.OrdersPrintingOrder);
                parameters[10] = _currentDb.CreateParameter("@p_documentsPrintingOrder", itemGroup.DocumentsPrintingOrder);
                parameters[11] = _currentDb.CreateParameter("@p_replacementReportsIncluded", itemGroup.ReplacementReportsIncluded);
                parameters[12] = _currentDb.CreateParameter("@p_printer1", itemGroup.Printer1);
                parameters[13] = _currentDb.CreateParameter("@p_printer2", itemGroup.Printer2);
                parameters[14] = _currentDb.CreateParameter("@p_printer3", itemGroup.Printer3);
                parameters[15] = _currentDb.CreateParameter("@p_printer4", itemGroup.Printer4);
                parameters[16] = _currentDb.CreateParameter("@p_printer5", itemGroup.Printer5);
                parameters[17] = _currentDb.CreateParameter("@p_printer6", itemGroup.Printer6);
                parameters[18] = _currentDb.CreateParameter("@p_printer7", itemGroup.Printer7);
                parameters[19] = _currentDb.CreateParameter("@p_printer8", itemGroup.Printer8);
                parameters[20] = _currentDb.CreateParameter("@p_printer9", itemGroup.Printer9);
                parameters[21] = _currentDb.CreateParameter("@p_printer10", itemGroup.Printer10);
                parameters[22] = _currentDb.CreateParameter("@p_printer11", itemGroup.Printer11);
                parameters[23] = _currentDb.CreateParameter("@p_printer12", itemGroup.Printer12);
                parameters[24] = _currentDb.CreateParameter("@p_printer13", itemGroup.Printer13);
                parameters[25] = _currentDb.CreateParameter("@p_printer14", itemGroup.Printer14);
                parameters[26] = _currentDb.CreateParameter("@p_printer15", itemGroup.Printer15);
                parameters[27] = _currentDb.CreateParameter("@p_printer16", itemGroup.Printer16);
                parameters[28] = _currentDb.CreateParameter("@p_printer17", itemGroup.Printer17);
                parameters[29] = _currentDb.CreateParameter("@p_printer18", itemGroup.Printer18);
                parameters[30] = _currentDb.CreateParameter("@p_printer19", itemGroup.Printer19);
                parameters[31] = _currentDb.CreateParameter("@p_printer20", itemGroup.Printer20);
                parameters[32] = _currentDb.CreateParameter("@p_remote1", itemGroup.Remote1);
                parameters[33] = _currentDb.CreateParameter("@p_remote2", itemGroup.Remote2);
                parameters[34] = _currentDb.CreateParameter("@p_remote3", itemGroup.Remote3);
                parameters[35] = _currentDb.CreateParameter("@p_remote4", itemGroup.Remote4);
                parameters[36] = _currentDb.CreateParameter("@p_remote5", itemGroup.Remote5);
                parameters[37] = _currentDb.CreateParameter("@p_stockControl", itemGroup.StockControl);
                parameters[38] = _currentDb.CreateParameter("@p_calories", itemGroup.Calories);
                parameters[39] = _currentDb.CreateParameter("@p_proteins", itemGroup.Proteins);
                parameters[40] = _currentDb.CreateParameter("@p_fats", itemGroup.Fats);
                parameters[41] = _currentDb.CreateParameter("@p_carbonHydrates", itemGroup.CarbonHydrates);
                parameters[42] = _currentDb.CreateParameter("@p_image", itemGroup.Image);
                parameters[43] = _currentDb.CreateParameter("@p_video", itemGroup.Video);
                parameters[44] = _currentDb.CreateParameter("@p_extraDescription", itemGroup.ExtraDescription);
                // SyncStamp is refreshed to the current time on every update, regardless of the
                // entity's value.
                parameters[45] = _currentDb.CreateParameter("@p_syncStamp", System.DateTime.Now);
                parameters[46] = _currentDb.CreateParameter("@p_visibleOnFAMIX", itemGroup.VisibleOnFAMIX);
                parameters[47] = _currentDb.CreateParameter("@p_visibleOnAUTOPLU", itemGroup.VisibleOnAUTOPLU);
                parameters[48] = _currentDb.CreateParameter("@p_VisibleOnDELIVERY", itemGroup.VisibleOnDELIVERY);
                parameters[49] = _currentDb.CreateParameter("@p_commission", itemGroup.Commission);
                parameters[50] = _currentDb.CreateParameter("@p_visibleOnMobile", itemGroup.VisibleOnMobile);

                // The MySQL-only step runs before the main update, in the same order as Insert.
                if (_currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL)
                    new Providers.ExtendableObjectDataProvider<ItemGroupBE>(_currentDb).Save(itemGroup, false);

                if (itemGroup.ExtraConfigData != null)
                {
                    // Config data is saved only when present; a null ExtraConfigData leaves any
                    // stored config row untouched.
                    new ExtraConfigDataProvider().Save(itemGroup.ExtraConfigData);
                }

                // The affected-row count is ignored, so updating an id with no row completes
                // without error.
                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Suggests the highest existing id plus one. For example, ids 1, 2 and 7 give 8, and an
        /// empty table gives 1 through the null guard. Gaps are never reused. The number is not
        /// reserved, so two callers can receive the same suggestion before either inserts.
        /// </summary>
        /// <summary>Moves the family under another parent (0: no parent); true when a row changed.</summary>
        public bool UpdateIdParent(int itemGroupId, int parentId)
        {
            // ExecuteCommand's result is taken as the affected-row count. For example, an unknown
            // itemGroupId gives 0 and returns false. No loop check is made here;
            // CheckIfItemGroupIsPossible must be consulted first to keep the tree acyclic.
            return _currentDb.ExecuteCommand("UPDATE ItemsGroups SET IdParent = @p_idParent WHERE Id = @p_id;",
                _currentDb.CreateParameter("@p_idParent", parentId), _currentDb.CreateParameter("@p_id", itemGroupId)) > 0;
        }

        /// <summary>
        /// Whether groupId may be saved under parentGroupId: a group cannot be its own parent nor
        /// sit under one of its own sub-groups (the tree would loop).
        /// </summary>
        public bool CheckIfItemGroupIsPossible(int groupId, int parentGroupId)
        {
            // Holds the ids already visited, so a loop already stored in the data cannot make the
            // walk run forever.
            var visited = new HashSet<int>();
            // Walks up from the proposed parent until reaching 0, meaning no parent, or an id seen
            // before. For example, with group 5, parent 3 and 3's parent 5, the loop visits 3 and
            // then 5 and returns false. With 3 under 1 under root, it visits 3 and 1 and returns
            // true.
            for (int id = parentGroupId; id != 0 && visited.Add(id); )
            {
                // Reaching groupId anywhere on the chain, including parentGroupId == groupId on
                // the first pass, means the new parent is the group itself or one of its
                // descendants.
                if (id == groupId)
                    return false;
                // Each step issues one Get query, so the cost grows with the depth of the tree. A
                // missing parent row ends the walk as if it were the root.
                ItemGroupBE parent = Get(id);
                id = parent == null ? 0 : parent.IdParent;
            }
            return true;
        }

        /// <summary>
        /// A group still holding items or sub-groups cannot be deleted.
        /// </summary>
        public bool CanDeleteItemGroup(int itemGroupId)
        {
            // Adds the items pointing at the group to the sub-groups whose IdParent is the group,
            // in a single scalar query. For example, 2 items and 1 sub-group give 3.
            DataRow row = _currentDb.GetDataRow("Select (Select count(*) from Items Where GroupId = @p_id) + (Select count(*) from ItemsGroups Where IdParent = @p_id);",
                _currentDb.CreateParameter("@p_id", itemGroupId));
            // A missing result row is treated as not deletable, so only an explicit total of 0
            // allows the delete.
            return row != null && Convert.ToInt32(row[0].ToString()) == 0;
        }

        /// <summary>
        /// Returns 0 when the query yields no row or fails, which no real suggestion can be,
        /// because the SQL adds 1 to a value that is at least 0.
        /// </summary>
        public int GetNextSugestedId()
        {
            // ifnull turns the NULL max of an empty table into 0 before adding 1.
            const string sql = @"Select ifnull(max(Id),0) + 1 from ItemsGroups;";

            try
            {
                DataRow reader = _currentDb.GetDataRow(sql);

                // The scalar is parsed from its text form, so the provider's numeric type does not
                // matter.
                if (reader != null)
                {
                    return Convert.ToInt32(reader[0].ToString());
                }

                // A zero here or from the catch block below tells the caller that no suggestion
                // could be made.
                return 0;

            }
            catch (Exception ex)
            {
                // Unlike the other methods, failures are logged and swallowed rather than
                // rethrown, so callers must check for 0.
                Utils.Log.Write(ex);
                return 0;
            }
        }

        /// <summary>
        /// Filling an existing entity is not supported; Get or GetAll return new entities instead.
        /// </summary>
        public void Fill(ItemGroupBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
