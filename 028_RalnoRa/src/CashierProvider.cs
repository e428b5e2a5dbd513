/*
 * Sums the cash movements of type 1 for one terminal and document number. The query runs against
 * the global current database, or against a context passed to the constructor.
 */
using System;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa
{
  public partial class CashierProvider : IEntityProvider<CashRegAddBE>
  {
    private DbUniversal _currentDb;

    public CashierProvider()
    {
      _currentDb = Db.CurrentDatabase;
    }

    public CashierProvider(DbUniversal context)
    {
      _currentDb = context;
    }

    public double GetCurrentOpeningValue(int terminal, int ndoc)
    {
      DbParameter[] parameters = new DbParameter[2];
      double retVal = 0;

      string sql = "select SUM(CXMovValue) + 0.000000 from CXMov where CXMovNDOCCX=@p_ndoc and CXMovTerminal=@p_terminal and CXMovTypeID=1;";

      try
      {
        parameters[0] = _currentDb.CreateParameter("@p_ndoc", ndoc);
        parameters[1] = _currentDb.CreateParameter("@p_terminal", terminal);
        retVal = Convert.ToDouble(_currentDb.ExecuteScalarCommand(sql,parameters));
      }
      catch (Exception ex)
      {
        Log.Write(ex);
      }

      // Any exception while binding parameters, running the query or converting the result is
      // logged, and the result stays 0.
      return retVal;
    }

  }
}
