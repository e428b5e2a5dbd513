namespace RalnoRa.Entities.Brazil.NFe
{
    /// <summary>
    /// NF-e web services of a state.
    /// </summary>
    public enum NfeService
    {
        Autorizacao,
        RetAutorizacao,
        Inutilizacao,
        ConsultaProtocolo,
        StatusServico,
        RecepcaoEvento
    }
}
