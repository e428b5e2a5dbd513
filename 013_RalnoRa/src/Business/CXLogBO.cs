/*
 * Passes CXLogBE entities straight to the Db insert, update, delete and select calls and returns
 * their results unchanged; the entity stored by the second constructor is not read by any of these
 * methods.
 */
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class CXLogBO
    {       
        private CXLogBE _cra;

        public CXLogBO()
        {
        }

        public CXLogBO(CXLogBE cra)
        {
            _cra = cra;
        }


        #region DATABASE FUNCTIONS

        public int DbInsert(CXLogBE cra)
        {
            return Db.CXLogInsert(cra);
        }

        public int DbUpdate(CXLogBE cra)
        {
            return Db.CXLogUpdate(cra);
        }

        public int DbDelete(CXLogBE cra)
        {
            return Db.CXLogDelete(cra);
        }

        public CXLogBE DbSelect(int craId)
        {
            return Db.CXLogSelect(craId);
        }

        #endregion

    }
}
