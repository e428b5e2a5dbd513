/*
 * Holds one temporarily saved order: its Guid, sequence number, date, user, customer, total,
 * global discount and body lines. The full constructor stamps a fresh Guid and the date from
 * DbUtil.GetSessionDateTime. Number is left at 0 for TmpBodyBO.Add to fill in.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class TmpBodyBE
    {
        #region Fields

        private Guid _uid;
        private int _number;
        private DateTime _orderDate;
        private int _userId;
        private string _userName;
        private string _customerKeyId;
        private string _customerName;
        private decimal _total;
        private decimal _globalDiscount;
        private List<DocumentBodyBE> _bodiesList;

        #endregion

        #region Constructors

        public TmpBodyBE()
        {
        }

        /// <summary>
        /// UserName and GlobalDiscount are not set here. bodiesList is stored as the same list
        /// reference, so later changes the caller makes to that list show up in this order.
        /// </summary>
        public TmpBodyBE(int userId, string customerKeyId, string customerName, decimal total, List<DocumentBodyBE> bodiesList)
        {
            _uid = Guid.NewGuid();
            _orderDate = DbUtil.GetSessionDateTime();
            _userId = userId;
            _customerKeyId = customerKeyId;
            _customerName = customerName;
            _total = total;
            _bodiesList = bodiesList;
        }

        #endregion

        #region Properties

        public Guid Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public DateTime OrderDate
        {
            get { return _orderDate; }
            set { _orderDate = value; }
        }

        /// <summary>
        /// The empty setter keeps the property public read-write, which XmlSerializer needs before
        /// it will write the property. Any value read back is discarded, and the text is rebuilt
        /// from OrderDate.
        /// </summary>
        public string OrderDateHolder
        {
            get { return OrderDate.ToString("yyyy-MM-dd HH:mm"); }
            set { }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string CustomerKeyId
        {
            get { return _customerKeyId; }
            set { _customerKeyId = value; }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { _customerName = value; }
        }

        public decimal GlobalDiscount
        {
            get { return _globalDiscount; }
            set { _globalDiscount = value; }
        }

        public decimal Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>
        /// Same pattern as OrderDateHolder: Total formatted with N2 in the current culture, with
        /// incoming values ignored.
        /// </summary>
        public string TotalHolder
        {
            get { return Total.ToString("N2"); }
            set { }
        }

        public List<DocumentBodyBE> BodiesList
        {
            get { return _bodiesList; }
            set { _bodiesList = value; }
        }

        #endregion
    }
}
