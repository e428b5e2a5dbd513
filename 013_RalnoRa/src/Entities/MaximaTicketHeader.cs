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

        /// <summary>
        /// Number of operation records (the ticket's lines) that follow this header in the scale's
        /// operation log.
        /// </summary>
        public int NumberOfOperations { get; set; }

        /// <summary>
        /// Reads a header record of the scale's operation log. It is laid out as the line records
        /// (MaximaTicketDetail.Parse): fields separated by single spaces, destiny, section, ticket
        /// number, salesman, then where a line has its operation type the number of lines of the
        /// ticket, and minutes, hour, day, month and year at fields 12 to 16. False when the record
        /// has fewer fields or a field is not a number; the header is then left unchanged.
        /// </summary>
        public bool Parse(string data)
        {
            if (data == null)
                return false;
            string[] fields = data.TrimEnd('\0', '\r', '\n', ' ').Split(' ');
            if (fields.Length < 17)
                return false;
            int[] numbers = new int[17];
            for (int i = 1; i < 17; i++)
            {
                if (i >= 5 && i <= 11)
                    continue;
                if (!int.TryParse(fields[i], out numbers[i]))
                    return false;
            }
            Destiny = fields[0];
            Section = numbers[1];
            CorrelativeNumber = numbers[2];
            Salesman = numbers[3];
            NumberOfOperations = numbers[4];
            Minutes = numbers[12];
            Hour = numbers[13];
            Day = numbers[14];
            Month = numbers[15];
            Year = numbers[16];
            return true;
        }
    }
}
