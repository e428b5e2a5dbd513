using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// ConsultarSatStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class ConsultarSatStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int Sessao { get; set; }

        public string Result { get; set; }

        public ConsultarSatStr()
        {
        }

        public ConsultarSatStr(int sessao)
        {
            this.Sessao = sessao;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).ConsultarSatStr(Sessao);
        }
    }
}
