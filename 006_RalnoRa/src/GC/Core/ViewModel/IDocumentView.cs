namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The contract under which document screens' view models are exported to MEF
    /// ([Export(typeof(IDocumentView))]), for a host that composes them.
    /// </summary>
    public interface IDocumentView
    {
    }
}
