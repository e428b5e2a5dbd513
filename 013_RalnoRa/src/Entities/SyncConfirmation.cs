using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Tells the data protection service that a customer reply was stored locally.
    /// </summary>
    public class SyncConfirmation
    {
    }
}
