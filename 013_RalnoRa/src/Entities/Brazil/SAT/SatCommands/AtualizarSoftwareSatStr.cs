using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// AtualizarSoftwareSatStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class AtualizarSoftwareSatStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoAtivacao { get; set; }

        public string Result { get; set; }

        public AtualizarSoftwareSatStr()
        {
        }

        public AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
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
            Result = ((ISatDllCall)parameter).AtualizarSoftwareSatStr(NSessao, CodigoAtivacao);
        }
    }
}
