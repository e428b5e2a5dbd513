namespace DiscoCardVerification
{
    /// <summary>
    /// These values are implicit, so inserting a member shifts the numbers of those after it.
    /// </summary>
    public enum DataGridColumnType
    {
        Text,
        TextAutocomplete,
        Float
    }

    public static class Enums
    {
        public enum DatabaseType
        {
            // Note: do not change the default parameters under SQLITE and MYSQL values. THEY ARE THE STANDARDS
            // BETWEEN ALL PRODUCTS!
            SQLITE = 0,
            MYSQL = 1
        }

        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers. New members need unused
        /// numbers.
        /// </summary>
        public enum MaskTypes
        {
            // Note: do not change the default values under Table and User
            Item = 0,
            Table = 1,
            User = 2,
            Customer = 3,
            Suplier = 4
        }

        public enum TerminalType
        {
            CARD_VERIFICATION = 0,
            CARD_CONSULTATION = 1,
            VERIFICATION = CARD_VERIFICATION,
            CONSULTATION = CARD_CONSULTATION
        }
    }
}
