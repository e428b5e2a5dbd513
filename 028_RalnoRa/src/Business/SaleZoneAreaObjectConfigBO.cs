/*
 * Reads and writes sale-zone object configuration rows, each holding twenty printer flags and two
 * printer ids under an Id. Single-row insert, update, delete and select are handed straight to the
 * Db layer. The full list and the row-creation helper build their own SQL and run it on
 * Db.CurrentDatabase. TouchTableConfig creates a row holding only the given Id when none exists.
 * Both of these log database errors and do not pass them on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class SaleZoneAreaObjectConfigBO
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; it stays null until the first call.
        /// </summary>
        private static SaleZoneAreaObjectConfigBO _instance = null;

        /// <summary>
        /// The constructor is public, so code may also create its own instances besides the shared
        /// one.
        /// </summary>
        public SaleZoneAreaObjectConfigBO()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static SaleZoneAreaObjectConfigBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SaleZoneAreaObjectConfigBO();
            }
            return _instance;
        }

        /// <summary>
        /// The four single-row methods pass the entity or id to the matching Db method and return
        /// its result unchanged.
        /// </summary>
        public int DbInsert(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            return Db.SaleZoneAreaObjectConfigInsert(saleZoneAreaObject);
        }

        public int DbUpdate(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            return Db.SaleZoneAreaObjectConfigUpdate(saleZoneAreaObject);
        }

        public int DbDelete(SaleZoneAreaObjectConfigBE saleZoneAreaObject)
        {
            return Db.SaleZoneAreaObjectConfigDelete(saleZoneAreaObject);
        }

        public SaleZoneAreaObjectConfigBE DbSelect(int saleZoneAreaObjectId)
        {
            return Db.SaleZoneAreaObjectConfigSelect(saleZoneAreaObjectId);
        }

        public List<SaleZoneAreaObjectConfigBE> DbSelectAll()
        {
            List<SaleZoneAreaObjectConfigBE> saleZoneAreaObjectConfigs = new List<SaleZoneAreaObjectConfigBE>();
            SaleZoneAreaObjectConfigBE zoneConfig = null;
            try
            {
                var query =
                    "select * from xconfigsalezonesareaobjectsconfig";
                // If the query yields no table, the loop is skipped and an empty list comes back.
                DataTable dtZoneConfigs = Db.CurrentDatabase.GetDataTable(query);
                if (dtZoneConfigs != null)
                {
                    for (int i = 0; i < dtZoneConfigs.Rows.Count; i++)
                    {
                        zoneConfig = new SaleZoneAreaObjectConfigBE();


                        // Id and the two printer ids are parsed from their text form. A null cell
                        // gives empty text, so Convert.ToInt32 throws, and the catch below then
                        // discards every row already read.
                        zoneConfig.Id = Convert.ToInt32(dtZoneConfigs.Rows[i]["id"].ToString());
                        
                        // Each printer flag column is read through DbUtil.GetBoolean into the
                        // property with the same number.
                        zoneConfig.XPrinter1 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter1"]);
                        zoneConfig.XPrinter2 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter2"]);
                        zoneConfig.XPrinter3 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter3"]);
                        zoneConfig.XPrinter4 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter4"]);
                        zoneConfig.XPrinter5 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter5"]);
                        zoneConfig.XPrinter6 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter6"]);
                        zoneConfig.XPrinter7 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter7"]);
                        zoneConfig.XPrinter8 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter8"]);
                        zoneConfig.XPrinter9 =DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter9"]);
                        zoneConfig.XPrinter10 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter10"]);
                        zoneConfig.XPrinter11 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter11"]);
                        zoneConfig.XPrinter12 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter12"]);
                        zoneConfig.XPrinter13 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter13"]);
                        zoneConfig.XPrinter14 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter14"]);
                        zoneConfig.XPrinter15 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter15"]);
                        zoneConfig.XPrinter16 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter16"]);
                        zoneConfig.XPrinter17 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter17"]);
                        zoneConfig.XPrinter18 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter18"]);
                        zoneConfig.XPrinter19 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter19"]);
                        zoneConfig.XPrinter20 = DbUtil.GetBoolean(dtZoneConfigs.Rows[i]["XPrinter20"]);


                        zoneConfig.SContaPrinterId = Convert.ToInt32(dtZoneConfigs.Rows[i]["ScontaPrinterId"].ToString());
                        zoneConfig.FContaPrinterId = Convert.ToInt32(dtZoneConfigs.Rows[i]["FcontaPrinterId"].ToString());
                        
                        saleZoneAreaObjectConfigs.Add(zoneConfig);
                    }
                }
                return saleZoneAreaObjectConfigs;
            }
            catch (Exception e)
            {
                Log.Write(e);
                // On any failure the caller gets a fresh empty list rather than a partial one, and
                // the error goes only to the log.
                return new List<SaleZoneAreaObjectConfigBE>();
            }
        }

        public void TouchTableConfig(int table)
        {
            // Insert Ignore para o Mysql e Insert or Ignore para o Sqlite
            string insertCommand = "";
            // DbType 2 selects the SQLite syntax, and any other value gets the MySQL syntax. Both
            // forms skip the row instead of failing when it would break a key or unique rule.
            if (IniFile.DbType == 2)
                insertCommand = "insert or ignore into XConfigSaleZonesAreaObjectsConfig (Id) values (<<ID>>);";
            else
                insertCommand = "insert ignore into XConfigSaleZonesAreaObjectsConfig (Id) values (<<ID>>);";

            // The placeholder is replaced with the number's text, so table 7 gives "... (Id)
            // values (7);".
            insertCommand = insertCommand.Replace("<<ID>>", table.ToString());
            try
            {
                // Only Id is supplied, so the other columns take whatever the table defines for
                // them. A failure is logged and is not reported to the caller.
                Db.CurrentDatabase.ExecuteCommand(insertCommand);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

    }
}
