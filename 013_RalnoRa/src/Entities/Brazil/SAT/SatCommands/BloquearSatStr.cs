using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// BloquearSatStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class BloquearSatStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoAtivacao { get; set; }

        public string Result { get; set; }

        public BloquearSatStr()
        {
        }

        public BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            this.NSessao = nSessao;
            this.CodigoAtivacao = CodigoAtivacao;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).BloquearSatStr(NSessao, CodigoAtivacao);
        }
    }
}
