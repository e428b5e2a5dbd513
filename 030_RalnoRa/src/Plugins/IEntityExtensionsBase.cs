namespace RalnoRa.Plugins
{
    /// <summary>
    /// What every entity plugin exports through MEF, whatever its entity type; the manager hands
    /// each one to the views of the type it is written for (IEntityExtensions&lt;T&gt;).
    /// </summary>
    [System.ComponentModel.Composition.InheritedExport(typeof(IEntityExtensions))]
    public interface IEntityExtensions
    {
    }
}
