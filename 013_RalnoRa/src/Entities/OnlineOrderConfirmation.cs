/*
 * Holds an online order confirmation with its identifiers, order date, board number, approval flag
 * and item lines of key and decimal quantity. ReferenceId falls back to Id when unset, and
 * OrderDateUnix converts OrderDate via ToUnix.
 */
using RalnoRa.Utils;
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class OnlineOrderConfirmationInfo
    {
        public string Id;
        public string DeliveryExtenderId;
        public string ReferenceId
        {
            get { return GetReferenceId(); }
            set { this._referenceId = value; }
        }
        private string _referenceId;
        public DateTime OrderDate;
        public int BoardId;
        public List<OnlineOrderConfirmationInfoDetail> Details;
        public bool Approved;

        private string GetReferenceId()
        {
            // An empty string counts as unset, so assigning "" makes ReferenceId read back Id.
            if (!string.IsNullOrEmpty(this._referenceId))
            {
                return this._referenceId;
            }

            return this.Id;
        }

        public long OrderDateUnix
        {
            get
            {
                return OrderDate.ToUnix();
            }
        }
    }

    public class OnlineOrderConfirmationInfoDetail
    {
        public string ItemKeyId;
        public decimal Quantity;
    }
}
