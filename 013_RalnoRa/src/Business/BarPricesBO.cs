/*
 * Business layer for bar prices. It forwards insert, update, delete and single-row lookup to
 * static Db helpers, and the full price list to Db.CurrentDatabase, returning their results
 * unchanged. A shared instance is created on the first GetInstance call, and an entity passed to
 * the constructor is kept and exposed through BarPrices.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class BarPricesBO
    {
        private BarPricesBE _barPrice;
        private static BarPricesBO _instance;

        //////////////////////////////////////
        #region Business Logic Functions
        //////////////////////////////////////
        public static BarPricesBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BarPricesBO();
            }
            return _instance;
        } 
		
        //Constructors
        public BarPricesBO()
        {
        }
        public BarPricesBO(BarPricesBE barPrice)
        {
            _barPrice = barPrice; 
        }

        public BarPricesBE BarPrices
        {
            get { return _barPrice; }
            set { _barPrice = value; }
        }

        #endregion

        //////////////////////////////////////
        #region Database Functions
        //////////////////////////////////////

        public int DbInsert(BarPricesBE barPrice)
        {
            return Db.BarPricesInsert(barPrice);
        }

        public int DbUpdate(BarPricesBE barPrice)
        {
            return Db.BarPricesUpdate(barPrice);
        }

        public int DbDelete(BarPricesBE barPrice)
        {
            return Db.BarPricesDelete(barPrice);
        }

        public BarPricesBE DbSelect(int barPriceId)
        {
            return Db.BarPricesSelect(barPriceId);
        }

        /// <summary>
        /// Unlike the record operations above, this goes through the current database object rather
        /// than a static Db helper.
        /// </summary>
        public List<BarPricesBE> GetAllPrices()
        {
            return Db.CurrentDatabase.GetAllBarPrices();
        }

        #endregion
    }
}
