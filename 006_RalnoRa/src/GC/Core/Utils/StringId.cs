namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Text ids (for Language.Translate) named after what they say, for the presenters that call them by name.
    /// </summary>
    public static class StringId
    {
        /// <summary>"Production order" (the ribbon's button and the ProductionOrder class caption).</summary>
        public const int GC_ProdOrder = 39776;

        /// <summary>The delete confirmation the other presenters ask before removing a record.</summary>
        public const int ConfirmOrderRemoval = 32377;

        // The points discount import's columns (the captions of the POS's points discount screen).
        public const int KeyId = 4235;
        public const int Name = 103;
        public const int CreationDate = 10151;
        public const int PointsMovement = 37076;
        public const int ItemKeyId = 42158;
        public const int ItemQnt = 10302;
        public const int DiscType = 37075;
        public const int Observations = 827;
    }
}
