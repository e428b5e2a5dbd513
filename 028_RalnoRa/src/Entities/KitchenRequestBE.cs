/*
 * Carries one kitchen request as plain data: the sale-zone area object, employee, terminal and
 * item it concerns, a quantity, a free-text observation and a date. It has no logic, defaults or
 * change tracking, so each field keeps its type's default (0, null, or DateTime.MinValue for Date)
 * until a caller sets it.
 */
using System;

namespace RalnoRa.Entities
{
    public class KitchenRequestBE
    {
        #region Fields

        private int xconfigSaleZoneAreaObjectId;
        private int employeeId;
        /// <summary>
        /// The item is referenced by a string key, unlike the integer employee and terminal keys
        /// beside it.
        /// </summary>
        private string itemKeyId;
        private string itemDescription;
        private int terminalId;
        /// <summary>
        /// Decimal rather than int, so fractional quantities such as 0.5 can be carried.
        /// </summary>
        private decimal quantity;
        private string observation;
        private DateTime date;

        #endregion

        #region Constructors

        public KitchenRequestBE()
        {
        }

        #endregion

        #region Public Properties

        public int XconfigSaleZoneAreaObjectId
        {
            get { return this.xconfigSaleZoneAreaObjectId; }
            set { this.xconfigSaleZoneAreaObjectId = value; }
        }

        public string ItemDescription
        {
            get { return this.itemDescription; }
            set { this.itemDescription = value; }
        }

        public string Observation
        {
            get { return this.observation; }
            set { this.observation = value; }
        }

        public DateTime Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        public decimal Quantity
        {
            get { return this.quantity; }
            set { this.quantity = value; }
        }

        public int TerminalId
        {
            get { return this.terminalId; }
            set { this.terminalId = value; }
        }

        public string ItemKeyId
        {
            get { return this.itemKeyId; }
            set { this.itemKeyId = value; }
        }

        public int EmployeeId
        {
            get { return this.employeeId; }
            set { this.employeeId = value; }
        }
        #endregion
    }
}
