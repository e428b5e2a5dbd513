using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// Internal test function that only appears when a debugger is attached.
    /// </summary>
    [FunctionDescription("Função interna de teste")]
    internal class TEST : XDFunction
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets the function properties
        /// </summary>
        /// <returns>Function properties</returns>
        public FunctionProperties GetFunctionProperties()
        {
            return new TestFunctionProperties();
        }

        /// <summary>
        /// Gets the function name
        /// </summary>
        /// <returns>Function name</returns>
        public string GetFunctionName()
        {
            return "TEST";
        }

        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            
        }

        #endregion

        /// <summary>
        /// Test function's properties
        /// </summary>
        private class TestFunctionProperties : FunctionProperties
        {
            /// <summary>
            /// This function can be loaded if the debugger is attached
            /// </summary>
            /// <returns>True if debugger attached, otherwise false</returns>
            public override bool CanBeLoaded()
            {
                // Without a debugger the function is not loaded, so the button does not appear in
                // normal use.
                return System.Diagnostics.Debugger.IsAttached;
            }

            /// <summary>
            /// The button is enabled according to where debugger is attached
            /// </summary>
            /// <returns>True if debugger attached, otherwise false</returns>
            public override bool CanExecute()
            {
                // Checked again at run time, because a debugger can be detached after the function
                // was loaded.
                return System.Diagnostics.Debugger.IsAttached;
            }
        }
    }
}
