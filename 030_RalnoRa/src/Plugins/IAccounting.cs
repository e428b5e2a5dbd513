/*
 * A plugin contract: through InheritedExport every implementing type is exported as IAccounting,
 * and each one supplies accounting format entry points.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    [InheritedExport(typeof(IAccounting))]
    public interface IAccounting
    {
        List<GCAccountingEntryPoint> GetAccountingFormats();
    }
}
