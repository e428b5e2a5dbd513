using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// TrocarCodigoDeAtivacaoStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class TrocarCodigoDeAtivacaoStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoAtivacao { get; set; }
        public int Opcao { get; set; }
        public string NovoCodigo { get; set; }
        public string ConfNovoCodigo { get; set; }

        public string Result { get; set; }

        public TrocarCodigoDeAtivacaoStr()
        {
        }

        public TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            this.NSessao = nSessao;
            this.CodigoAtivacao = CodigoAtivacao;
            this.Opcao = opcao;
            this.NovoCodigo = novoCodigo;
            this.ConfNovoCodigo = confNovoCodigo;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).TrocarCodigoDeAtivacaoStr(NSessao, CodigoAtivacao, Opcao, NovoCodigo, ConfNovoCodigo);
        }
    }
}
