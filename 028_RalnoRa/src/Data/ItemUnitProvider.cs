using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using System.Data.Common;
using System.ComponentModel;
using MySql.Data.MySqlClient;
using Npgsql;

using System.Transactions;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class ItemUnitProvider : IEntityProvider<ItemUnitBE>
    {
        DbUniversal _currentDb;
		public ItemUnitProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

        public ItemUnitProvider(DbUniversal context)
		{
			_currentDb = context;
		}

        public ItemUnitBE Get(string keyId)
        {
            throw new NotImplementedException();
        }

        public ItemUnitBE Get(int id)
        {
            string sql;
            DataRow dr;
            ItemUnitBE Entity;

            sql = "SELECT \tId, " +
                        "\tDescription, " +
                        "\tShortName, " +
                        "\tUseFormula, " +
                        "\tFormula, " +
                        "\tMeasure1Description, Measure2Description, Measure3Description " +
                    " FROM XConfigItemsUnits " +
                    "   Where Id = @p_Id";
            DbParameter[] parameters = new DbParameter[1];


            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", id);

                dr = _currentDb.GetDataRow(sql, parameters);

                if (dr != null)
                {
                    Entity = GetFromDataRow(dr);
                    return Entity;
                }
                else
                    return null;

            }
            catch (Exception e)
            {
                Log.Write(e);
                return new ItemUnitBE();
            }
        }

        public List<ItemUnitBE> GetAll()
        {
            List<ItemUnitBE> entities = new List<ItemUnitBE>();
            DataTable table = _currentDb.GetDataTable("SELECT \tId, " +
                                                            "\tDescription, " +
                                                            "\tShortName, " +
                                                            "\tUseFormula, " +
                                                            "\tFormula, " +
                                                            "\tMeasure1Description, Measure2Description, Measure3Description " +
                                                        " FROM XConfigItemsUnits " +
                                                        "  ORDER BY Id;");
            ItemUnitBE entity = new ItemUnitBE();

            for (int x = 0; x < table.Rows.Count; x++)
            {
                entity = GetFromDataRow(table.Rows[x]);
                if (entity != null)
                    entities.Add(entity);
            }
            return entities;
        }

        private ItemUnitBE GetFromDataRow(DataRow dr)
        {
            ItemUnitBE entity;

            try
            {
                entity = new ItemUnitBE();
                entity.Id = Convert.ToInt32(dr["Id"].ToString());
                entity.Description = dr["Description"].ToString();
                entity.ShortName = dr["ShortName"].ToString();
                if (!dr.IsNull("UseFormula"))
                    entity.UseFormula = Convert.ToBoolean(dr["UseFormula"]);
                if (!dr.IsNull("Formula"))
                    entity.Formula = dr["Formula"].ToString();
                if (!dr.IsNull("Measure1Description"))
                    entity.Measures.Measure1Description = dr["Measure1Description"].ToString();
                if (!dr.IsNull("Measure2Description"))
                    entity.Measures.Measure2Description = dr["Measure2Description"].ToString();
                if (!dr.IsNull("Measure3Description"))
                    entity.Measures.Measure3Description = dr["Measure3Description"].ToString();

                return entity;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        public bool Delete(ItemUnitBE Entity)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = "delete from xconfigitemsunits\r\n" +
		                "          Where Id = @p_Id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", Entity.Id);
                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        public bool Delete(int id)
        {
            DbParameter[] paramColl = new DbParameter[1];
            string sql = "DELETE from xconfigitemsunits WHERE Id = @p_id;";
            
            try
            {
              paramColl[0] = _currentDb.CreateParameter("@p_id", id);
              _currentDb.ExecuteCommand(sql, paramColl);
              return true;
            }
            catch (Exception e)
            {
              Log.Write(e);
              return false;
            }
        }

        public bool Save(ItemUnitBE Entity, bool isNew)
        {
            string sql;
            DbParameter[] parameters;

            try
            {

                if (isNew)
                    sql = "insert into xconfigitemsunits\r\n" +
		                    "                    (\r\n" +
			            "\t\t\t\t\t\t\tId, Description, ShortName, UseFormula, Formula, Measure1Description, Measure2Description, Measure3Description\r\n" +
		                    "                    )\r\n" +
		                    "                    values\r\n" +
		                    "                    (\r\n" +
			            "\t\t\t\t\t\t\t@p_id, @p_Description, @p_ShortName, @p_useFormula, @p_formula, @p_measure1Description, @p_measure2Description, @p_measure3Description\r\n" +
		                    "                    )";
                else
                    sql = "update xconfigitemsunits\r\n" +
		                    "                    set\r\n" +
                            "\t\t\t\t\t\t\t\tDescription = @p_Description,\r\n" +
                            "\t\t\t\t\t\t\t\tShortName = @p_ShortName,\r\n" +
                            "\t\t\t\t\t\t\t\tUseFormula = @p_useFormula,\r\n" +
    	                    "\t\t\t\t\t\t\t\tFormula = @p_formula,\r\n" +
    	                    "\t\t\t\t\t\t\t\tMeasure1Description = @p_measure1Description,\r\n" +
    	                    "\t\t\t\t\t\t\t\tMeasure2Description = @p_measure2Description,\r\n" +
    	                    "\t\t\t\t\t\t\t\tMeasure3Description = @p_measure3Description\r\n" +
		                    "                    Where Id = @p_Id;";

                parameters = new DbParameter[8];
                parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                parameters[2] = _currentDb.CreateParameter("@p_ShortName", Entity.ShortName);
                parameters[3] = _currentDb.CreateParameter("@p_useFormula", Entity.UseFormula);
                parameters[4] = _currentDb.CreateParameter("@p_formula", Entity.Formula);
                parameters[5] = _currentDb.CreateParameter("@p_measure1Description", Entity.Measures.Measure1Description);
                parameters[6] = _currentDb.CreateParameter("@p_measure2Description", Entity.Measures.Measure2Description);
                parameters[7] = _currentDb.CreateParameter("@p_measure3Description", Entity.Measures.Measure3Description);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        public void Fill(ItemUnitBE Entity)
        {
            throw new NotImplementedException();
        }

        public int GetNextFreeItemUnitId()
        {
            DataRow dr;
            int id;

            try
            {
                dr = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From xconfigitemsunits");
                Int32.TryParse(dr[0].ToString(), out id);

                return id;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
