namespace RalnoRa.Entities.Brazil.NFCe
{
    /// <summary>
    /// NFC-e web services of a state, plus its QR code and lookup portal addresses.
    /// </summary>
    public enum NfceService
    {
        Autorizacao,
        RetAutorizacao,
        Inutilizacao,
        ConsultaProtocolo,
        StatusServico,
        RecepcaoEvento,
        QrCode,
        PortalConsulta
    }
}
