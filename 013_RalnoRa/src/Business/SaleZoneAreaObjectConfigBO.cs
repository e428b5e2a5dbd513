/*
 * Manages the per-table configuration rows in xconfigsalezonesareaobjectsconfig. Insert, update,
 * delete and single select forward to Db. DbSelectAll instead reads the table directly, mapping
 * twenty XPrinter flags and two optional printer ids into SaleZoneAreaObjectConfigBE objects.
 * TouchTableConfig makes sure a row exists for a given table id and leaves any existing row
 * unchanged. Errors in the direct SQL paths are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Data;

namespace RalnoRa.Business
{
    public class SaleZoneAreaObjectConfigBO
    {
        #region Local Variables
        /// <summary>
        /// Shared instance handed out by GetInstance; it stays null until the first call.
        /// </summary>
        static SaleZoneAreaObjectConfigBO _instance;
        #endregion

        #region Static Methods
        public static SaleZoneAreaObjectConfigBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SaleZoneAreaObjectConfigBO();
            }

            return _instance;
        }
        #endregion

        #region Constructors
        public SaleZoneAreaObjectConfigBO()
        {
        }
        #endregion
        //Faz o insert do objeto na BD
        public int DbInsert(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            // These CRUD methods take no connection parameter, so they run on whatever connection
            // Db chooses.
            return Db.SaleZoneAreaObjectConfigInsert(saleZoneAreaObject);
        }

        //Faz o update do objeto na BD
        public int DbUpdate(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            return Db.SaleZoneAreaObjectConfigUpdate(saleZoneAreaObject);
        }

        //Faz o delete do objeto na BD
        public int DbDelete(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            return Db.SaleZoneAreaObjectConfigDelete(saleZoneAreaObject);
        }

        //Faz o select de um objeto na BD
        public SaleZoneAreaObjectConfigBE DbSelect(int saleZoneAreaObjectId)
        {
            return Db.SaleZoneAreaObjectConfigSelect(saleZoneAreaObjectId);
        }

        //Faz o select de multiplos objetos na BD
        public List<SaleZoneAreaObjectConfigBE> DbSelectAll()
        {
            // Rows are read straight from the table rather than through Db; a null DataTable gives
            // an empty list.
            List<SaleZoneAreaObjectConfigBE> list = new List<SaleZoneAreaObjectConfigBE>();
            SaleZoneAreaObjectConfigBE entity = null;

            try
            {
                DataTable dt = Db.CurrentDatabase.GetDataTable("select * from xconfigsalezonesareaobjectsconfig");
                if (dt != null)
                {
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        entity = new SaleZoneAreaObjectConfigBE();
                        // Id goes through ToString and Convert.ToInt32, so a NULL id becomes an
                        // empty string and throws. Any throw discards all rows read so far, and
                        // the catch returns an empty list.
                        entity.Id = Convert.ToInt32(dt.Rows[i]["id"].ToString());
                        // XPrinter1 through XPrinter20 map one-to-one to columns of the same
                        // names; their conversion is left to DbUtil.GetBoolean.
                        entity.XPrinter1 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter1"]);
                        entity.XPrinter2 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter2"]);
                        entity.XPrinter3 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter3"]);
                        entity.XPrinter4 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter4"]);
                        entity.XPrinter5 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter5"]);
                        entity.XPrinter6 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter6"]);
                        entity.XPrinter7 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter7"]);
                        entity.XPrinter8 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter8"]);
                        entity.XPrinter9 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter9"]);
                        entity.XPrinter10 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter10"]);
                        entity.XPrinter11 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter11"]);
                        entity.XPrinter12 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter12"]);
                        entity.XPrinter13 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter13"]);
                        entity.XPrinter14 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter14"]);
                        entity.XPrinter15 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter15"]);
                        entity.XPrinter16 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter16"]);
                        entity.XPrinter17 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter17"]);
                        entity.XPrinter18 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter18"]);
                        entity.XPrinter19 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter19"]);
                        entity.XPrinter20 = DbUtil.GetBoolean(dt.Rows[i]["XPrinter20"]);
                        // The column name's case differs from the property name. A DataRow lookup
                        // falls back to a case-insensitive match. A NULL value is skipped, leaving
                        // the entity's default in place.
                        if (!dt.Rows[i].IsNull("ScontaPrinterId"))
                            entity.SContaPrinterId = Convert.ToInt32(dt.Rows[i]["ScontaPrinterId"].ToString());
                        // Same NULL guard as for SContaPrinterId: Convert.ToInt32 on DBNull's
                        // empty string would throw and lose the whole list.
                        if (!dt.Rows[i].IsNull("FcontaPrinterId"))
                            entity.FContaPrinterId = Convert.ToInt32(dt.Rows[i]["FcontaPrinterId"].ToString());
                        list.Add(entity);
                    }
                }
                return list;
            }
            catch (Exception x)
            {
                // The error is only logged; callers cannot tell a failed read from an empty table.
                Log.Write(x);
                return new List<SaleZoneAreaObjectConfigBE>();
            }

        }

        //Insert de um objeto SaleZoneAreaObjectConfigBE na BD, caso o objeto ja exista não faz nada.
        public void TouchTableConfig(int table)
        {
            String sql = "";

            // SQLite uses INSERT OR IGNORE and other database types use INSERT IGNORE. In both
            // cases an existing row with that Id is left untouched, so the call can safely be
            // repeated.
            if (IniFile.DbType == DatabaseType.SQLite)
            {
                sql = "insert or ignore into XConfigSaleZonesAreaObjectsConfig (Id) values (<<ID>>);";
            }
            else
            {
                sql = "insert ignore into XConfigSaleZonesAreaObjectsConfig (Id) values (<<ID>>);";
            }

            // Example: table 7 on SQLite gives "insert or ignore into
            // XConfigSaleZonesAreaObjectsConfig (Id) values (7);". Only Id is written, and the
            // other columns take their database defaults.
            sql = sql.Replace("<<ID>>", table.ToString());

            try
            {
                Db.CurrentDatabase.ExecuteCommand(sql);
            }
            catch (Exception x)
            {
                // Failures are logged and swallowed, so the caller gets no signal that the row may
                // still be missing.
                Log.Write(x);
            }
        }
    }
}
