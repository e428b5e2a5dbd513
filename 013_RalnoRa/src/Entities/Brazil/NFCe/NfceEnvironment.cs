namespace RalnoRa.Entities.Brazil.NFCe
{
    /// <summary>
    /// Valued as tpAmb: 1 production, 2 homologation.
    /// </summary>
    public enum NfceEnvironment
    {
        Production = 1,
        Homologation = 2
    }
}
