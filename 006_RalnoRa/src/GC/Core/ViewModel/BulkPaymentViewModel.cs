/*
 * An empty view model with only a parameterless constructor and no state.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BulkPaymentViewModel
    {
        public BulkPaymentViewModel()
        {
        }
    }
}
