namespace RalnoRa.Entities
{
    public enum RequestType
    {
        /// <summary>
        /// Upper-case names may be matched as text elsewhere, so keep them unchanged.
        /// </summary>
        ONLY_CONTENT = 0,
        WITH_SUBTOTAL = 1,
        SERIES_DISCOUNT_DETAILS = 2,
        // The POS's names: the table's content (Table, TableContent), or with its totals for the
        // order screen (Cooking).
        TableContent = ONLY_CONTENT,
        Table = ONLY_CONTENT,
        Cooking = WITH_SUBTOTAL
    }
}
