namespace XRest
{
    /// <summary>
    /// Message phrases of the POS screens by key; Language.Translate shows them as written (the
    /// phrase table holds numbered phrases only).
    /// </summary>
    public static class Msg
    {
        public const string SELECT_CUSTOMER = "Select a customer from the list";
    }
}
