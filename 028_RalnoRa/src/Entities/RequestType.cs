namespace RalnoRa.Entities
{
    public enum RequestType
    {
        /// <summary>
        /// Upper-case names may be matched as text elsewhere, so keep them unchanged.
        /// </summary>
        ONLY_CONTENT = 0,
        WITH_SUBTOTAL = 1,
        SERIES_DISCOUNT_DETAILS = 2
    }
}
