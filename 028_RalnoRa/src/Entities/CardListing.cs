/*
 * Result of a card list request: a result string, the cards found and an error message. CardList
 * stays null until it is set.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class CardListing
    {
        public CardListing()
        {
        }

        public string Result { get; set; }
        public List<RalnoRa.Entities.CardIdentification> CardList { get; set; }
        public string ErrorMessage { get; set; }
    }
}
