using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// ConsultarNumeroSessaoStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class ConsultarNumeroSessaoStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodAtivacao { get; set; }
        public int NumeroSessao { get; set; }

        public string Result { get; set; }

        public ConsultarNumeroSessaoStr()
        {
        }

        public ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            this.NSessao = nSessao;
            this.CodAtivacao = CodAtivacao;
            this.NumeroSessao = numeroSessao;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).ConsultarNumeroSessaoStr(NSessao, CodAtivacao, NumeroSessao);
        }
    }
}
