namespace RalnoRa.Entities
{
    /// <summary>
    /// The actions a mobile POS queued while offline, posted together.
    /// </summary>
    public class MobileActionsQueue
    {
    }
}
