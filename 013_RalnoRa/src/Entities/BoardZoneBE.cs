using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A zone of boards (tables) of a sale area: boards InitialValue to FinalValue sell at price
    /// line ItemPrice, for the given terminal and employees.
    /// </summary>
    public class BoardZoneBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int Terminal { get; set; }
        public int InitialValue { get; set; }
        public int FinalValue { get; set; }
        public int ItemPrice { get; set; }
        public bool UseAlternativeTax { get; set; }
        public string AuthorizedEmployees { get; set; }
        public string AuthorizedTerminals { get; set; }

        /// <summary>
        /// The zone's tables belong to the first employee who opens one of them: while that
        /// employee holds a table of the zone, others (but supervisors and managers) can't take
        /// its tables.
        /// </summary>
        public bool InitialUserOnly { get; set; }

        /// <summary>
        /// Not stored yet: saving inserts it.
        /// </summary>
        public bool IsNew { get; set; }
    }
}
