using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// GeraNumeroSessaoInt of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class GeraNumeroSessaoInt : ICommandWithResult<int>
    {
        public event EventHandler CanExecuteChanged;

        public int Result { get; set; }

        public GeraNumeroSessaoInt()
        {
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).GeraNumeroSessaoInt();
        }
    }
}
