/*
 * Holds an order-like record: a Guid, a number, the order date, the user and customer, the total,
 * a global discount and a list of DocumentBodyBE lines. The full constructor gives a new Guid and
 * takes the date from DbUtil.GetSessionDateTime. It leaves Number, UserName and GlobalDiscount at
 * their defaults, and the empty constructor leaves every field unset. OrderDateHolder and
 * TotalHolder are read-only text forms of the date and total.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class TmpBodyBE
    {
        Guid _uid;
        int _number;
        DateTime _orderDate;
        int _userId;
        string _userName;
        string _customerKeyId;
        string _customerName;
        decimal _total;
        decimal _globalDiscount;
        List<DocumentBodyBE> _bodiesList;

        public TmpBodyBE() {}

        public TmpBodyBE(int userId, string customerKeyId, string customerName, decimal total, List<DocumentBodyBE> bodiesList)
        {
            _uid = Guid.NewGuid();
            _orderDate = DbUtil.GetSessionDateTime();
            _userId = userId;
            _customerKeyId = customerKeyId;
            _customerName = customerName;
            _total = total;
            // The caller's list is stored, not copied, so later changes to that list show up here.
            _bodiesList = bodiesList;
        }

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

        public string OrderDateHolder
        {
            // Year-month-day with a 24-hour clock to the minute; seconds are dropped.
            get { return OrderDate.ToString("yyyy-MM-dd HH:mm"); }
            // Assignments are ignored, so the text always follows OrderDate.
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

        public string TotalHolder
        {
            // N2 gives two decimals with the current culture's separators; for example, 1234.5
            // becomes 1,234.50 under an English culture.
            get { return Total.ToString("N2"); }
            set { }
        }

        public List<DocumentBodyBE> BodiesList
        {
            get { return _bodiesList; }
            set { _bodiesList = value; }
        }
    }
}
