using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Payload sent to kitchen displays for one table order. It is built by
    /// KitchenDisplay.SendOrders.
    /// </summary>
    public class MobileKitchenOrder
    {
        public MobileKitchenOrder() 
        {
        }
        
        public Int32 OrderId { get; set; }

        public Int32 TableNumber { get; set; }

        public String TableDescription { get; set; }

        public int UserId { get; set; }

        public String UserName { get; set; }
        
        public Int32 TerminalId { get; set; }

        public List<MobileKitchenOrderContent> Content { get; set; }

        /// <summary>
        /// One flag per kitchen printer; 20 slots are used. A slot is true if any line goes to that
        /// printer.
        /// </summary>
        public Boolean[] Printers { get; set; }
        
        public decimal ApplicationVersion { get; set; }

        /// <summary>
        /// The source table when the message moves lines already sent to TableNumber; 0 for a
        /// new order.
        /// </summary>
        public Int32 TransferredFromTable { get; set; }

        /// <summary>
        /// The delivery data of a delivery order, null otherwise.
        /// </summary>
        public DeliveryPrintBE Delivery { get; set; }

        public long TimeReceived { get; set; }
        public long TimeFinished { get; set; }

    }
    public class MobileKitchenOrderContent
    {
        public MobileKitchenOrderContent() 
        {
        }
        public Int32 Id { get; set; }

        /// <summary>
        /// Id of the line this one hangs under within the same order; 0 means a top-level line.
        /// </summary>
        public Int32 ParentId { get; set; }

        public Int32 ParentOrder { get; set; }

        public String ItemKeyId { get; set; }

        public String ItemDescription { get; set; }

        public Decimal Quantity { get; set; }

        public Decimal PreparationTime { get; set; }

        /// <summary>
        /// Same 20-slot layout as the order-level Printers array.
        /// </summary>
        public Boolean[] Printers { get; set; }

        /// <summary>
        /// The document line's guid (Guid.Empty when the rows carry none).
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// The guid the line had when it was sent: differs from Guid for a line moved to another
        /// table as a new line.
        /// </summary>
        public Guid OriginalGuid { get; set; }

    }
}
