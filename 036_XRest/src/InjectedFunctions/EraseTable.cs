/*
 * Forwards to APAGA_MESA on the shared item selection instance. The same permission rule as the
 * single-row Erase function decides whether it may run.
 */
using System.Linq;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46439)]
    public class EraseTable : XDFunction
    {
        private EraseTableProperties _properties;

        public class EraseTableProperties : FunctionProperties
        {
            private string _unableToExecuteMessage;

            public override bool CanBeLoaded() => true;

            /// <summary>
            /// Allowed when the current employee is not in the employee list or holds Add_TK or
            /// Full_Control. A refusal stores a translated message, which UnableToExecuteMessage
            /// returns until the next call.
            /// </summary>
            public override bool CanExecute()
            {
                var userBE = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                if (userBE != null && !Function.ValidatePermission(userBE, Permission.Add_TK) && !Function.ValidatePermission(userBE, Permission.Full_Control))
                {
                    _unableToExecuteMessage = Language.Translate(57);
                    return false;
                }
                else
                {
                    _unableToExecuteMessage = "";
                    return true;
                }
            }

            public override string UnableToExecuteMessage => _unableToExecuteMessage;
        }

        /// <summary>
        /// Ignores the panel and the button parameter and acts on the shared instance from
        /// GetInstance.
        /// </summary>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => ItemsSelectionWT.GetInstance().APAGA_MESA();

        public string GetFunctionName() => Language.Translate(46447);

        public FunctionProperties GetFunctionProperties() => _properties ??= new EraseTableProperties();
    }
}
