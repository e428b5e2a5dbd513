namespace RalnoRa.Entities.Interfaces
{
    /// <summary>
    /// Text ids of the currency screens (the text tables hold them).
    /// </summary>
    public enum LanguageCodes
    {
        Currency_XDTributum = 31083,
        KeyId_XDTributum = 31679,
        Description_XDTributum = 31549,
        EuroConvertionRate_XDTributum = 31550,
        Symbol_XDTributum = 31551,
        Date_XDTributum = 31552,
        SymbolPositionHolder_XDTributum = 31553,
        DecimalPlaces = 31554,
        DecimalItemPlaces = 31555,
        Left_Pet = 12310,
        Right_Pet = 12311
    }
}
