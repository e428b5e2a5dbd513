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
        WebServices
    }
}
