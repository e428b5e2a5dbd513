/*
 * Wraps a parameterless Action as an ICommand that can always execute. The command parameter is
 * ignored, and any exception thrown by the action is caught and not rethrown.
 */
using System;
using System.Windows.Input;

namespace RalnoRa.GC.Views.Spreadsheet
{
	public class SpreadsheetCommand : ICommand
	{
		#region Vars

		private Action _action;

		#endregion

		#region c'tor

		public SpreadsheetCommand(Action action)
		{
			_action = action;
		}

		#endregion

		#region ICommand

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;

		public void Execute(object parameter)
		{
			try
			{
				_action.Invoke();
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}
}
