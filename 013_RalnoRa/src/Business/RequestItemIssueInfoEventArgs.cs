/*
 * Cancelable event data that bundles a sales flag, the original DocumentDetail, a StockFlow and a
 * list of ItemIssue.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class RequestItemIssueInfoEventArgs : CancelEventArgs
    {
        public bool IsSales
        {
            get;
            set;
        }

        public DocumentDetail OriginalDetail
        {
            get;
            set;
        }

        public StockFlow StockFlow
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing here initializes this list, so it is null until a caller assigns one.
        /// </summary>
        public List<ItemIssue> ItemIssues
        {
            get;
            set;
        }
    }
}
