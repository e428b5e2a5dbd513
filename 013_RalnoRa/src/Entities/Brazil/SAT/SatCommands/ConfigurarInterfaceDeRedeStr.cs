using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// ConfigurarInterfaceDeRedeStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class ConfigurarInterfaceDeRedeStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoDeAtivacao { get; set; }
        public string DadosConfiguracao { get; set; }

        public string Result { get; set; }

        public ConfigurarInterfaceDeRedeStr()
        {
        }

        public ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            this.NSessao = nSessao;
            this.CodigoDeAtivacao = codigoDeAtivacao;
            this.DadosConfiguracao = DadosConfiguracao;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).ConfigurarInterfaceDeRedeStr(NSessao, CodigoDeAtivacao, DadosConfiguracao);
        }
    }
}
