/*
 * Business layer for sales records: it passes saves and filtered queries to Db and builds the next
 * identifier from the table's highest id. A lazily created shared instance is offered, though the
 * constructor stays public.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;

namespace RalnoRa
{
    public class SalesSatBO
    {
        static SalesSatBO _instance;

        public SalesSatBO()
        {
        }

        public static SalesSatBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SalesSatBO();
            }
            return _instance;
        }

        public int InsertOrUpdate(SalesSatBE entity)
        {
            return Db.InsertOrUpdateSalesSat(entity);
        }

        public List<SalesSatBE> SelectList(string strWhere)
        {
            return Db.SelectListSalesSat(strWhere);
        }

        /// <summary>
        /// Pads the next number to nine digits, adding a dot after every third padding zero; for
        /// example, 42 gives 000.000.042, and a number of nine or more digits gets no padding.
        /// </summary>
        public string GetNextId()
        {
            int number = GetNextIdNumber();

            string result = "";
            for (int i = 1; i <= (9 - number.ToString().Length); i++)
            {
                if ((i % 3) == 0)
                {
                    result += "0.";
                }
                else
                {
                    result += "0";
                }
            }
            return result + number;
        }


        public int GetNextIdNumber()
        {
            // ifnull makes an empty table yield 0, so the first id becomes 1.
            DataRow dr = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from salessat;");
            if (dr != null)
            {
                int number = Convert.ToInt32(dr[0].ToString());
                number++;
                return number;
            }
            return 1;
        }

    }
}
