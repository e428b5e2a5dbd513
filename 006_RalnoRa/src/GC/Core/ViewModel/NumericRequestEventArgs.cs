/*
 * Asks a handler for a decimal number. The caption, description and price flag are fixed at
 * construction, the handler writes Value, and it can set the inherited Cancel flag.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public class NumericRequestEventArgs : CancelEventArgs
    {

        public NumericRequestEventArgs(string caption, string description, bool isPrice)
        {
            _caption = caption;
            _description = description;
            _isPrice = isPrice;
        }


        /// <summary>
        /// Stays 0 until a handler assigns it.
        /// </summary>
        public Decimal Value { get; set; }

        private string _caption;
        public string Caption
        {
            get { return _caption; }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
        }

        private bool _isPrice;
        public bool IsPrice
        {
            get { return _isPrice; }
        }



    }

}
