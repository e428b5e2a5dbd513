/*
 * Holds when the global document references dictionary has at least one entry with the
 * CreateCounterpoint relation type.
 */
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ShouldCompensateSaleConversions: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            var references = GlobalVars.GlobalDictionaryDocumentReferences;
            // A null dictionary makes the null-conditional yield null, and comparing that with
            // true gives false.
            return references?.Any(r => r.Value.RelationType == DocumentRelationType.CreateCounterpoint) == true;
        }
    }
}
