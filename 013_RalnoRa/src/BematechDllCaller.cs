/*
 * Exposes the SAT library BEMASAT.dll through P/Invoke. Each extern maps one export of the
 * library. Each public ...Str method passes its arguments through unchanged and turns the returned
 * char pointer into a managed string with Marshal.PtrToStringAnsi, leaving the caller to interpret
 * the reply. GeraNumeroSessaoInt supplies random values for the session argument that every device
 * call takes first. The serial-port members only return -1 or return at once, and Base64ToAsciiStr
 * returns an empty string without calling the library.
 */
using System;
using System.Runtime.InteropServices;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Utils;

namespace RalnoRa
{
    public class BematechDllCaller : SatClientBase, ISatDllCall,ITransactionalOperationClient
    {
        /// <summary>
        /// Relative path. The library loads on the first extern call, so a missing file surfaces
        /// there as DllNotFoundException, not when the object is created.
        /// </summary>
        const string _dllName = @"..\..\dep\sat\BEMASAT.dll";

        /// <summary>
        /// These externs are private, so code outside this class reaches the library only through
        /// the ...Str wrappers. String arguments are marshalled as ANSI char pointers, which is the
        /// DllImport default.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs);
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF);
        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);
        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);
        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.StdCall)]//Happened to fail with cdecl.
        static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);
        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao, string Certificado);
        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao, string DadosConfiguracao);
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);
        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarSAT(int sessao);
        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);
        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);
        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);
        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);
        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo);

        /// <summary>
        /// Reports the same relative path the imports use.
        /// </summary>
        public string DllFileName => _dllName;

        public string Base64ToAsciiStr()
        {
            return string.Empty;
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            // PtrToStringAnsi copies the native text into a new managed string and returns null
            // for a null pointer; the native buffer is not released here.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// Static, so every instance draws from one shared sequence.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        /// <summary>
        /// Random.Next excludes the upper bound, so the range is 1 to 999998.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            // System.Random is not thread-safe; the lock stops concurrent callers from corrupting
            // its state.
            lock (_sessionRandom)
            {
                return _sessionRandom.Next(1, 999999);
            }
        }

        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            return Marshal.PtrToStringAnsi(AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF));
        }

        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            return Marshal.PtrToStringAnsi(ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado));
        }

        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            // The sale data goes to the device untouched, and the returned text is the device's
            // raw reply.
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            // This is the only wrapper whose import uses StdCall; the arguments still go in the
            // usual order, session first.
            return Marshal.PtrToStringAnsi(CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento));
        }

        public string ConsultarSatStr(int sessao)
        {
            return Marshal.PtrToStringAnsi(ConsultarSAT(sessao));
        }

        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return Marshal.PtrToStringAnsi(TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            return Marshal.PtrToStringAnsi(ConsultarStatusOperacional(nSessao, codigoDeAtivacao));
        }

        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            // nSessao identifies this request, while numeroSessao is the earlier session being
            // looked up.
            return Marshal.PtrToStringAnsi(ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao));
        }

        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            return Marshal.PtrToStringAnsi(ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao));
        }

        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            return Marshal.PtrToStringAnsi(AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs));
        }

        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(AtualizarSoftwareSAT(nSessao, CodigoAtivacao));
        }

        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(ExtrairLogs(nSessao, CodigoAtivacao));
        }


        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(BloquearSAT(nSessao, CodigoAtivacao));
        }

        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return Marshal.PtrToStringAnsi(DesbloquearSAT(nSessao, CodigoAtivacao));
        }

        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            // Returns -1 without opening any port.
            return -1;
        }

        /// <summary>
        /// Nothing to close, because no serial port is ever opened here.
        /// </summary>
        public void CloseSerialCall()
        {
        }
}

}
