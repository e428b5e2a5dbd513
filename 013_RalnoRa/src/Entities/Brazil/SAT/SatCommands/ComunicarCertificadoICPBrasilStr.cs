using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.Brazil.SAT.SatCommands
{
    /// <summary>
    /// ComunicarCertificadoICPBrasilStr of the SAT library, sent to the terminal that holds the SAT device. The arguments
    /// travel as properties (JSON); the server runs it on its DLL caller and the reply carries
    /// Result back.
    /// </summary>
    public class ComunicarCertificadoICPBrasilStr : ICommandWithResult<string>
    {
        public event EventHandler CanExecuteChanged;

        public int NSessao { get; set; }
        public string CodigoDeAtivacao { get; set; }
        public string Certificado { get; set; }

        public string Result { get; set; }

        public ComunicarCertificadoICPBrasilStr()
        {
        }

        public ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            this.NSessao = nSessao;
            this.CodigoDeAtivacao = codigoDeAtivacao;
            this.Certificado = Certificado;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is ISatDllCall;
        }

        public void Execute(object parameter)
        {
            Result = ((ISatDllCall)parameter).ComunicarCertificadoICPBrasilStr(NSessao, CodigoDeAtivacao, Certificado);
        }
    }
}
