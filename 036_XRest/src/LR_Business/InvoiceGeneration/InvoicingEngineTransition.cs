/*
 * Describes one edge of the invoicing step graph: from a named origin step, under an optional
 * rule, go to a named destination step, with an order value.
 */
namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoicingEngineTransition
    {
        /// <summary>
        /// This form fixes Order at 0; InvoicingFlow builds all of its transitions this way, using
        /// null rules for defaults and terminal steps.
        /// </summary>
        public InvoicingEngineTransition(string origin, IInvoiceRule associatedRule, string destination)
        {
            Origin = origin;
            AssociatedRule = associatedRule;
            Order = 0;
            Destination = destination;
        }

        public InvoicingEngineTransition(string origin, IInvoiceRule associatedRule, int order, string destination)
        {
            Origin = origin;
            AssociatedRule = associatedRule;
            Order = order;
            Destination = destination;
        }

        public string Origin { get; set; }
        public IInvoiceRule AssociatedRule { get; set; }
        public int Order { get; set; }
        public string Destination { get; set; }
    }
}
