/*
 * Reads offer rules from the XConfigOfferSystem table and writes them through the Db methods.
 * Three list methods share one column list and one row-to-entity mapping and differ only in their
 * WHERE clause: all rows; rows with a positive Number and a set Type; and rows with an empty
 * Description, a zero Number and no Type. Each returns null when the table comes back null, and
 * each logs and rethrows any error. A null column leaves its property at the entity's default.
 * GetLastOfferSystemId gives the id one past the current maximum.
 */
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using System;
using RalnoRa.Utils;


namespace RalnoRa.Business
{
    public class XConfigOfferSystemBO
    {
        #region Fields

        /// <summary>
        /// Set through the constructor or the property; the insert, update, delete and select
        /// methods use only their own argument.
        /// </summary>
        private XConfigOfferSystemBE _xConfigOfferSystem;

        #endregion


        public XConfigOfferSystemBO() { }

        public XConfigOfferSystemBO(XConfigOfferSystemBE xConfigOfferSystem)
        {
            _xConfigOfferSystem = xConfigOfferSystem;
        }

        /// <summary>
        /// Built on the first GetInstance call and shared after that. The static
        /// GetLastOfferSystemId does not need it.
        /// </summary>
        private static XConfigOfferSystemBO _instance = null;
        public static XConfigOfferSystemBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XConfigOfferSystemBO();
            }
            return _instance;
        }

        #region Proprerties

        public XConfigOfferSystemBE XConfigOfferSystem
        {
            get { return _xConfigOfferSystem; }
            set { _xConfigOfferSystem = value; }
        }

        #endregion



        /// <summary>
        /// The result is whatever Db.XConfigOfferSystemInsert returns, passed on unchanged, as with
        /// the update, delete and select below.
        /// </summary>
        public int DbInsert(XConfigOfferSystemBE xConfigOfferSystem)
        {
            return Db.XConfigOfferSystemInsert(xConfigOfferSystem);
        }

        public int DbUpdate(XConfigOfferSystemBE xConfigOfferSystem)
        {
            return Db.XConfigOfferSystemUpdate(xConfigOfferSystem);
        }

        public int DbDelete(XConfigOfferSystemBE xConfigOfferSystem)
        {
            return Db.XConfigOfferSystemDelete(xConfigOfferSystem);
        }

        public XConfigOfferSystemBE DbSelect(int Id)
        {
            return Db.XConfigOfferSystemSelect(Id);
        }


        /// <summary>
        /// Returns every row with no filter and no ORDER BY, so the list follows whatever order the
        /// database gives. An empty table gives an empty list; a null table gives null.
        /// </summary>
        public List<XConfigOfferSystemBE> GetAllOfferSystem()
        {
            string str = @"Select 
                                            Id,
											Description,
                                            Type,
                                            Number,
                                            GroupId,
                                            ItemKeyId,
                                            SerieId,
                                            MinCard,
                                            MaxCard,
                                            Value,
                                            ExcludedBars,
                                            ExcludedGroups,
                                            ExcludedItems,
	                                        MaxQuantity,
                                            Plafond,
                                            Active,
                                            ExcessPlafond
                                                 From XConfigOfferSystem";
            try
            {
                List<XConfigOfferSystemBE> lst = new List<XConfigOfferSystemBE>();
                DataTable dt = null;

                // A null table, which is checked below, is kept apart from a table with no rows.
                dt = Db.CurrentDatabase.GetDataTable(str);
                if (dt != null)
                {
                    XConfigOfferSystemBE offers;
                    DataRow dr;
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        dr = dt.Rows[row];
                        offers = new XConfigOfferSystemBE();
                        // Each column is copied only when it is not null, so a null column leaves
                        // its property at the entity's default value and never reaches a
                        // conversion.
                        if (!dr.IsNull("Id"))
                        {
                            offers.Id = Convert.ToInt32(dr["Id"].ToString());

                        }
                        if (!dr.IsNull("Number"))
                        {
                            // Convert.ToInt32 on the text throws for anything that is not a whole
                            // number, such as "2.5". The catch below logs and rethrows, so one bad
                            // row fails the whole list.
                            offers.Number = Convert.ToInt32(dr["Number"].ToString());
                        }
                        if (!dr.IsNull("SerieId"))
                        {
                            // SerieId and GroupId are kept as text, whatever type the column has.
                            offers.SerieId = dr["SerieId"].ToString();
                        }
                        if (!dr.IsNull("GroupId"))
                        {
                            offers.GroupId = dr["GroupId"].ToString();
                        }
                        if (!dr.IsNull("MinCard"))
                        {
                            offers.MinCard = Convert.ToInt32(dr["MinCard"].ToString());
                        }
                       

                        if (!dr.IsNull("MaxCard"))
                        {
                            offers.MaxCard = Convert.ToInt32(dr["MAxCard"].ToString());
                        }
                        if (!dr.IsNull("Value"))
                        {
                            // The Value column is stored in MaxItemValue;
                            // StringUtils.StringToDecimal does the text conversion.
                            offers.MaxItemValue = StringUtils.StringToDecimal(dr["Value"].ToString());
                        }
                        if (!dr.IsNull("ItemKeyId"))
                        {
                            offers.ItemKeyId = dr["ItemKeyId"].ToString();
                        }
                        if (!dr.IsNull("Description"))
                        {
                            // Description stays at its default when the column is null, not an
                            // empty string.
                            offers.Description = dr["Description"].ToString();
                        }
                       
                        // The three Excluded columns are copied as raw text, with no splitting
                        // here.
                        if (!dr.IsNull("ExcludedBars"))
                        {
                            offers.ExcludedBars = dr["ExcludedBars"].ToString();
                        }
                        if (!dr.IsNull("ExcludedGroups"))
                        {
                            offers.ExcludedGroups = dr["ExcludedGroups"].ToString();
                        }
                        if (!dr.IsNull("ExcludedItems"))
                        {
                            offers.ExcludedItems = dr["ExcludedItems"].ToString();
                        }
                        if (!dr.IsNull("MaxQuantity"))
                        {
                            offers.MaxQuantity = Convert.ToInt32(dr["MaxQuantity"].ToString());
                        }
                        if (!dr.IsNull("Plafond"))
                        {
                            offers.Plafond = StringUtils.StringToDecimal(dr["Plafond"].ToString());
                        }
                        // Type is stored as text and parsed as an OfferType by name or by number.
                        // Text that matches neither gives OfferType.Null instead of an error,
                        // while a null column leaves Type at its default. A digit string such as
                        // "7" parses even when no member has that value.
                        if (!dr.IsNull("Type"))
                        {
                            OfferType t;
                            if (Enum.TryParse<OfferType>(dr["Type"].ToString(), out t))
                                offers.Type = t;
                            else
                                offers.Type = OfferType.Null;
                        }
                        if (!dr.IsNull("Active"))
                        {
                            // DbUtil.GetBoolean turns the stored Active value into a bool;
                            // ExcessPlafond below goes through the same call.
                            offers.Active = DbUtil.GetBoolean(dr["Active"]);
                        }
                        if (!dr.IsNull("ExcessPlafond"))
                        {
                            offers.ExcessPlafond = DbUtil.GetBoolean(dr["ExcessPlafond"]);
                        }
                        // Every row is added, even one whose columns were all null.
                        lst.Add(offers);
                    }
                    return lst;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The error is logged first and then thrown on, so callers still see it.
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Same mapping as GetAllOfferSystem, but keeps only rows with Number above 0 and a Type
        /// whose text is neither 'Null' nor '0'. A row with a null Type fails the &lt;&gt; tests in
        /// SQL, so it is left out as well.
        /// </summary>
        public List<XConfigOfferSystemBE> GetAllOfferAdvance()
        {
            string str = @"SELECT
                                        Id,
                                        Description,
                                        Type,
                                        Number,
                                        GroupId,
                                        ItemKeyId,
                                        SerieId,
                                        MinCard,
                                        MaxCard,
                                        Value,
                                        ExcludedBars,
                                        ExcludedGroups,
                                        ExcludedItems,
                                       MaxQuantity,
                                        Plafond,
                                        Active,
                                        ExcessPlafond
                                  FROM XConfigOfferSystem
                                  WHERE Number > 0
                                        AND
                                        ( Type <> 'Null'
                                          AND
                                          Type <> '0');";
            try
            {
                List<XConfigOfferSystemBE> lst = new List<XConfigOfferSystemBE>();
                DataTable dt = null;

                // The query ends with a semicolon; the text goes to GetDataTable as written.
                dt = Db.CurrentDatabase.GetDataTable(str);
                if (dt != null)
                {
                    XConfigOfferSystemBE offers;
                    DataRow dr;
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        dr = dt.Rows[row];
                        offers = new XConfigOfferSystemBE();
                        if (!dr.IsNull("Id"))
                        {
                            offers.Id = Convert.ToInt32(dr["Id"].ToString());

                        }
                        if (!dr.IsNull("Number"))
                        {
                            offers.Number = Convert.ToInt32(dr["Number"].ToString());
                        }
                        if (!dr.IsNull("SerieId"))
                        {
                            offers.SerieId = dr["SerieId"].ToString();
                        }
                        if (!dr.IsNull("GroupId"))
                        {
                            offers.GroupId = dr["GroupId"].ToString();
                        }
                        if (!dr.IsNull("MinCard"))
                        {
                            offers.MinCard = Convert.ToInt32(dr["MinCard"].ToString());
                        }


                        if (!dr.IsNull("MaxCard"))
                        {
                            offers.MaxCard = Convert.ToInt32(dr["MAxCard"].ToString());
                        }
                        if (!dr.IsNull("Value"))
                        {
                            offers.MaxItemValue = StringUtils.StringToDecimal(dr["Value"].ToString());
                        }
                        if (!dr.IsNull("ItemKeyId"))
                        {
                            offers.ItemKeyId = dr["ItemKeyId"].ToString();
                        }
                        if (!dr.IsNull("Description"))
                        {
                            offers.Description = dr["Description"].ToString();
                        }

                        if (!dr.IsNull("ExcludedBars"))
                        {
                            offers.ExcludedBars = dr["ExcludedBars"].ToString();
                        }
                        if (!dr.IsNull("ExcludedGroups"))
                        {
                            offers.ExcludedGroups = dr["ExcludedGroups"].ToString();
                        }
                        if (!dr.IsNull("ExcludedItems"))
                        {
                            offers.ExcludedItems = dr["ExcludedItems"].ToString();
                        }
                        if (!dr.IsNull("MaxQuantity"))
                        {
                            offers.MaxQuantity = Convert.ToInt32(dr["MaxQuantity"].ToString());
                        }
                        if (!dr.IsNull("Plafond"))
                        {
                            offers.Plafond = StringUtils.StringToDecimal(dr["Plafond"].ToString());
                        }
                        if (!dr.IsNull("Type"))
                        {
                            OfferType t;
                            // The WHERE clause has already removed the text 'Null' and '0'. Text
                            // that names no member still falls back to OfferType.Null here.
                            if (Enum.TryParse<OfferType>(dr["Type"].ToString(), out t))
                                offers.Type = t;
                            else
                                offers.Type = OfferType.Null;
                        }
                        if (!dr.IsNull("Active"))
                        {
                            offers.Active = DbUtil.GetBoolean(dr["Active"]);
                        }
                        if (!dr.IsNull("ExcessPlafond"))
                        {
                            offers.ExcessPlafond = DbUtil.GetBoolean(dr["ExcessPlafond"]);
                        }

                        lst.Add(offers);
                    }
                    return lst;
                }
                else
                {
                    // Null is returned only when the table itself is null; no matching rows gives
                    // an empty list.
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Picks the opposite shape to GetAllOfferAdvance: Description exactly '', Number 0, and
        /// Type text 'Null' or '0'. A null Description or a null Type does not match, because = ''
        /// and = 'Null' are not true for null in SQL.
        /// </summary>
        public List<XConfigOfferSystemBE> GetAllLadiesNightOffers()
        {
            string str = @"SELECT Id,
                                        Description,
                                        Type,
                                        Number,
                                        GroupId,
                                        ItemKeyId,
                                        SerieId,
                                        MinCard,
                                        MaxCard,
                                        Value,
                                        ExcludedBars,
                                        ExcludedGroups,
                                        ExcludedItems,
                                        MaxQuantity,
                                        Plafond,
                                        Active,
                                        ExcessPlafond
                                  FROM XConfigOfferSystem
                                  WHERE Description = ''
                                        AND
                                        Number = 0
                                        AND
                                        (Type = 'Null'
                                        OR
                                         Type = '0'
                                        );";
            try
            {
                List<XConfigOfferSystemBE> lst = new List<XConfigOfferSystemBE>();
                DataTable dt = null;

                // Runs the same way as the other two list methods; only the WHERE clause changes
                // which rows arrive.
                dt = Db.CurrentDatabase.GetDataTable(str);
                if (dt != null)
                {
                    XConfigOfferSystemBE offers;
                    DataRow dr;
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        dr = dt.Rows[row];
                        offers = new XConfigOfferSystemBE();
                        if (!dr.IsNull("Id"))
                        {
                            offers.Id = Convert.ToInt32(dr["Id"].ToString());

                        }
                        if (!dr.IsNull("Number"))
                        {
                            offers.Number = Convert.ToInt32(dr["Number"].ToString());
                        }
                        if (!dr.IsNull("SerieId"))
                        {
                            offers.SerieId = dr["SerieId"].ToString();
                        }
                        if (!dr.IsNull("GroupId"))
                        {
                            offers.GroupId = dr["GroupId"].ToString();
                        }
                        if (!dr.IsNull("MinCard"))
                        {
                            offers.MinCard = Convert.ToInt32(dr["MinCard"].ToString());
                        }


                        if (!dr.IsNull("MaxCard"))
                        {
                            offers.MaxCard = Convert.ToInt32(dr["MAxCard"].ToString());
                        }
                        if (!dr.IsNull("Value"))
                        {
                            offers.MaxItemValue = StringUtils.StringToDecimal(dr["Value"].ToString());
                        }
                        if (!dr.IsNull("ItemKeyId"))
                        {
                            offers.ItemKeyId = dr["ItemKeyId"].ToString();
                        }
                        if (!dr.IsNull("Description"))
                        {
                            offers.Description = dr["Description"].ToString();
                        }

                        if (!dr.IsNull("ExcludedBars"))
                        {
                            offers.ExcludedBars = dr["ExcludedBars"].ToString();
                        }
                        if (!dr.IsNull("ExcludedGroups"))
                        {
                            offers.ExcludedGroups = dr["ExcludedGroups"].ToString();
                        }
                        if (!dr.IsNull("ExcludedItems"))
                        {
                            offers.ExcludedItems = dr["ExcludedItems"].ToString();
                        }
                        if (!dr.IsNull("MaxQuantity"))
                        {
                            offers.MaxQuantity = Convert.ToInt32(dr["MaxQuantity"].ToString());
                        }
                        if (!dr.IsNull("Plafond"))
                        {
                            offers.Plafond = StringUtils.StringToDecimal(dr["Plafond"].ToString());
                        }
                        if (!dr.IsNull("Type"))
                        {
                            OfferType t;
                            // After the filter, Type text is 'Null', which parses by name, or '0',
                            // which parses as the enum's zero value.
                            if (Enum.TryParse<OfferType>(dr["Type"].ToString(), out t))
                                offers.Type = t;
                            else
                                offers.Type = OfferType.Null;
                        }
                        if (!dr.IsNull("Active"))
                        {
                            offers.Active = DbUtil.GetBoolean(dr["Active"]);
                        }
                        if (!dr.IsNull("ExcessPlafond"))
                        {
                            offers.ExcessPlafond = DbUtil.GetBoolean(dr["ExcessPlafond"]);
                        }
                        lst.Add(offers);
                    }
                    return lst;
                }
                else
                {
                    // Null comes back only for a null table, as in the other list methods.
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gives the next id to use as MAX(Id) + 1. For example, ids 1, 2 and 7 give 8, and an
        /// empty table, where MAX is null, gives 1. The number is not reserved, so two calls with
        /// no insert between them return the same value.
        /// </summary>
        public static int GetLastOfferSystemId()
        {
            try
            {
                string command = @"SELECT MAX(Id) AS LastId FROM XConfigOfferSystem;";

                DataRow dr = Db.CurrentDatabase.GetDataRow(command);
                // Both a missing row and a null LastId lead to the start value of 1.
                if ((dr != null) && !dr.IsNull("LastId"))
                {
                    return Convert.ToInt32(dr["LastId"]) + 1;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
