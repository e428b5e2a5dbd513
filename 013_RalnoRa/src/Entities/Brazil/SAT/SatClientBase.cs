namespace RalnoRa.Entities.Brazil.SAT
{
    /// <summary>
    /// Common base of the SAT device library callers that SatDllCallFactory hands out; as receivers
    /// of the SAT server's transactional commands they all share this type.
    /// </summary>
    public abstract class SatClientBase
    {
    }
}
