using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// ConsultarStatusOperacionalStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class ConsultarStatusOperacionalStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoDeAtivacao { get; set; }

        public string Result { get; set; }

        public ConsultarStatusOperacionalStr()
        {
        }

        public ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            this.NSessao = nSessao;
            this.CodigoDeAtivacao = codigoDeAtivacao;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).ConsultarStatusOperacionalStr(NSessao, CodigoDeAtivacao);
        }
    }
}
