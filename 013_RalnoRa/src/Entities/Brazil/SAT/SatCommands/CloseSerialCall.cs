using System;
using System.Windows.Input;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// CloseSerialCall of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class CloseSerialCall : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public CloseSerialCall()
        {
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            ((ISatDllCall)parameter).CloseSerialCall();
        }
    }
}
