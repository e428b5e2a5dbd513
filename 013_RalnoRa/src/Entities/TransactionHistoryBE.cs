/*
 * Holds one history entry as plain get/set properties. These are an id, starting and ending table
 * ids, the employee, an item key, the date, a function name, quantity, value, and an entity key
 * with its description. HasChanges compares what GetHashCode returns now with what it returned in
 * the constructor.
 */
using System;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class TransactionHistoryBE
    {
        /// <summary>
        /// Taken once in the constructor and never refreshed, so it stays the baseline for the
        /// object's whole life.
        /// </summary>
        int _initialHashCode;

        int _id;
        int _initialTable;
        int _finalTable;
        int _employee;        
        string _itemKeyId;
        DateTime _date;
        string _function;
        decimal _quantity;
        decimal _transactionValue;
        string _entityKeyId;
        string _entityDescription;

        public TransactionHistoryBE()
        {
            // The class does not override GetHashCode, so this calls the one it inherits from
            // object.
            _initialHashCode = this.GetHashCode();
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int InitialTable
        {
            get { return _initialTable; }
            set { _initialTable = value; }
        }

        public int FinalTable
        {
            get { return _finalTable; }
            set { _finalTable = value; }
        }

        public int Employee
        {
            get { return _employee; }
            set { _employee = value; }
        }

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string Function
        {
            get { return _function; }
            set { _function = value; }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public decimal TransactionValue
        {
            get { return _transactionValue; }
            set { _transactionValue = value; }
        }

        public string EntityKeyId
        {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }

        public string EntityDescription
        {
            get { return _entityDescription; }
            set { _entityDescription = value; }
        }

        /// <summary>
        /// The result depends only on what GetHashCode returns; no list of fields is compared here.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode()) return true;
            else return false;
        }

    }
}
