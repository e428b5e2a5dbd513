/*
 * Forwards to PAG_T on the shared item selection instance, and the current employee's permissions
 * decide whether it may run.
 */
using System.Linq;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46443)]
    public class PagT : XDFunction
    {
        private PagTProperties _properties;

        public class PagTProperties : FunctionProperties
        {
            private string _unableToExecuteMessage;

            public override bool CanBeLoaded() => true;

            /// <summary>
            /// Looks up the current employee by number. Execution is refused only when that
            /// employee exists and holds neither Remove_Board nor Full_Control, and the refusal
            /// text is kept for UnableToExecuteMessage.
            /// </summary>
            public override bool CanExecute()
            {
                var userBE = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                if (userBE != null && !Function.ValidatePermission(userBE, Permission.Remove_Board) && !Function.ValidatePermission(userBE, Permission.Full_Control))
                {
                    _unableToExecuteMessage = Language.Translate(57);
                    return false;
                }
                else
                {
                    // A successful check clears any message left from an earlier refusal.
                    _unableToExecuteMessage = "";
                    return true;
                }
            }

            public override string UnableToExecuteMessage => _unableToExecuteMessage;
        }

        /// <summary>
        /// The panel and the button parameter are not used.
        /// </summary>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => ItemsSelectionWT.GetInstance().PAG_T();

        public string GetFunctionName() => Language.Translate(46455);

        public FunctionProperties GetFunctionProperties() => _properties ?? (_properties = new PagTProperties());
    }
}
