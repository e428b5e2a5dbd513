/*
 * Business object for cancellation reasons. The CRUD methods and DbSelectAll forward to static Db
 * calls. VerifyDocumentsDeleted counts the DocumentsBodysDeleted rows that reference a reason, to
 * tell whether that reason is still in use. GetReasonCancellationDescription reads the cached
 * GlobalVars.GlobalListReasonsCancellation instead of the database, so it only sees reasons
 * already loaded into that list. GetInstance lazily creates one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class ReasonsCancellationBO
    {
        #region "Members"

        private static ReasonsCancellationBO _instance;

        private ReasonsCancellationBE _reasonsCancellation;

        #endregion
        #region "Constructors"

        public ReasonsCancellationBO()
        {

        }

        public ReasonsCancellationBO(ReasonsCancellationBE reasonsCancellation)
        {
            _reasonsCancellation = reasonsCancellation;
        }
        public static ReasonsCancellationBO GetInstance()
        {
            if (ReasonsCancellationBO._instance == null)
            {
                ReasonsCancellationBO._instance = new ReasonsCancellationBO();
            }
            return ReasonsCancellationBO._instance;
        }
        #endregion
        #region "Properties"

        public ReasonsCancellationBE ReasonsCancellation
        {
            get
            {
                return _reasonsCancellation;
            }
            set
            {
                _reasonsCancellation = value;
            }
        }

        public int DbInsert(ReasonsCancellationBE reasonsCancellation)
        {
            return Db.ReasonsCancellationInsert(reasonsCancellation);
        }

        public int DbUpdate(ReasonsCancellationBE reasonsCancellation)
        {
            return Db.ReasonsCancellationUpdate(reasonsCancellation);
        }

        public int DbDelete(ReasonsCancellationBE reasonsCancellation)
        {
            return Db.ReasonsCancellationDelete(reasonsCancellation);
        }

        public ReasonsCancellationBE DbSelect(int reasonsCancellationId)
        {
            return Db.ReasonsCancellationSelect(reasonsCancellationId);
        }

        public List<ReasonsCancellationBE> DbSelectAll()
        {
            return Db.ReasonsCancellationSelectAll();
        }

        #endregion
        #region Metodos

        /// <summary>
        /// Returns true only when no deleted-document row references the reason, or when no count
        /// row comes back. For example, a count of 3 gives false and a count of 0 gives true.
        /// </summary>
        public bool VerifyDocumentsDeleted(int idReasonsCancellation)
        {
            try
            {
                // The id is an int, so formatting it straight into the SQL needs no quoting.
                string sqlSelect = string.Format("SELECT COUNT(Id) FROM DocumentsBodysDeleted WHERE ReasonsCancellation = {0};", idReasonsCancellation);
                System.Data.DataRow drCountResults = Db.CurrentDatabase.GetDataRow(sqlSelect);
                if (drCountResults != null)
                {
                    if (Convert.ToInt32(drCountResults[0].ToString()) > 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed check is logged and returns false, the same answer as a reason that is
                // still referenced.
                Utils.Log.Write(ex);
                return false;
            }
        }
        public string GetReasonCancellationDescription(int reasonId)
        {
            // Zero and negative ids skip the lookup and fall through to the empty string.
            if (reasonId > 0)
            {
                Entities.ReasonsCancellationBE rcFiltered;
                // SingleOrDefault throws if the cached list holds two reasons with the same Id,
                // and it also throws if the list is null. Neither exception is caught here.
                rcFiltered = Utils.GlobalVars.GlobalListReasonsCancellation.SingleOrDefault(o => o.Id == reasonId);
                if (rcFiltered != null)
                {
                    return rcFiltered.Description;
                }
            }
            // Unknown and non-positive ids return an empty string rather than null.
            return "";
        }
        #endregion
    }
}
