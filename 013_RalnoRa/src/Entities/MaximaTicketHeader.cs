using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Header of a ticket read from a Maxima scale: section, salesman, ticket number and the date
    /// parts the scale sends.
    /// </summary>
    public class MaximaTicketHeader
    {
        public MaximaTicketHeader()
        {
            Guid = Guid.NewGuid();
        }

        public Guid Guid { get; set; }
        public string Destiny { get; set; }
        public int Section { get; set; }
        public int CorrelativeNumber { get; set; }
        public int Salesman { get; set; }
        public int Minutes { get; set; }
        public int Hour { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public bool Processed { get; set; }
    }
}
