using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// AbreSerialSATMInt of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class AbreSerialSATMInt : ICommandWithResult<int>
    {
        public event EventHandler CanExecuteChanged;

        public int CommPort { get; set; }
        public int Baud { get; set; }
        public int NBits { get; set; }
        public int Paridade { get; set; }
        public int NStops { get; set; }

        public int Result { get; set; }

        public AbreSerialSATMInt()
        {
        }

        public AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            this.CommPort = commPort;
            this.Baud = baud;
            this.NBits = nBits;
            this.Paridade = paridade;
            this.NStops = nStops;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).AbreSerialSATMInt(CommPort, Baud, NBits, Paridade, NStops);
        }
    }
}
