/*
 * Reads and writes rows of the ItemSerialNumberDetail table, which links a detail line to a serial
 * number and records a type and a document for each link. All SQL runs through the DbUniversal in
 * _currentDb. Reads share the column list from GetSelect and map each row with
 * GetItemSerialNumberDetail. Saving either inserts directly or replaces the links, by deleting
 * every row of the entity's document and then inserting the entity. Delete and GetAll log failures
 * and swallow them, while Get and Save log them and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class ItemSerialNumberDetailProvider : IEntityProvider<ItemSerialNumberDetail>
    {

        /// <summary>
        /// Wrapper that every command of this instance goes through. It is set once in a
        /// constructor and never replaced.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to the process-wide current database exposed by Db.
        /// </summary>
        public ItemSerialNumberDetailProvider(){
              _currentDb = Db.CurrentDatabase;
        }
        /// <summary>
        /// Lets a caller choose the DbUniversal that this instance's queries use.
        /// </summary>
        public ItemSerialNumberDetailProvider(DbUniversal context){
              _currentDb = context;
        }

        public bool Delete(ItemSerialNumberDetail Entity)
        {
            return (Delete(Entity.DocumentGuid));
        }
        /// <summary>
        /// Removes every row of the given document, not just one link. Errors are logged and
        /// reported as false, so true only means the command ran without an exception.
        /// </summary>
        public bool Delete(Guid documentGuid)
        {
            bool isExecute;
            try
            {
                string sqlText = "DELETE FROM ItemSerialNumberDetail WHERE DocumentGuid = @p_documentGuid";
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_documentGuid", documentGuid);
                _currentDb.ExecuteCommand(sqlText, parameters);
                isExecute = true;
            }
            catch (Exception err)
            {
                Log.Write(err);
                isExecute = false;
            }
            return isExecute;

          }

        public void Fill(ItemSerialNumberDetail Entity)
        {
        }

        public ItemSerialNumberDetail Get(string KeyId)
        {
            return null;
        }

        /// <summary>
        /// Looks up the single link for a detail and serial number pair and returns null when no
        /// row matches. The result never carries a DocumentGuid, because GetSelect does not read
        /// that column.
        /// </summary>
        public ItemSerialNumberDetail Get(Guid detailGuid, Guid serialNumberGuid)
        {
            DataRow dr;
            ItemSerialNumberDetail itemSerialNumberDetail;
            DbParameter[] parameters = new DbParameter[2];
            string sqlText = GetSelect() + " WHERE DetailGuid = @p_detailGuid AND SerialNumberGuid = @p_serialNumberGuid";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_detailGuid", detailGuid);
                parameters[1] = _currentDb.CreateParameter("@p_serialNumberGuid", serialNumberGuid);
                dr = _currentDb.GetDataRow(sqlText, parameters);
                if (dr != null)
                {
                    itemSerialNumberDetail = GetItemSerialNumberDetail(dr);
                    return itemSerialNumberDetail;
                }
                return null;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }
        /// <summary>
        /// On any error this logs and returns an empty list, so an empty result does not
        /// distinguish a failure from an empty table.
        /// </summary>
        public List<ItemSerialNumberDetail> GetAll()
        {
            List<ItemSerialNumberDetail> resultList;
            string sqlText;
            DataTable dt;
            DataRow dr;
            int n;
            ItemSerialNumberDetail itemSerialNumberDetail;

            try
            {
                resultList = new List<ItemSerialNumberDetail>();
                sqlText = GetSelect();
                dt = _currentDb.GetDataTable(sqlText);
                if (dt != null)
                {
                    for (n = 0; n < dt.Rows.Count; n++)
                    {
                        dr = dt.Rows[n];
                        itemSerialNumberDetail = GetItemSerialNumberDetail(dr);
                        resultList.Add(itemSerialNumberDetail);
                    }
                }
                return (resultList);
            }
            catch (Exception err)
            {
                Log.Write(err);
                return (new List<ItemSerialNumberDetail>());
            }

        }

        /// <summary>
        /// Stores the link whether or not it was stored before (delete, then insert).
        /// </summary>
        public bool Save(ItemSerialNumberDetail Entity)
        {
            return Save(Entity, false);
        }

        /// <summary>
        /// With isNew true only an insert runs; otherwise Update replaces the links by document.
        /// Errors are rethrown after logging, so this never returns false.
        /// </summary>
        public bool Save(ItemSerialNumberDetail Entity, bool isNew)
        {
            bool isSave;
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }
                isSave = true;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
            return isSave;
        }

        private void Insert(ItemSerialNumberDetail itemSerialNumberDetail)
        {
            DbParameter[] parameters = new DbParameter[4];
            string sqlText = @"INSERT INTO ItemSerialNumberDetail
		          (
		            DetailGuid, SerialNumberGuid, SerialNumberType, DocumentGuid
		          )
		          VALUES
		          (
                    @p_detailGuid, @p_serialNumberGuid, @p_serialNumberType, @p_documentGuid
		          );";
            parameters[0] = _currentDb.CreateParameter("@p_detailGuid", itemSerialNumberDetail.DetailGuid);
            parameters[1] = _currentDb.CreateParameter("@p_serialNumberGuid", itemSerialNumberDetail.SerialNumberGuid);
            parameters[2] = _currentDb.CreateParameter("@p_serialNumberType", itemSerialNumberDetail.SerialNumberType);
            parameters[3] = _currentDb.CreateParameter("@p_documentGuid", itemSerialNumberDetail.DocumentGuid);
            _currentDb.ExecuteCommand(sqlText, parameters);

        }

        private void Update(ItemSerialNumberDetail itemSerialNumberDetail)
        {
            // Delete(Entity) clears all rows sharing this DocumentGuid and swallows its own
            // errors, so the insert still runs after a failed delete.
            Delete(itemSerialNumberDetail);
            Insert(itemSerialNumberDetail);
        }

        private string GetSelect()
        {
            // DocumentGuid is omitted, so mapped entities keep that property's default value.
            return ("SELECT DetailGuid, SerialNumberGuid, SerialNumberType FROM ItemSerialNumberDetail");
        }
        private ItemSerialNumberDetail GetItemSerialNumberDetail(DataRow dr)
        {
            ItemSerialNumberDetail itemSerialNumberDetail = new ItemSerialNumberDetail();

            if (dr.IsNull("DetailGuid") == false)
            {
                // Going through ToString accepts the column as a Guid or as its text. Text that is
                // not a valid Guid throws FormatException.
                itemSerialNumberDetail.DetailGuid = new Guid(dr["DetailGuid"].ToString());
            }
            if (dr.IsNull("SerialNumberGuid") == false)
            {
                itemSerialNumberDetail.SerialNumberGuid = new Guid(dr["SerialNumberGuid"].ToString());
            }
            if (dr.IsNull("SerialNumberType") == false)
            {
                // Null columns leave the entity's defaults in place. Non-numeric text throws here,
                // which Get rethrows and GetAll turns into an empty list.
                itemSerialNumberDetail.SerialNumberType = Convert.ToInt32(dr["SerialNumberType"].ToString());
            }

            return itemSerialNumberDetail;
        }
    }
}
