using System;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The CRM screen's view model: a customer's code was changed (on the customer or its
    /// contacts), so the CRM views show it under the new code.
    /// </summary>
    public class CrmViewModel
    {
        public static event EventHandler<CustomerKeyIdEditedArgs> CustomerKeyIdEdited;

        public static void OnCustomerKeyIdEdited(object sender, CustomerKeyIdEditedArgs args)
        {
            CustomerKeyIdEdited?.Invoke(sender, args);
        }
    }
}
