using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// AssociarAssinaturaStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class AssociarAssinaturaStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string Codativacao { get; set; }
        public string CNPJvalue { get; set; }
        public string AssinaturaCNPJs { get; set; }

        public string Result { get; set; }

        public AssociarAssinaturaStr()
        {
        }

        public AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            this.NSessao = nSessao;
            this.Codativacao = codativacao;
            this.CNPJvalue = CNPJvalue;
            this.AssinaturaCNPJs = assinaturaCNPJs;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).AssociarAssinaturaStr(NSessao, Codativacao, CNPJvalue, AssinaturaCNPJs);
        }
    }
}
