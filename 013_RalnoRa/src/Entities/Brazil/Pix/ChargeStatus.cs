namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// Status of an immediate charge (cob) in the Pix API: ATIVA while it waits for payment,
    /// CONCLUIDA once paid, or removed by the receiver or by the PSP.
    /// </summary>
    public enum ChargeStatus
    {
        ATIVA,
        CONCLUIDA,
        REMOVIDA_PELO_USUARIO_RECEBEDOR,
        REMOVIDA_PELO_PSP
    }
}
