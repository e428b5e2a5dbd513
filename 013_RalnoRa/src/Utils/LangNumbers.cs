namespace RalnoRa.Utils
{
    /// <summary>
    /// Phrase numbers (of the language file) of the texts the card terminal shows at start.
    /// </summary>
    public enum LangNumbers
    {
        AWAITING = 47514,
        NOT_LICENSED = 47515,
        INVALID_LICENSE = 47516,
        LICENSE_NOT_NECESSARY_FOR_RALNORA = 47517
    }
}
