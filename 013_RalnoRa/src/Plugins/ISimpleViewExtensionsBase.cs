namespace RalnoRa.Plugins
{
    /// <summary>
    /// What every simple-view plugin exports, whatever its view model (ISimpleViewExtensions&lt;T&gt;).
    /// </summary>
    public interface ISimpleViewExtensions
    {
    }
}
