using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// Base64ToAsciiStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class Base64ToAsciiStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public string Result { get; set; }

        public Base64ToAsciiStr()
        {
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).Base64ToAsciiStr();
        }
    }
}
