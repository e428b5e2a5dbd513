using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// No permission check is made for this function.
    /// </summary>
    public class TablePNLProperties : FunctionProperties
    {
        /// <summary>
        /// Can this function be loaded this time
        /// </summary>
        /// <returns>Always true</returns>
        public override bool CanBeLoaded()
        {
            return true;
        }

        /// <summary>
        /// Can this function be executed?
        /// </summary>
        /// <returns>Always true</returns>
        public override bool CanExecute()
        {
            return true;
        }
    }
}
