using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One function used in the program, as the log of the functions used keeps it (table
    /// CommandExecutionLog): who used it, at which terminal, when, the function (with its parameter)
    /// and the program or screen it was used in.
    /// </summary>
    public class CommandExecutionLog
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string CommandId { get; set; }
        public string ViewId { get; set; }
        public int Terminal { get; set; }
        public DateTime OSDate { get; set; }
    }
}
