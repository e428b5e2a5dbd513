/*
 * Gives business-layer access to DeliveryStatus records. The insert, update, delete and select
 * methods forward to the static Db layer, while the remaining methods run their own SQL through
 * either a caller-supplied DbUniversal or Db.CurrentDatabase. Callers usually reach it through the
 * shared instance from GetInstance. GetLastDocOrderNumber ties the parts together: it advances a
 * counter stored in xconfig, then uses DbSelectAll to reject any board number already used on the
 * same order date, retrying until a free one is found.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Data;

namespace RalnoRa.Business
{
    public class DeliveryStatusBO
    {
        #region Local Variables
        /// <summary>
        /// Shared instance handed out by GetInstance; it stays null until the first call creates
        /// it.
        /// </summary>
        static DeliveryStatusBO _instance;
        #endregion

        #region Constructors
        public DeliveryStatusBO()
        {
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static DeliveryStatusBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DeliveryStatusBO();
            }

            return _instance;
        }
        #endregion

        #region BackOffice Methods
        //Faz o insert do objeto na BD
        public int DbInsert(DeliveryStatusBE entity,DbUniversal _currentDb = null)
        {
            // Passing _currentDb makes the insert run on that specific connection; with null the
            // choice of connection is left to Db.
            return Db.DeliveryStatusInsert(entity,_currentDb);
        }

        //Faz o update do objeto na BD
        public int DbUpdate(DeliveryStatusBE entity, DbUniversal _currentDb = null)
        {
            return Db.DeliveryStatusUpdate(entity,_currentDb);
        }

        //Faz o delete do objeto na BD
        public int DbDelete(DeliveryStatusBE entity)
        {
            return Db.DeliveryStatusDelete(entity);
        }

        //Faz o select de um objeto na BD
        public DeliveryStatusBE DbSelect(int entityId)
        {
            return Db.DeliveryStatusSelect(entityId);
        }

        //Faz o select de multiplos objetos na BD
        public List<DeliveryStatusBE> DbSelectAll(string strWhere = "", string strOrder = "", DbUniversal _currentDb = null)
        {
            // A null result from Db becomes an empty list, so callers such as
            // GetLastDocOrderNumber can read Count without a null check.
            List<DeliveryStatusBE> listEntity = Db.DeliveryStatusSelectAll(strWhere, strOrder,_currentDb);
            if (listEntity == null) return new List<DeliveryStatusBE>();
            else return listEntity;
        }
        #endregion

        #region Other Methods

        public int GetLastId(DbUniversal _currentDb = null)
        {
            DataRow row;
            // Queries the given connection when one is passed, otherwise the default database. The
            // ifnull makes an empty table yield 0 rather than NULL, and a missing row also gives
            // 0.
            if(_currentDb != null)
                row = _currentDb.GetDataRow("select ifnull(max(id),0) from DeliveryStatus;");
            else
                row = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from DeliveryStatus;");
            if (row != null) return Convert.ToInt32(row[0].ToString());
            else return 0;
        }

        public int GetLastDocOrderNumber(int numberBase,string currentDate)
        {
            try
            {
                int number = 0;
                DataRow rowNumber = Db.CurrentDatabase.GetDataRow("select ifnull(OrderCounterDelivery,0) from xconfig;");
                if (rowNumber != null)
                {
                    number = Convert.ToInt32(rowNumber[0].ToString());
                    // The counter is incremented and written back before the collision check, so
                    // every attempt uses up a counter value, including rejected ones.
                    number++;
                    string SQL = "UPDATE xconfig SET OrderCounterDelivery = " + number.ToString() + ";";
                    Db.CurrentDatabase.ExecuteCommand(SQL);
                    // Single quotes and backslashes are stripped because the date is placed inside
                    // a quoted SQL literal; a null date becomes an empty string.
                    string safeDate = (currentDate ?? "").Replace("'", "").Replace("\\", "");
                    List<DeliveryStatusBE> listEntitys = GetInstance().DbSelectAll("where BoardNumber = "+(numberBase + number).ToString()+ " AND DATE(OrderDate) = DATE('"+safeDate+"')");
                    // On a clash the method recurses, which advances the counter again. The
                    // recursive call returns numberBase plus its own counter, so numberBase is
                    // subtracted to keep number a bare counter. Example: numberBase 100 and stored
                    // counter 4 give number 5. Board 105 exists on that date, so the recursion
                    // stores 6, finds 106 free and returns 106. number becomes 6, and 106 is
                    // returned.
                    if (listEntitys.Count > 0) {
                        number = GetLastDocOrderNumber(numberBase, currentDate) - numberBase;
                        Log.Write("Numero da mesa do Delivery já existe, procurando outro.");
                    }
                }
                // If xconfig returned no row, number stays 0 and numberBase itself is returned.
                return numberBase + number;
            }
            catch(Exception e)
            {
                Log.Write("Erro ao recuperar numero da mesa do Delivery ("+e+")");
                // Any failure yields 0. If a recursive call fails, the outer call computes 0 minus
                // numberBase, then adds numberBase back, and so also returns 0.
                return 0;
            }
        }

        public decimal GetProductionTime()
        {
            // Only positive times are averaged, so records whose ProductionTime is still 0 do not
            // pull the average down. With no such records, ifnull returns 0.
            DataRow row = Db.CurrentDatabase.GetDataRow("select ifnull(AVG(ProductionTime),0) from DeliveryStatus Where ProductionTime > 0;");
            if (row != null) return StringUtils.StringToDecimal(row[0].ToString());
            else return decimal.Zero;
        }

        public decimal GetDeliveryTime()
        {
            // Same rule as GetProductionTime: only records with a positive DeliveryTime count, and
            // none gives 0.
            DataRow row = Db.CurrentDatabase.GetDataRow("select ifnull(AVG(DeliveryTime),0) from DeliveryStatus where DeliveryTime > 0;");
            if (row != null) return StringUtils.StringToDecimal(row[0].ToString());
            else return decimal.Zero;
        }

        /// <summary>
        /// Fills every field with zero, false, an empty string or DateTime.MinValue, inserts it
        /// through DbInsert on the given connection and returns DbInsert's result unchanged.
        /// </summary>
        public int CreateEmptyRecord(DbUniversal _currentDb)
        {
            DeliveryStatusBE entity = new DeliveryStatusBE();
            entity.TerminalId = 0;
            entity.BoardNumber = 0;
            entity.DocNumber = 0;
            entity.DocSerie = 0;
            entity.DocType = 0;
            entity.DocOrderNumber = 0;
            entity.CustomerId = 0;
            entity.CustomerAddressId = 0;
            entity.IsDelivery = 0;
            entity.IsDeliveryTax = 0;
            entity.IsCustomerVat = 0;
            entity.IsDiscountValue = false;
            entity.DeliveryTaxId = 0;
            entity.EmployeeId = 0;
            entity.DeliveryEmployeeId = 0;
            entity.CustomerPhone = "";
            entity.CustomerName = "";
            entity.CustomerAddress = "";
            entity.CustomerObs = "";
            entity.PaymentTypeId = "";
            entity.PaymentTypeValue = "";
            entity.CustomerVat = "";
            entity.PaymentObs = "";
            entity.EmployeeName = "";
            entity.DeliveryEmployeeName = "";
            entity.DeliveryEmployeePhone = "";
            entity.ReasonCancellation = "";
            entity.DeliveryTaxValue = decimal.Zero;
            entity.SubtotalValue = decimal.Zero;
            entity.DiscountValue = decimal.Zero;
            entity.TotalValue = decimal.Zero;
            entity.ExchangeValue = decimal.Zero;
            entity.AnnulmentValue = decimal.Zero;
            entity.OrderDate = DateTime.MinValue;
            entity.DeliveryDate = DateTime.MinValue;
            entity.CloseDate = DateTime.MinValue;
            entity.ProductionTime = 0;
            entity.DeliveryTime = 0;
            entity.IsSelectedDH = false;

            return DbInsert(entity,_currentDb);
        }
        #endregion
    }
}
