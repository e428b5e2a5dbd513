using System.ComponentModel.Composition;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// A plug-in's entry point as the POS (036) composes it through MEF: Init registers what the
    /// plug-in brings to the POS (the IfThenPay plug-in adds its MB reference service).
    /// </summary>
    [InheritedExport(typeof(IXDEntryPoint))]
    public interface IXDEntryPoint
    {
        void Init();
    }
}
