/*
 * Wraps a DelegateCommand as a WPF ICommand for retail point-of-sale buttons, adding display data,
 * a permission gate and an optional command run first. CanExecute decides availability from
 * offline state, the static ReceiptRetail.IsOpen flag and per-user action permissions named
 * "xdRetail_" plus the command id; Execute repeats that gate before delegating and logs the call
 * when function logging is on.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Views.POS;
using static RalnoRa.Utils.Localization;
using System;
using System.Windows.Input;

namespace RalnoRa.GC.Views.POS
{
    public class PosCommand : ICommand
    {
        #region Properties

        public string Id { get; set; }
        public string Picture { get; set; }
        public string Caption { get; set; }
        public CommandParameter Parameter { get; set; }
        public DelegateCommand<CommandParameter> Command { get; set; }
        /// <summary>
        /// Executed at the start of Execute, ahead of Command and with its own Parameter, even if
        /// Command is then refused.
        /// </summary>
        public PosCommand AfterCommand { get; set; }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Checks run in order: the ledger command depends only on being online, then an open
        /// receipt allows only cancel and save, and only then is the user's permission tested. With
        /// no receipt open, a null Command counts as executable.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (Command != null && Command.Id == "businessAccountLedger")
            {
                return !RalnoRa.Utils.GlobalVars.IsOffline;
            }

            if (ReceiptRetail.IsOpen)
            {
                if (Command != null && (Command.Id == "cancel" || Command.Id == "save"))
                {
                    return true;
                }
                return false;
            }

            if (Command != null)
            {
                if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission("xdRetail_" + Command.Id))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, so WPF re-asks CanExecute on its own requery
        /// cycle rather than when IsOpen or permissions change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (parameter is string)
            {
                if (!string.IsNullOrEmpty(parameter.ToString()) && !RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission("xdRetail_" + parameter.ToString()))
                {
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                    return;
                }
            }
            
            if (AfterCommand != null)
            {
                AfterCommand.Execute(AfterCommand.Parameter);
            }

            if (Command != null)
            {
                CommandParameter commandParameter = null;

                // A non-null argument that is not already a CommandParameter is wrapped from its
                // ToString text; null stays null.
                if (parameter != null)
                {
                    if (parameter is CommandParameter)
                        commandParameter = parameter as CommandParameter;
                    else
                        commandParameter = new CommandParameter(parameter.ToString());
                }

                if (CanExecute(commandParameter))
                {
                    Command.Execute(commandParameter);

                    if (RalnoRa.Utils.GlobalVars.GDPR.UseFunctionLog)
                    {
                        RalnoRa.Utils.ApplicationLogger.Log(Command.Id, "Retail");
                    }                   

                }
            }
        }

        #endregion
    }
}
