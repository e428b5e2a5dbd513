/*
 * Calls APAGA on the shared item selection instance for the main window's current board and
 * employee, then sets the grid selection from the row recorded before the call. Execution depends
 * on the employee's permissions, and the result of that check is kept in the properties object for
 * the message shown when execution is refused.
 */
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46437)]
    public class Erase : XDFunction
    {
        private EraseProperties _properties;

        public class EraseProperties : FunctionProperties
        {
            public string _unableToExecuteMessage;

            public override bool CanBeLoaded() => true;

            public override bool CanExecute()
            {
                // An employee number that is not in the list yields null, and the condition below
                // then allows execution.
                UserBE userBE = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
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

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            int selectedRow = functionPanel.dataGridListView.SelectedRow;
            ItemsSelectionWT.GetInstance().APAGA(functionPanel.mainWindow.GetCurrentBoardNumber(), functionPanel.mainWindow.GetCurrentEmployeeNumber());
            // Example: a row index of 3 recorded before the call becomes 2 and index 0 stays 0. A
            // negative index leaves the selection as it is after the call.
            if (selectedRow > 0)
            {
                functionPanel.dataGridListView.SelectedRow = selectedRow - 1;
            }
            else if (selectedRow == 0)
            {
                functionPanel.dataGridListView.SelectedRow = 0;
            }
        }

        public string GetFunctionName() => Language.Translate(46446);

        public FunctionProperties GetFunctionProperties() => _properties ??= new EraseProperties();
    }
}
