using System.Collections.Generic;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil
{
    public class FiscalTaxesBrazilBO
    {
        static FiscalTaxesBrazilBO _instance=null;

        /// <summary>
        /// Public, so callers can still create separate instances without GetInstance.
        /// </summary>
        public FiscalTaxesBrazilBO()
        {
        }

        /// <summary>
        /// Creates the instance on the first call, then returns that same object on every later
        /// call.
        /// </summary>
        public static FiscalTaxesBrazilBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FiscalTaxesBrazilBO();
            }
            return _instance;
        }
        public List<FiscalTaxesBrazilBE> SelectList(string strWhere)
        {
            return Data.Db.FiscalTaxesBrazilSelect(strWhere);
        }

        public FiscalTaxesBrazilBE FiscalTaxesBrazilGet(int position , string whereCriteria)
        {
            return Data.Db.FiscalTaxesBrazilGet(position, whereCriteria);
        }
    }
}
