using System;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Set of document kinds, for jobs that handle several kinds at once.
    /// </summary>
    [Flags]
    public enum BRDocumentTypeFlags
    {
        None = 0,
        NFCe = 1,
        NFe = 2,
        NFSe = 4,
        SAT = 8,
        Sat = SAT
    }
}
