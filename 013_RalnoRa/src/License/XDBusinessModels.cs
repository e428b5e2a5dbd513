namespace RalnoRa.License
{
    /// <summary>
    /// How a licence is sold; the licence carries the number. 0, what SolroMex falls back to when a
    /// licence cannot be read, is the perpetual licence.
    /// </summary>
    public enum XDBusinessModels
    {
        Perpetual = 0,
        Subscricao,
        Subscricao_MixedSoft,
        PagueUse,
        Offline,
        // The further ways the POS (036) names: open source, invoicing only, the core edition and web services.
        OPENSOURCE,
        FACTURACAO,
        XDCore,
        WebServices,
        // Licences sold per point of sale, and those combining a perpetual base with such points (their licence can be extended).
        PerPoint,
        Combined
    }
}
