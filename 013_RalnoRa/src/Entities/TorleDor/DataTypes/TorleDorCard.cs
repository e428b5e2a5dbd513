using RalnoRa.Entities;

namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// Answer to a card request: the card, and either its current subtotal (ordinary cards) or its balance (prepaid cards).
    /// </summary>
    public class TorleDorCard
    {
        public CardData Card { get; set; }

        public DocumentHeaderTorleDor Subtotal { get; set; }

        public ChargeData Charge { get; set; }
    }
}
