using System.ComponentModel.Composition.Hosting;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>
    /// The loyalty system in use (Current): the ILoyaltyProcessor exported by this program that is
    /// active, or else the first one found, which then answers as inactive.
    /// </summary>
    public static class LoyaltyProcessor
    {
        private static ILoyaltyProcessor _current;

        public static ILoyaltyProcessor Current
        {
            get
            {
                if (_current == null)
                {
                    InitializeLoyaltySettings();
                }

                return _current;
            }
            set { _current = value; }
        }

        /// <summary>
        /// Looks the loyalty processors up again, e.g. after their settings were saved.
        /// </summary>
        public static void InitializeLoyaltySettings()
        {
            using (CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ILoyaltyProcessor).Assembly)))
            {
                ILoyaltyProcessor[] processors = container.GetExportedValues<ILoyaltyProcessor>().ToArray();
                _current = processors.FirstOrDefault(x => x.Active) ?? processors.FirstOrDefault();
            }
        }

        /// <summary>
        /// Works out the loyalty discount of a table's invoice: for a subscriber with balance whose
        /// points were held, the points are turned into a discount on what the table owes (at most all
        /// of it) and written to the header. Nothing is done when the points are paid with instead.
        /// </summary>
        public static void ProcessLoyaltyPoints(XConfigDocumentsTypesBE documentType, Entity customer, DocumentHeaderBE documentHeader, int boardNumber)
        {
            ILoyaltyProcessor processor = Current;
            if (processor == null || !processor.Active || processor.UsePointsAsPaymentType || documentType == null || !documentType.IsInvoice()
                || !processor.ValidateSubscriber(customer) || !processor.HasBalance() || !processor.IsHoldSuccessful)
            {
                return;
            }

            decimal total = new DocumentBodyBO().GetCurrentTotal(boardNumber);
            decimal discount = 0;
            if (!processor.ProcessPoints(total, ref discount).Success)
            {
                return;
            }

            documentHeader.LoyaltyDiscountAmount = discount > total ? total : discount;
        }
    }
}
