using System.ComponentModel.Composition;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// Takes a customer by tax number for the sale (one found among the customers, or one made
    /// for the number), exported so that the sales screen finds every implementation (MEF).
    /// </summary>
    [InheritedExport]
    public interface IUseCustomerFromVatFunction
    {
        /// <summary>
        /// Makes the customer with this tax number the sale's customer; false when none was taken.
        /// </summary>
        bool UseCustomerFromVat(string customerVat);
    }
}
