using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Casino list of known cards (WS004).
    /// </summary>
    public class CardListingResponse
    {
        public List<CardListing> Clients { get; set; }
    }
}
