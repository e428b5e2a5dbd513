using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// AtivarSatStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class AtivarSatStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public int SubComando { get; set; }
        public string CodigoDeAtivacao { get; set; }
        public string CNPJ { get; set; }
        public int CUF { get; set; }

        public string Result { get; set; }

        public AtivarSatStr()
        {
        }

        public AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            this.NSessao = nSessao;
            this.SubComando = subComando;
            this.CodigoDeAtivacao = codigoDeAtivacao;
            this.CNPJ = CNPJ;
            this.CUF = cUF;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).AtivarSatStr(NSessao, SubComando, CodigoDeAtivacao, CNPJ, CUF);
        }
    }
}
