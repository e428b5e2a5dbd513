namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// A TorleDor card (a table or prepaid card) as the app shows it: whether it is active, locked or already used, its state and kind.
    /// </summary>
    public class CardData
    {
        public int CardId { get; set; }

        public bool CardIsActive { get; set; }

        public bool CardIsLocked { get; set; }

        public bool CardHasAlreadyBeenUsed { get; set; }

        /// <summary>Table state; -1 when the table is unknown.</summary>
        public int CardStatus { get; set; }

        /// <summary>Kind of series the card belongs to.</summary>
        public int CardType { get; set; }
    }
}
