/*
 * Business layer for cancellation reasons. Record operations and the full list are forwarded to
 * the data layer. A deletion check counts deleted document lines that cite a reason, and
 * descriptions are looked up in the cached global list instead of the database.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Business
{
    public class ReasonsCancellationBO
    {
        static ReasonsCancellationBO _instance;

        ReasonsCancellationBE _reasonsCancellation; 			

        public static ReasonsCancellationBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ReasonsCancellationBO();
            }
            return _instance;
        } 
		
        //Constructors
        public ReasonsCancellationBO()
        {
        }
        public ReasonsCancellationBO(ReasonsCancellationBE reasonsCancellation)
        {
            _reasonsCancellation = reasonsCancellation; 
        }

        //Business logic methods
        public ReasonsCancellationBE ReasonsCancellation
        {
            get { return _reasonsCancellation; }
            set { _reasonsCancellation = value; }
        }

        //Database functions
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

        public bool VerifyDocumentsDeleted(int idReasonsCancellation)
        {
            try
            {
                // The id is an int formatted into the count query; the first column of the result
                // row is the number of DocumentsBodysDeleted rows that use that reason.
                string strVerify = string.Format("SELECT COUNT(Id) FROM DocumentsBodysDeleted WHERE ReasonsCancellation = {0};", 
                                                           idReasonsCancellation);

                System.Data.DataRow row = Db.CurrentDatabase.GetDataRow(strVerify);

                if (row != null)
                {
                    // The return value means the reason may be deleted. For example, reason 4
                    // cited by two rows gives 2 and returns false, while no rows returns true. A
                    // null row is also treated as no use.
                    if (Convert.ToInt32(row[0].ToString()) > 0)
                        return false;
                    else
                        return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // On any error the reason is treated as still in use.
                return false;
            }
        }

        public string GetReasonCancellationDescription(int reasonId)
        {
            // Ids of zero or below skip the lookup and return an empty description, as does an id
            // that is not in the cached list.
            if (reasonId > 0)
            {

                // SingleOrDefault throws if two cached entries share the same id.
                ReasonsCancellationBE reason = GlobalVars.GlobalListReasonsCancellation.SingleOrDefault(o => o.Id == reasonId);
                if (reason != null) return reason.Description;
            }

            return "";
        }


    }
}
