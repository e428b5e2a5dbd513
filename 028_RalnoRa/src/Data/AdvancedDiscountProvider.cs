/*
 * Maps AdvancedDiscount objects to rows of the advanceddiscount table and back, using the
 * DbUniversal held in _currentDb for every query. Get and GetAll run a select and pass each
 * DataRow to GetFromDataRow. That method fills every property and substitutes a fixed default
 * whenever a column is null. Save routes to Insert or Update by its isNew flag; both bind the same
 * fifteen parameters and turn the terminal list, the discount object and the target filter into
 * JSON text. Delete, Get and Save write a failure to Log.Write and then throw it on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class AdvancedDiscountProvider : IEntityProvider<AdvancedDiscount>
    {

        /// <summary>
        /// Database access object used by every query in this instance; it is set once, when the
        /// constructor runs.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Takes whatever Db.CurrentDatabase returns at construction time; a later change to that
        /// value does not reach a provider that already exists.
        /// </summary>
        public AdvancedDiscountProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets a caller supply its own DbUniversal, so the provider can work against a database
        /// other than the current one.
        /// </summary>
        public AdvancedDiscountProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Deletes the row whose Id equals the entity's Id; Id is the only property read from the
        /// entity.
        /// </summary>
        public bool Delete(AdvancedDiscount Entity)
        {
            DbParameter[] parameter = new DbParameter[1];

            string sqlDelete = @"DELETE FROM advanceddiscount  WHERE  Id = @p_guid;";

            bool retVal;
            try
            {
                parameter[0] = this._currentDb.CreateParameter("@p_guid", Entity.Id);
                this._currentDb.ExecuteCommand(sqlDelete, parameter);
                // Reached only when ExecuteCommand does not throw, so the method either returns
                // true or throws; it never returns false.
                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return retVal;
        }

        public void Fill(AdvancedDiscount Entity)
        {
            // Not supported for this entity: any call, including one made through IEntityProvider,
            // throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null when no row matches, because GetFromDataRow maps a null row to null. This
        /// select includes Id, so the returned discount carries its stored id.
        /// </summary>
        public AdvancedDiscount Get(string id)
        {
            AdvancedDiscount discount = null;

            DbParameter[] parameter = new DbParameter[1];

            string sqlSelect =
                @"Select
                        Id, Active, Description, IncludedTerminals, DiscountOrder,
                        Cumulative, StartDate, EndDate, Target,
                        HasPreCompiledObject, PreCompiledObjectType, Object, AppliedTo, 
                        WeekDaysAvailability, TargetObject 
                    From advanceddiscount 
                    Where 
                        Id = @p_guid;";
            try
            {
                // The id string is bound as a parameter rather than written into the SQL text.
                parameter[0] = this._currentDb.CreateParameter("@p_guid", id);

                DataRow dr = this._currentDb.GetDataRow(sqlSelect, parameter);

                discount = this.GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return discount;
        }

        /// <summary>
        /// Returns an empty list, never null, when the table has no rows or GetDataTable returns
        /// null. Rows come back sorted by DiscountOrder ascending, in the order the database
        /// applies.
        /// </summary>
        public List<AdvancedDiscount> GetAll()
        {
            AdvancedDiscount discount;
            List<AdvancedDiscount> retval = new List<AdvancedDiscount>();

            string sqlSelect = @"SELECT Id, Active, Description, IncludedTerminals, DiscountOrder, 
     Cumulative, StartDate, EndDate, Target, 
     HasPreCompiledObject, PreCompiledObjectType, Object, AppliedTo, WeekDaysAvailability, TargetObject FROM advanceddiscount ORDER BY DiscountOrder ASC;";

            DataTable dt = _currentDb.GetDataTable(sqlSelect);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    discount = GetFromDataRow(dt.Rows[i]);
                    if (discount != null)
                        retval.Add(discount);
                }
            }

            return retval;
        }

        /// <summary>
        /// Builds a discount from one row, reading each column by name; a null row gives null. Each
        /// nullable column has a fixed fallback, so a row with only Id set still produces an object
        /// with every property assigned.
        /// </summary>
        private AdvancedDiscount GetFromDataRow(DataRow dr)
        {
            if (dr != null)
            {
                AdvancedDiscount discount = new AdvancedDiscount();

                // Id is tested for absence as well as null so rows from a select without this
                // column still map.
                if (!dr.IsNullOrNotExists("Id"))
                    discount.Id = new Guid(dr["Id"].ToString());

                // Active, Cumulative and HasPreCompiledObject all go through DbUtil.GetBoolean and
                // fall back to false when null.
                if (!dr.IsNull("Active"))
                    discount.Active = DbUtil.GetBoolean(dr["Active"]);
                else
                    discount.Active = false;

                if (!dr.IsNull("Description"))
                    discount.Description = dr["Description"].ToString();
                else
                    discount.Description = "";

                // The column holds the JSON array written by Insert or Update, so the text "[1,3]"
                // becomes new int[] { 1, 3 }; a null column gives an empty array rather than null.
                if (!dr.IsNull("IncludedTerminals"))
                    discount.IncludedTerminals = JsonConvert.DeserializeObject<int[]>(dr["IncludedTerminals"].ToString());
                else
                    discount.IncludedTerminals = new int[] { };

                // A null order becomes Int32.MaxValue (2147483647), the largest int value.
                if (!dr.IsNull("DiscountOrder"))
                    discount.Order = Convert.ToInt32(dr["DiscountOrder"].ToString());
                else
                    discount.Order = System.Int32.MaxValue;

                if (!dr.IsNull("Cumulative"))
                    discount.Cumulative = DbUtil.GetBoolean(dr["Cumulative"]);
                else
                    discount.Cumulative = false;

                // A null StartDate becomes DateTime.MinValue and a null EndDate becomes
                // DateTime.MaxValue, so a row with neither date spans every DateTime value.
                if (!dr.IsNull("StartDate"))
                    discount.StartDate = Convert.ToDateTime(dr["StartDate"].ToString());
                else
                    discount.StartDate = DateTime.MinValue;

                if (!dr.IsNull("EndDate"))
                    discount.EndDate = Convert.ToDateTime(dr["EndDate"].ToString());
                else
                    discount.EndDate = DateTime.MaxValue;

                // Unlike Description, which falls back to an empty string, a null Target stays
                // null.
                if (!dr.IsNull("Target"))
                    discount.Target = dr["Target"].ToString();
                else
                    discount.Target = null;

                if (!dr.IsNull("HasPreCompiledObject"))
                    discount.HasPreCompiledObject = DbUtil.GetBoolean(dr["HasPreCompiledObject"]);
                else
                    discount.HasPreCompiledObject = false;

                if (!dr.IsNull("PreCompiledObjectType"))
                    discount.PreCompiledObjectType = dr["PreCompiledObjectType"].ToString();
                else
                    discount.PreCompiledObjectType = "";

                // PreCompiledObjectType must be read before this step. The JSON written by Insert
                // and Update carries no type name, so Type.GetType on the stored name picks the
                // concrete class to deserialize into before the cast to IDiscountObjectTemplate.
                if (!dr.IsNull("Object"))
                    discount.Object = (IDiscountObjectTemplate)JsonConvert.DeserializeObject(dr["Object"].ToString(), Type.GetType(discount.PreCompiledObjectType));
                else
                    discount.Object = null;

                // The stored number is cast to the enum by declaration order: 0 gives Line and 1
                // gives Document, which is also the fallback for null.
                if (!dr.IsNull("AppliedTo"))
                    discount.AppliedTo = (AdvancedDiscount.AppliesTo)Convert.ToInt32(dr["AppliedTo"].ToString());
                else
                    discount.AppliedTo = AdvancedDiscount.AppliesTo.Document;

                // The stored integer is cast directly to WeekDay, and null maps to WeekDay.None.
                if (!dr.IsNull("WeekDaysAvailability"))
                    discount.WeekDaysAvailability = (WeekDay)Convert.ToInt32(dr["WeekDaysAvailability"]);
                else
                    discount.WeekDaysAvailability = WeekDay.None;

                if (!dr.IsNull("TargetObject"))
                {
                    // Settings are built anew for each row. StringEnumConverter lets enum members
                    // inside the filter JSON be read from their names as well as from numbers.
                    // FilterCriteriaGroupConverter is registered alongside it.
                    var sets = new JsonSerializerSettings();
                    sets.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                    sets.Converters.Add(new FilterCriteriaGroupConverter());

                    discount.TargetObject = JsonConvert.DeserializeObject<FilterCriteriaGroup>(dr["TargetObject"].ToString(), sets);
                }
                else
                    discount.TargetObject = null;

                return discount;
            }
            else
                return null;
        }

        /// <summary>
        /// Dispatches on isNew: true runs an INSERT, which needs an Id not yet in the table because
        /// Id is the primary key, and false runs an UPDATE matched on Id. The method returns true
        /// or throws. A failure is logged inside Insert or Update and logged again here before it
        /// reaches the caller.
        /// </summary>
        public bool Save(AdvancedDiscount Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes all fifteen columns, Id included, in one statement.
        /// </summary>
        private void Insert(AdvancedDiscount discount)
        {
            DbParameter[] parameter = new DbParameter[15];

            string sqlInsert =
                @"insert into advanceddiscount
                (
                    Id, Active, Description, IncludedTerminals, DiscountOrder, 
                    Cumulative, StartDate, EndDate, Target,
                    HasPreCompiledObject, PreCompiledObjectType, Object, AppliedTo, 
                    WeekDaysAvailability, TargetObject
                )
                values
                (
                    @p_id, @p_active, @p_description, @p_includedterminals, @p_order,
                    @p_cumulative, @p_startdate, @p_enddate, @p_target,
                    @p_hasprecompiledobject, @p_precompiledobjecttype, @p_object, @p_appliedTo, 
                    @p_weekDaysAvailability, @p_targetObject
                )";
            try
            {
                parameter[0] = this._currentDb.CreateParameter("@p_id", discount.Id);
                parameter[1] = this._currentDb.CreateParameter("@p_active", discount.Active);
                parameter[2] = this._currentDb.CreateParameter("@p_description", discount.Description);
                // Arrays and objects are stored as JSON text. A null IncludedTerminals is written
                // as the text "null", which is not a database null, and GetFromDataRow reads it
                // back as a null array.
                parameter[3] = this._currentDb.CreateParameter("@p_includedterminals", JsonConvert.SerializeObject(discount.IncludedTerminals));
                parameter[4] = this._currentDb.CreateParameter("@p_order", discount.Order);
                parameter[5] = this._currentDb.CreateParameter("@p_cumulative", discount.Cumulative);
                parameter[6] = this._currentDb.CreateParameter("@p_startdate", discount.StartDate);
                parameter[7] = this._currentDb.CreateParameter("@p_enddate", discount.EndDate);
                parameter[8] = this._currentDb.CreateParameter("@p_target", discount.Target);
                parameter[9] = this._currentDb.CreateParameter("@p_hasprecompiledobject", discount.HasPreCompiledObject);
                parameter[10] = this._currentDb.CreateParameter("@p_precompiledobjecttype", discount.PreCompiledObjectType);
                // Serialized with default settings, so the stored JSON holds no type name and
                // reading it back depends on PreCompiledObjectType.
                parameter[11] = this._currentDb.CreateParameter("@p_object", JsonConvert.SerializeObject(discount.Object));
                parameter[12] = this._currentDb.CreateParameter("@p_appliedTo", discount.AppliedTo);
                parameter[13] = this._currentDb.CreateParameter("@p_weekDaysAvailability", discount.WeekDaysAvailability);
                parameter[14] = this._currentDb.CreateParameter("@p_targetObject", JsonConvert.SerializeObject(discount.TargetObject));


                this._currentDb.ExecuteCommand(sqlInsert, parameter);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every column except Id of the row whose Id equals discount.Id; Id is used
        /// only in the WHERE clause.
        /// </summary>
        private void Update(AdvancedDiscount discount)
        {
            DbParameter[] parameter = new DbParameter[15];

            string sqlUpdate =
                @"update advanceddiscount
                  set
			        Active = @p_active, Description = @p_description, IncludedTerminals = @p_includedterminals, DiscountOrder = @p_order,
                    Cumulative = @p_cumulative, StartDate = @p_startdate, EndDate = @p_enddate, Target = @p_target,
                    HasPreCompiledObject = @p_hasprecompiledobject, PreCompiledObjectType = @p_precompiledobjecttype, Object = @p_object,
                    AppliedTo = @p_appliedTo, WeekDaysAvailability = @p_weekDaysAvailability, TargetObject = @p_targetObject
                  Where Id = @p_id ;";
            try
            {
                parameter[0] = this._currentDb.CreateParameter("@p_id", discount.Id);
                parameter[1] = this._currentDb.CreateParameter("@p_active", discount.Active);
                parameter[2] = this._currentDb.CreateParameter("@p_description", discount.Description);
                parameter[3] = this._currentDb.CreateParameter("@p_includedterminals", JsonConvert.SerializeObject(discount.IncludedTerminals));
                parameter[4] = this._currentDb.CreateParameter("@p_order", discount.Order);
                parameter[5] = this._currentDb.CreateParameter("@p_cumulative", discount.Cumulative);
                parameter[6] = this._currentDb.CreateParameter("@p_startdate", discount.StartDate);
                parameter[7] = this._currentDb.CreateParameter("@p_enddate", discount.EndDate);
                parameter[8] = this._currentDb.CreateParameter("@p_target", discount.Target);
                parameter[9] = this._currentDb.CreateParameter("@p_hasprecompiledobject", discount.HasPreCompiledObject);
                parameter[10] = this._currentDb.CreateParameter("@p_precompiledobjecttype", discount.PreCompiledObjectType);
                parameter[11] = this._currentDb.CreateParameter("@p_object", JsonConvert.SerializeObject(discount.Object));
                parameter[12] = this._currentDb.CreateParameter("@p_appliedTo", discount.AppliedTo);
                parameter[13] = this._currentDb.CreateParameter("@p_weekDaysAvailability", (int)discount.WeekDaysAvailability);
                parameter[14] = this._currentDb.CreateParameter("@p_targetObject", JsonConvert.SerializeObject(discount.TargetObject));


                this._currentDb.ExecuteCommand(sqlUpdate, parameter);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
