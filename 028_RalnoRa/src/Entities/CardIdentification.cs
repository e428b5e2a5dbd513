/*
 * Holds one card's number and name, as an entry of CardListing.CardList.
 */
namespace RalnoRa.Entities
{
    public class CardIdentification
    {
        public CardIdentification()
        {
        }

        public string CardNo { get; set; }
        public string Name { get; set; }
    }
}
