namespace RalnoRa.Entities.Brazil.NFCe.Elements
{
    /// <summary>
    /// Version of the state's status query service that a message is written for.
    /// </summary>
    public enum ServiceVersionEnum
    {
        TECNOS_2 = 2
    }
}
