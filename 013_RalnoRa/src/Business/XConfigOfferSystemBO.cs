/*
 * Business layer for offer system settings stored in XConfigOfferSystem. Record operations are
 * forwarded to static Db helpers. Three list methods run their own SELECT over the same seventeen
 * columns and map each row into an XConfigOfferSystemBE the same way, differing only in their
 * WHERE filter: all rows, numbered typed offers, or rows with no description, Number 0 and a Type
 * of 'Null' or '0'. GetLastOfferSystemId, the only static method, derives the next id from the
 * table's maximum.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Data;

namespace RalnoRa.Business
{
    public class XConfigOfferSystemBO
    {
        /// <summary>
        /// Set lazily by GetInstance; the static GetLastOfferSystemId does not use it.
        /// </summary>
        static XConfigOfferSystemBO _instance = null;

        /// <summary>
        /// Holds the entity passed to the constructor and is exposed through XConfigOfferSystem;
        /// the list and record methods work on their own arguments instead.
        /// </summary>
        private XConfigOfferSystemBE _xConfigOfferSystem;
        public static XConfigOfferSystemBO GetInstance()
        {

            if (_instance == null)
            {
                _instance = new XConfigOfferSystemBO();
            }
            return _instance;
        }
        //Constructors
        public XConfigOfferSystemBO()
        {
        }
        public XConfigOfferSystemBO(XConfigOfferSystemBE xConfigOfferSystem)
        {
            _xConfigOfferSystem = xConfigOfferSystem;
        }

        //Business logic methods
        public XConfigOfferSystemBE XConfigOfferSystem
        {
            get { return _xConfigOfferSystem; }
            set { _xConfigOfferSystem = value; }
        }

        //Database functions
        public int DbInsert(XConfigOfferSystemBE xConfigOfferSystem)
        {
            // Insert, update, delete and select pass their argument straight to static Db helpers
            // and never read the stored entity.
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

        public List<XConfigOfferSystemBE> GetAllOfferSystem()
        {
            // No filter is applied: every row of the table is loaded, whatever its Number or Type.
            String sql = "Select Id," +
                "        Description," +
                "        Type," +
                "        Number," +
                "        GroupId," +
                "        ItemKeyId," +
                "        SerieId," +
                "        MinCard," +
                "        MaxCard," +
                "        Value," +
                "        ExcludedBars," +
                "        ExcludedGroups," +
                "        ExcludedItems," +
                "       MaxQuantity," +
                "        Plafond," +
                "        Active," +
                "        ExcessPlafond " +
                "  From XConfigOfferSystem";

            try
            {
                List<XConfigOfferSystemBE> configOfferSystemBEList = new List<XConfigOfferSystemBE>();

                // A null table makes the method return null; a table with no rows returns the
                // empty list created above.
                DataTable table = Db.CurrentDatabase.GetDataTable(sql);

                if (table != null)
                {
                    XConfigOfferSystemBE configOfferSystemBE;

                    DataRow dataRow;
                    // Rows are mapped in the order the table returns them; the query has no ORDER
                    // BY, so the database decides that order.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // A new entity is created for each row, so unset columns never carry
                        // values over from the previous row.
                        configOfferSystemBE = new XConfigOfferSystemBE();
                        dataRow = table.Rows[i];

                        // Each column is copied only when it is not null, so a null column leaves
                        // the entity's default value in place instead of failing the conversion.
                        if (!dataRow.IsNull("Id"))
                            configOfferSystemBE.Id = Convert.ToInt32(dataRow["Id"].ToString());

                        if (!dataRow.IsNull("Number"))
                            configOfferSystemBE.Number = Convert.ToInt32(dataRow["Number"].ToString());

                        // SerieId, GroupId and ItemKeyId are kept as text and are not converted to
                        // numbers.
                        if (!dataRow.IsNull("SerieId"))
                            configOfferSystemBE.SerieId = dataRow["SerieId"].ToString();

                        if (!dataRow.IsNull("GroupId"))
                            configOfferSystemBE.GroupId = dataRow["GroupId"].ToString();

                        // Integer columns are converted through their text form, so a value such
                        // as 12 becomes 12, and text that is not a whole number throws into the
                        // catch below.
                        if (!dataRow.IsNull("MinCard"))
                            configOfferSystemBE.MinCard = Convert.ToInt32(dataRow["MinCard"].ToString());

                        if (!dataRow.IsNull("MaxCard"))
                            configOfferSystemBE.MaxCard = Convert.ToInt32(dataRow["MAxCard"].ToString());

                        // The Value column goes into MaxItemValue, not into a property of the same
                        // name; the decimal conversion is left to StringUtils.StringToDecimal.
                        if (!dataRow.IsNull("Value"))
                            configOfferSystemBE.MaxItemValue = StringUtils.StringToDecimal(dataRow["Value"].ToString());

                        if (!dataRow.IsNull("ItemKeyId"))
                            configOfferSystemBE.ItemKeyId = dataRow["ItemKeyId"].ToString();

                        if (!dataRow.IsNull("Description"))
                            configOfferSystemBE.Description = dataRow["Description"].ToString();

                        // The three exclusion columns are copied as raw text, with no splitting or
                        // checking here.
                        if (!dataRow.IsNull("ExcludedBars"))
                            configOfferSystemBE.ExcludedBars = dataRow["ExcludedBars"].ToString();

                        if (!dataRow.IsNull("ExcludedGroups"))
                            configOfferSystemBE.ExcludedGroups = dataRow["ExcludedGroups"].ToString();

                        if (!dataRow.IsNull("ExcludedItems"))
                            configOfferSystemBE.ExcludedItems = dataRow["ExcludedItems"].ToString();

                        // MaxQuantity and Plafond are optional like the other columns; Plafond
                        // uses the same decimal helper as Value.
                        if (!dataRow.IsNull("MaxQuantity"))
                            configOfferSystemBE.MaxQuantity = Convert.ToInt32(dataRow["MaxQuantity"].ToString());

                        if (!dataRow.IsNull("Plafond"))
                            configOfferSystemBE.Plafond = StringUtils.StringToDecimal(dataRow["Plafond"].ToString());

                        if (!dataRow.IsNull("Type"))
                        {
                            OfferType offerType;

                            // Enum.TryParse accepts a member name or a numeric string. The text
                            // Null maps by name, and digit text maps to that numeric value even if
                            // no member has it; anything else falls back to OfferType.Null.
                            if (Enum.TryParse(dataRow["Type"].ToString(), out offerType))
                                configOfferSystemBE.Type = offerType;
                            else
                                configOfferSystemBE.Type = OfferType.Null;
                        }

                        // Flags are read through DbUtil.GetBoolean from the raw column value, not
                        // from its string form.
                        if (!dataRow.IsNull("Active"))
                            configOfferSystemBE.Active = DbUtil.GetBoolean(dataRow["Active"]);

                        if (!dataRow.IsNull("ExcessPlafond"))
                            configOfferSystemBE.ExcessPlafond = DbUtil.GetBoolean(dataRow["ExcessPlafond"]);

                        // Every row is added, including rows whose Active flag is false; no
                        // filtering happens after the query.
                        configOfferSystemBEList.Add(configOfferSystemBE);
                    }

                    return configOfferSystemBEList;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any failure, including a conversion error in any row, is logged and then
                // rethrown, so the caller gets the exception and no partial list.
                Utils.Log.Write(ex);

                throw ex;
            }            
        }

        public List<XConfigOfferSystemBE> GetAllOfferAdvance()
        {
            // Only rows with a positive Number and a Type other than the text 'Null' or '0' are
            // loaded. A row whose Type is SQL NULL fails both comparisons and is also left out.
            String sql = "SELECT Id," +
                         "        Description," +
                         "        Type," +
                         "        Number," +
                         "        GroupId," +
                         "        ItemKeyId," +
                         "        SerieId," +
                         "        MinCard," +
                         "        MaxCard," +
                         "        Value," +
                         "        ExcludedBars," +
                         "        ExcludedGroups," +
                         "        ExcludedItems," +
                         "       MaxQuantity," +
                         "        Plafond," +
                         "        Active," +
                         "        ExcessPlafond " +
                         "  FROM XConfigOfferSystem " +
                         "  WHERE Number > 0" +
                         "        AND" +
                         "        ( Type <> 'Null' AND Type <> '0');";

            try
            {
                List<XConfigOfferSystemBE> configOfferSystemBEList = new List<XConfigOfferSystemBE>();

                // The mapping below matches GetAllOfferSystem field for field, so the three list
                // methods stay consistent only if every copy is edited the same way.
                DataTable table = Db.CurrentDatabase.GetDataTable(sql);

                if (table != null)
                {
                    XConfigOfferSystemBE configOfferSystemBE;

                    DataRow dataRow;
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        configOfferSystemBE = new XConfigOfferSystemBE();
                        dataRow = table.Rows[i];

                        if (!dataRow.IsNull("Id"))
                            configOfferSystemBE.Id = Convert.ToInt32(dataRow["Id"].ToString());

                        // Because of the WHERE clause, Number is always positive for these rows.
                        if (!dataRow.IsNull("Number"))
                            configOfferSystemBE.Number = Convert.ToInt32(dataRow["Number"].ToString());

                        if (!dataRow.IsNull("SerieId"))
                            configOfferSystemBE.SerieId = dataRow["SerieId"].ToString();

                        if (!dataRow.IsNull("GroupId"))
                            configOfferSystemBE.GroupId = dataRow["GroupId"].ToString();

                        if (!dataRow.IsNull("MinCard")) 
                            configOfferSystemBE.MinCard = Convert.ToInt32(dataRow["MinCard"].ToString());

                        if (!dataRow.IsNull("MaxCard"))
                            configOfferSystemBE.MaxCard = Convert.ToInt32(dataRow["MAxCard"].ToString());

                        if (!dataRow.IsNull("Value"))
                            configOfferSystemBE.MaxItemValue = StringUtils.StringToDecimal(dataRow["Value"].ToString());

                        if (!dataRow.IsNull("ItemKeyId"))
                            configOfferSystemBE.ItemKeyId = dataRow["ItemKeyId"].ToString();

                        if (!dataRow.IsNull("Description"))
                            configOfferSystemBE.Description = dataRow["Description"].ToString();

                        if (!dataRow.IsNull("ExcludedBars"))
                            configOfferSystemBE.ExcludedBars = dataRow["ExcludedBars"].ToString();

                        if (!dataRow.IsNull("ExcludedGroups"))
                            configOfferSystemBE.ExcludedGroups = dataRow["ExcludedGroups"].ToString();

                        if (!dataRow.IsNull("ExcludedItems"))
                            configOfferSystemBE.ExcludedItems = dataRow["ExcludedItems"].ToString();

                        if (!dataRow.IsNull("MaxQuantity"))
                            configOfferSystemBE.MaxQuantity = Convert.ToInt32(dataRow["MaxQuantity"].ToString());

                        if (!dataRow.IsNull("Plafond"))
                            configOfferSystemBE.Plafond = StringUtils.StringToDecimal(dataRow["Plafond"].ToString());

                        if (!dataRow.IsNull("Type"))
                        {
                            OfferType offerType;

                            // Rows reaching this point have a Type other than the text 'Null' or
                            // '0', so the result depends on whether that text is a member name or
                            // a number.
                            if (Enum.TryParse(dataRow["Type"].ToString(), out offerType))
                                configOfferSystemBE.Type = offerType;
                            else
                                configOfferSystemBE.Type = OfferType.Null;
                        }

                        if (!dataRow.IsNull("Active"))
                            configOfferSystemBE.Active = DbUtil.GetBoolean(dataRow["Active"]);

                        if (!dataRow.IsNull("ExcessPlafond"))
                            configOfferSystemBE.ExcessPlafond = DbUtil.GetBoolean(dataRow["ExcessPlafond"]);

                        // Inactive offers are returned too; the only filter is the one on Number
                        // and Type in the query.
                        configOfferSystemBEList.Add(configOfferSystemBE);
                    }

                    return configOfferSystemBEList;
                }

                return null;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);

                throw ex;
            }  
        }

        public List<XConfigOfferSystemBE> GetAllLadiesNightOffers()
        {
            // Takes only rows with an empty Description, Number equal to 0 and Type stored as
            // 'Null' or '0'. On Type this set does not overlap GetAllOfferAdvance, and a row with
            // Number 0 but a non-empty description matches neither method.
            String sql = "SELECT Id," +
                         "        Description," +
                         "        Type," +
                         "        Number," +
                         "        GroupId," +
                         "        ItemKeyId," +
                         "        SerieId," +
                         "        MinCard," +
                         "        MaxCard," +
                         "        Value," +
                         "        ExcludedBars," +
                         "        ExcludedGroups," +
                         "        ExcludedItems,"+
                         "        MaxQuantity," +
                         "        Plafond," +
                         "        Active," +
                         "        ExcessPlafond " +
                         "   FROM XConfigOfferSystem " +
                         "  WHERE Description = ''" +
                         "        AND" +
                         "        Number = 0" +
                         "        AND" +
                         "        (Type = 'Null' OR Type = '0' );";

            try
            {
                List<XConfigOfferSystemBE> configOfferSystemBEList = new List<XConfigOfferSystemBE>();

                // Gives the same null-table and empty-list results as the other list methods.
                DataTable table = Db.CurrentDatabase.GetDataTable(sql);

                if (table != null)
                {
                    XConfigOfferSystemBE configOfferSystemBE;

                    DataRow dataRow;
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        configOfferSystemBE = new XConfigOfferSystemBE();
                        dataRow = table.Rows[i];

                        if (!dataRow.IsNull("Id"))
                            configOfferSystemBE.Id = Convert.ToInt32(dataRow["Id"].ToString());

                        if (!dataRow.IsNull("Number"))
                            configOfferSystemBE.Number = Convert.ToInt32(dataRow["Number"].ToString());

                        if (!dataRow.IsNull("SerieId"))
                            configOfferSystemBE.SerieId = dataRow["SerieId"].ToString();

                        if (!dataRow.IsNull("GroupId"))
                            configOfferSystemBE.GroupId = dataRow["GroupId"].ToString();

                        if (!dataRow.IsNull("MinCard"))
                            configOfferSystemBE.MinCard = Convert.ToInt32(dataRow["MinCard"].ToString());

                        if (!dataRow.IsNull("MaxCard"))
                            configOfferSystemBE.MaxCard = Convert.ToInt32(dataRow["MAxCard"].ToString());

                        if (!dataRow.IsNull("Value"))
                            configOfferSystemBE.MaxItemValue = StringUtils.StringToDecimal(dataRow["Value"].ToString());

                        if (!dataRow.IsNull("ItemKeyId"))
                            configOfferSystemBE.ItemKeyId = dataRow["ItemKeyId"].ToString();

                        // The WHERE clause selects only empty descriptions, but the column is
                        // still copied as in the other methods.
                        if (!dataRow.IsNull("Description"))
                            configOfferSystemBE.Description = dataRow["Description"].ToString();

                        if (!dataRow.IsNull("ExcludedBars"))
                            configOfferSystemBE.ExcludedBars = dataRow["ExcludedBars"].ToString();

                        if (!dataRow.IsNull("ExcludedGroups"))
                            configOfferSystemBE.ExcludedGroups = dataRow["ExcludedGroups"].ToString();

                        if (!dataRow.IsNull("ExcludedItems"))
                            configOfferSystemBE.ExcludedItems = dataRow["ExcludedItems"].ToString();

                        if (!dataRow.IsNull("MaxQuantity"))
                            configOfferSystemBE.MaxQuantity = Convert.ToInt32(dataRow["MaxQuantity"].ToString());

                        if (!dataRow.IsNull("Plafond"))
                            configOfferSystemBE.Plafond = StringUtils.StringToDecimal(dataRow["Plafond"].ToString());

                        // This query excludes rows with a SQL NULL Type, so this branch runs for
                        // every row it returns.
                        if (!dataRow.IsNull("Type"))
                        {
                            OfferType offerType;

                            // Here Type is either 'Null', which parses by name, or '0', which
                            // parses to the enum's zero value.
                            if (Enum.TryParse(dataRow["Type"].ToString(), out offerType))
                                configOfferSystemBE.Type = offerType;
                            else
                                configOfferSystemBE.Type = OfferType.Null;
                        }

                        if (!dataRow.IsNull("Active"))
                            configOfferSystemBE.Active = DbUtil.GetBoolean(dataRow["Active"]);

                        if (!dataRow.IsNull("ExcessPlafond"))
                            configOfferSystemBE.ExcessPlafond = DbUtil.GetBoolean(dataRow["ExcessPlafond"]);

                        configOfferSystemBEList.Add(configOfferSystemBE);
                    }

                    return configOfferSystemBEList;
                }

                return null;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);

                throw ex;
            }  
        }

        /// <summary>
        /// Returns the next id to use, not the last one: MAX(Id) plus 1, so ids 1, 2 and 5 give 6.
        /// </summary>
        public static int GetLastOfferSystemId()
        {
            try
            { 
                // Aliasing MAX(Id) as LastId gives the column a name that the null check and the
                // conversion below can look up.
                DataRow dataRow = Db.CurrentDatabase.GetDataRow("SELECT MAX(Id) AS LastId FROM XConfigOfferSystem;");

                // On an empty table MAX returns a single NULL row, and the method then returns 1;
                // the null-row check also covers a data layer that returns no row. Unlike the list
                // methods, the conversion takes the raw column value rather than its text.
                if ((dataRow != null) && (!dataRow.IsNull("LastId")))
                    return Convert.ToInt32(dataRow["LastId"]) + 1;

                return 1;
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                // Errors are logged and passed on to the caller instead of being turned into a
                // default id.
                throw exception;
            }
        } 
    }
}
