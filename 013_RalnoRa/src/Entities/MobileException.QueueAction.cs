namespace RalnoRa.Entities
{
    public partial class MobileException
    {
        /// <summary>
        /// A failed action of a handheld's queue: its code and text, the action and its table.
        /// </summary>
        public MobileException(int code, string description, string actionGuid, int tableId) : this(code, description)
        {
            ActionGuid = actionGuid;
            TableId = tableId;
        }

        /// <summary>A code that concerns the table only (such as a table busy with another order).</summary>
        public MobileException(int code, int tableId) : this(code)
        {
            TableId = tableId;
        }

        /// <summary>
        /// Action of the mobile queue that failed.
        /// </summary>
        public string ActionGuid { get; set; }

        public string ExceptionCode { get; set; }

        /// <summary>The table the failed action was for.</summary>
        public int TableId { get; set; }
    }
}
