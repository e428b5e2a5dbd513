/*
 * Holds one row of the bulk-payment account matching: an entity key and its display name, the bank
 * accounts belonging to that entity, the chosen account id and a check number.
 * BulkPaymentAccountMatchObject.SetEntityKeys builds these rows and fills the accounts, the name
 * and the starting choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.BulkPayment
{
    public class AccountMatching
    {

        int _accountId;

        string _entitykey;

        string _entityDescription;
        
        string _checkNumber;


        List<BankAccount> _accounts;

        /// <summary>
        /// The chosen bank account id. SetEntityKeys starts it at -1 (the placeholder entry) or at
        /// the only real account's id. Validation rejects any value of zero or below.
        /// </summary>
        public int AccountId
        {
            get
            {
                return _accountId;
            }
            set
            {
                _accountId = value;
            }
        }

        public string Entitykey
        {
            get
            {
                return _entitykey;
            }
            set
            {
                _entitykey = value;
            }
        }

        public string EntityDescription
        {
            get
            {
                return _entityDescription;
            }
            set
            {
                _entityDescription = value;
            }
        }

        public string CheckNumber
        {
            get
            {
                return _checkNumber;
            }
            set
            {
                _checkNumber = value;
            }
        }

        public List<BankAccount> Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                _accounts = value;
            }
        }
    }
}
