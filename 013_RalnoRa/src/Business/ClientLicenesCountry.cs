namespace RalnoRa.Business
{
    /// <summary>Licence countries by calling code (the licence's ClientCountryCode).</summary>
    public enum ClientLicenesCountry
    {
        Brazil = 55,
        Spain = 34,
        Portugal = 351,
        Luxembourg = 352,
        Angola = 244,
        Mozambique = 258
    }
}
