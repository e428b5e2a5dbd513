using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// CancelarUltimaVendaStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class CancelarUltimaVendaStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoDeAtivacao { get; set; }
        public string Chave { get; set; }
        public string DadosCancelamento { get; set; }

        public string Result { get; set; }

        public CancelarUltimaVendaStr()
        {
        }

        public CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            this.NSessao = nSessao;
            this.CodigoDeAtivacao = codigoDeAtivacao;
            this.Chave = chave;
            this.DadosCancelamento = dadosCancelamento;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).CancelarUltimaVendaStr(NSessao, CodigoDeAtivacao, Chave, DadosCancelamento);
        }
    }
}
