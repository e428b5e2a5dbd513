/*
 * Plain data holder that pairs an account id with a pattern string and a date tolerance and an
 * amount tolerance; no member validates its value or raises change notifications.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BusinessAccountRegex
    {
        /// <summary>
        /// Key that the view model reads from, and writes to, the configuration dictionaries.
        /// </summary>
        int _accountId;
        string _regex;
        int _dateTolerance;
        decimal _amountTolerance;

        public decimal AmountTolerance
        {
            get { return _amountTolerance; }
            set { _amountTolerance = value; }
        }

        public int DateTolerance
        {
            get { return _dateTolerance; }
            set { _dateTolerance = value; }
        }

        public int AccountId
        {
            get { return _accountId; }
            set { _accountId = value; }
        }

        public string Regex
        {
            get { return _regex; }
            set { _regex = value; }
        }
    }
}
