namespace RalnoRa.Entities.Brazil.NFe
{
    /// <summary>
    /// Valued as tpAmb: 1 production, 2 homologation.
    /// </summary>
    public enum NfeEnvironment
    {
        Production = 1,
        Homologation = 2
    }
}
