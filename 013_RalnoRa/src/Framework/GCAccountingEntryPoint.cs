namespace RalnoRa.Framework
{
    /// <summary>
    /// An accounting export format a plug-in offers (see IAccounting).
    /// </summary>
    public abstract class GCAccountingEntryPoint : GCAddinEntryPoint
    {
    }
}
