/*
 * Event data that passes the current item transaction document to handlers.
 */
using Ionic.Zip;
using Ionic.Zlib;
using System;

namespace RalnoRa.Entities
{
    public class RetailSecondScreenEventArgs : EventArgs
    {
        public ItemTransactionDocument CurrentDocument { get; set; }
    }
}
