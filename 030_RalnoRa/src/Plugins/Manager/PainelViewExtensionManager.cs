/*
 * Checks whether any composed panel plugin targets a given view type, returning a fixed non-null
 * object for the first match and null when none matches.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace RalnoRa.Plugins.Manager
{
    public static class PainelViewExtensionManager
    {
        [ImportMany(typeof(IPainelViewExtension), AllowRecomposition = true)]
        public static IEnumerable<System.Lazy<IPainelViewExtension>> PainelView;

        public static object GetPainel(System.Type viewType)
        {
            foreach (var painel in PainelView)
            {
                if (painel.Value.ViewType == viewType)
                    return "I Found One";
            }
            return null;
        }
    }
}
