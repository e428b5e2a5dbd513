/*
 * A plugin contract, exported through InheritedExport, that supplies an add-in entry point.
 */
using System.ComponentModel.Composition;
using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    [InheritedExport(typeof(IEntryPoint))]
    public interface IEntryPoint
    {
        GCAddinEntryPoint GetEntryPoint();
    }
}
