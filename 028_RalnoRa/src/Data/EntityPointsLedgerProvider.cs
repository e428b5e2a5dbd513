/*
 * Stores loyalty points per document in the EntityPointsLedger table and reads balances back from
 * it. Each document owns the rows keyed by its Guid text. Both Save overloads delete those rows
 * and insert a fresh one inside a transaction on the shared DbUniversal, Update rewrites them in
 * place, and SetVoid flags them. Voided rows stay in the table, but both readers filter on
 * IsDocumentVoid = 0, so voiding removes a document's points from every total. Discount documents
 * are written with negated points, so a per-entity SUM nets points earned against points spent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using System.Data.Common;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class EntityPointsLedgerProvider
    {
        /// <summary>
        /// Uses the shared Db.CurrentDatabase, while the other constructor takes an explicit
        /// DbUniversal. Every method of an instance runs on the one context chosen here.
        /// </summary>
        public EntityPointsLedgerProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public EntityPointsLedgerProvider(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }

        private DbUniversal _currentDb;

        /// <summary>
        /// Replaces the ledger row for a sales-type document. The delete always runs, but the
        /// insert runs only when Points is above zero, so a document whose points drop to 0 or
        /// below is left with no row and adds nothing to any balance. Delete and insert share one
        /// transaction, so readers never see the old row gone without the new one. On any error the
        /// transaction is rolled back and the exception is thrown again.
        /// </summary>
        public void Save(ItemTransactionDocument itemTransaction)
        {
            try
            {
                DbParameter[] deleteParams = new DbParameter[1];
                DbParameter[] insertParams = new DbParameter[5];
                string queryDelete = "DELETE FROM EntityPointsLedger WHERE DocGuid = @p_docGuid";
                string queryInsert = "INSERT INTO EntityPointsLedger (DocGuid, Points, CheckingAccountFlow, EntityKeyId, IsDocumentVoid) VALUES (@p_docGuid, @p_points, @p_chkAccountFlow, @p_entityKeyId, @p_isDocVoid)";

                // mandatory parameters
                deleteParams[0] = _currentDb.CreateParameter("@p_docGuid", itemTransaction.Guid.ToString());
                // The Guid is passed as its string form, and every query here matches DocGuid
                // against that text.
                insertParams[0] = _currentDb.CreateParameter("@p_docGuid", itemTransaction.Guid.ToString());
                insertParams[1] = _currentDb.CreateParameter("@p_points", itemTransaction.Points);
                insertParams[2] = _currentDb.CreateParameter("@p_chkAccountFlow", itemTransaction.CheckingAccountFlow);
                insertParams[3] = _currentDb.CreateParameter("@p_entityKeyId", itemTransaction.EntityId);
                // Deleted is written as IsDocumentVoid, so a document saved while deleted gets a
                // row that the balance queries skip.
                insertParams[4] = _currentDb.CreateParameter("@p_isDocVoid", itemTransaction.Deleted);

                _currentDb.StartTransaction();

                _currentDb.ExecuteCommand(queryDelete, deleteParams);

                if (itemTransaction.Points > 0)
                {
                    _currentDb.ExecuteCommand(queryInsert, insertParams);
                }

                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                throw ex;
            }
        }

        /// <summary>
        /// Marks every ledger row of the document as void without deleting it, and both balance
        /// queries then ignore those rows. It runs without a transaction, and a Guid with no rows
        /// updates nothing.
        /// </summary>
        public void SetVoid(Guid doGuid)
        {
            DbParameter[] updateParams = new DbParameter[2];
            string queryUpdate = "UPDATE EntityPointsLedger SET IsDocumentVoid = @p_isDocVoid WHERE DocGuid = @p_docGuid; ";

            // mandatory parameters
            updateParams[0] = _currentDb.CreateParameter("@p_docGuid", doGuid.ToString());
            updateParams[1] = _currentDb.CreateParameter("@p_isDocVoid", 1);

            _currentDb.ExecuteCommand(queryUpdate, updateParams);
        }

        /// <summary>
        /// Discount documents are stored with the sign flipped, so they reduce the balance: a
        /// PointsMovement of 50 is stored as -50. This runs in one transaction, and a row is
        /// inserted even when the value is zero.
        /// </summary>
        public void Save(PointsDiscountDocument document)
        {
            decimal points = document.PointsMovement * -1;
            DbParameter[] deleteParams = new DbParameter[1];
            DbParameter[] insertParams = new DbParameter[5];
            string queryDelete = "DELETE FROM EntityPointsLedger WHERE DocGuid = @p_docGuid";
            string queryInsert = "INSERT INTO EntityPointsLedger (DocGuid, Points, CheckingAccountFlow, EntityKeyId, IsDocumentVoid) VALUES (@p_docGuid, @p_points, @p_chkAccountFlow, @p_entityKeyId, @p_isDocVoid)";

            // mandatory parameters
            deleteParams[0] = _currentDb.CreateParameter("@p_docGuid", document.Guid.ToString());
            insertParams[0] = _currentDb.CreateParameter("@p_docGuid", document.Guid.ToString());
            insertParams[1] = _currentDb.CreateParameter("@p_points", points);
            insertParams[2] = _currentDb.CreateParameter("@p_chkAccountFlow", 0);
            insertParams[3] = _currentDb.CreateParameter("@p_entityKeyId", document.EntityId);
            insertParams[4] = _currentDb.CreateParameter("@p_isDocVoid", document.Deleted);

            _currentDb.StartTransaction();
            try
            {
                _currentDb.ExecuteCommand(queryDelete, deleteParams);
                _currentDb.ExecuteCommand(queryInsert, insertParams);
                _currentDb.CommitTransaction();
            }
            catch (Exception)
            {
                _currentDb.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Rewrites the existing row for the document with the same negated points and fields as
        /// Save(PointsDiscountDocument). UPDATE only touches rows that exist, so a document that
        /// was never saved through Save gets no row here.
        /// </summary>
        public void Update(PointsDiscountDocument document)
        {
            decimal points = document.PointsMovement * -1;
            DbParameter[] updateParams = new DbParameter[5];
            string queryUpdate = "UPDATE EntityPointsLedger SET Points = @p_points, CheckingAccountFlow = @p_chkAccountFlow, EntityKeyId = @p_entityKeyId, IsDocumentVoid = @p_isDocVoid WHERE DocGuid = @p_docGuid; ";

            // mandatory parameters
            updateParams[0] = _currentDb.CreateParameter("@p_docGuid", document.Guid.ToString());
            updateParams[1] = _currentDb.CreateParameter("@p_points", points);
            updateParams[2] = _currentDb.CreateParameter("@p_chkAccountFlow", 0);
            updateParams[3] = _currentDb.CreateParameter("@p_entityKeyId", document.EntityId);
            updateParams[4] = _currentDb.CreateParameter("@p_isDocVoid", document.Deleted);

            _currentDb.ExecuteCommand(queryUpdate, updateParams);
        }

        /// <summary>
        /// Returns the non-void points total of each entity, keyed by EntityKeyId text. GROUP BY
        /// yields one row per key, and rows with an empty key are skipped. A null table gives an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, decimal> GetPointsByEntity()
        {
            Dictionary<string, decimal> retn = new Dictionary<string, decimal>();
            string query = "SELECT EntityKeyId, SUM(Points) as TotalPoints FROM entitypointsledger WHERE IsDocumentVoid = 0 GROUP BY EntityKeyId ";

            DataTable result = _currentDb.GetDataTable(query);

            if (result != null)
            {
                string tempKeyId = string.Empty;
                decimal tempTotal = 0;

                foreach (DataRow dr in result.Rows)
                {

                    if (!dr.IsNull("EntityKeyId"))
                    {
                        tempKeyId = dr["EntityKeyId"].ToString();
                    }

                    if (!dr.IsNull("TotalPoints"))
                    {
                        tempTotal = RalnoRa.Utils.StringUtils.StringToDecimal(dr["TotalPoints"].ToString());
                    }

                    if (!string.IsNullOrEmpty(tempKeyId))
                        retn.Add(tempKeyId, tempTotal);

                }
            }

            return retn;
        }

        /// <summary>
        /// The overloads without a date use GlobalVars.GlobalXConfigBE.SessionDate, and all four
        /// end in GetEntityPoints(string, DateTime).
        /// </summary>
        public decimal GetEntityPoints(Entity entity)
        {
            return GetEntityPoints(entity.KeyId, GlobalVars.GlobalXConfigBE.SessionDate);
        }

        public decimal GetEntityPoints(string entityKeyId)
        {
            return GetEntityPoints(entityKeyId, GlobalVars.GlobalXConfigBE.SessionDate);
        }

        public decimal GetEntityPoints(Entity entity, DateTime sessionDate)
        {
            return GetEntityPoints(entity.KeyId, sessionDate);
        }

        /// <summary>
        /// Sums the non-void points of one entity for documents created on or before sessionDate,
        /// comparing only the date part of CreationDate. ifnull turns an empty sum into 0, so an
        /// entity with no rows gets 0 rather than null. If the row is missing or TotalPoints fails
        /// to parse, TryParse leaves retn at 0. Example: rows of 120 and -50 from a discount give
        /// 70.
        /// </summary>
        public decimal GetEntityPoints(string entityKeyId, DateTime sessionDate)
        {
            decimal retn = 0;

            DbParameter[] queryParameters = new DbParameter[2];

            string query = @"
				select
					ifnull(sum(ld.points),0) as TotalPoints
					from EntityPointsLedger ld
					left join DocumentsHeaders dh on
						ld.docguid = dh.Guid
					where
						IsDocumentVoid = 0 and 
						ld.EntityKeyId = @p_entityKeyId and
						Date(dh.CreationDate) <= @p_sessionDate;
			";

            queryParameters[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
            queryParameters[1] = _currentDb.CreateParameter("@p_sessionDate", sessionDate);

            DataRow result = _currentDb.GetDataRow(query, queryParameters);

            if (result != null && !result.IsNull("TotalPoints"))
            {
                decimal.TryParse(result["TotalPoints"].ToString(), out retn);
            }

            return retn;
        }
    }
}
