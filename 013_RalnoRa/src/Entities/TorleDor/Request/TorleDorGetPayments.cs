/*
 * Request payload holding a business row key, an integer card id and a StartDate/EndDate pair of
 * DateTime values.
 */
using System;

namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorGetPayments
    {
        public string BusinessRowKey { get; set; }

        public int CardId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public TorleDorGetPayments()
        { }
    }
}
