/*
 * Availability rules shared by the terminal functions: they load only while the TPA license module
 * is active and execute only when terminal settings and a current terminal configuration exist.
 */
using RalnoRa.Business;
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.InjectedFunctions
{
    public class TPAProperties : FunctionProperties
    {
        public override bool CanBeLoaded()
        {
            return SolroMex.IsModuleActive(LicenseModules.TPA);
        }

        public override bool CanExecute()
        {
            // Each null test guards the member access after it, and HasConfiguredMachine is
            // checked before Current is read.
            if (IniFile.TerminalConfiguration != null &&
                IniFile.TerminalConfiguration.TerminalMisc != null &&
                TpaMachine.HasConfiguredMachine &&
                TpaMachine.Current.CurrentConfig != null)
                return true;

            return false;
        }

        public override string UnableToExecuteMessage => "Para utilizar esta função é necessário ter a configuração ao TPA ativa";
    }
}
