/*
 * Exposes the SAT library CONTROLIDSAT.dll through P/Invoke, with the same wrapper shape as the
 * other SAT caller. Each public ...Str method forwards its arguments to the matching export and
 * copies the returned char pointer into a managed string with Marshal.PtrToStringAnsi.
 * GeraNumeroSessaoInt supplies random session numbers for the first argument of every call. Unlike
 * the other caller, all imports here are public and use Cdecl, and session numbers come from a
 * narrower range. The serial-port members only return -1 or return at once.
 */
using System;
using System.Runtime.InteropServices;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Utils;

namespace RalnoRa
{
    public class ControlIdDllCaller : SatClientBase, ISatDllCall, ITransactionalOperationClient
    {

        /// <summary>
        /// Relative path. The library loads on the first extern call, so a missing file shows up
        /// there as DllNotFoundException.
        /// </summary>
        const string _dllName = @"..\..\dep\sat\CONTROLIDSAT.dll";

        /// <summary>
        /// These externs are public, so other code can call them directly and get the raw IntPtr
        /// instead of a string. String arguments are marshalled as ANSI char pointers by default.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);
        /// <summary>
        /// tipoCert receives the value that the AtivarSatStr wrapper calls subComando.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);
        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);
        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);
        /// <summary>
        /// Imported with Cdecl, unlike the StdCall import of the same export in the other caller.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);
        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);
        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);
        [DllImport(_dllName, EntryPoint = "ConsultarNumeroSessao", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);
        [DllImport(_dllName, EntryPoint = "ConsultarSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarSAT(int sessao);
        [DllImport(_dllName, EntryPoint = "ConsultarStatusOperacional", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);
        [DllImport(_dllName, EntryPoint = "DesbloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);
        [DllImport(_dllName, EntryPoint = "EnviarDadosVenda", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EnviarDadosVenda(int sessao, string cod, string dados);
        [DllImport(_dllName, EntryPoint = "ExtrairLogs", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);
        [DllImport(_dllName, EntryPoint = "TesteFimAFim", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, String nova_senha, String conf_senha);

        /// <summary>
        /// Reports the same relative path the imports use.
        /// </summary>
        public string DllFileName => _dllName;

        /// <summary>
        /// Returns an empty string without calling the library.
        /// </summary>
        public string Base64ToAsciiStr()
        {
            return string.Empty;
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            // PtrToStringAnsi returns null for a null pointer and otherwise a managed copy; the
            // native buffer is not freed here.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// Static, so all instances share one sequence.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        /// <summary>
        /// The upper bound is exclusive, giving 1 to 99998, a narrower range than the Bematech
        /// wrapper.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            // Locked because System.Random is not thread-safe under concurrent calls.
            lock (_sessionRandom)
            {
                return _sessionRandom.Next(1, 99999);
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
            // The sale data is passed through unchanged; parsing the reply is left to the caller.
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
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
            // The first session number identifies this request, and numeroSessao names the earlier
            // session being queried.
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
        /// Nothing to close, because no serial port is opened.
        /// </summary>
        public void CloseSerialCall()
        {
        }
    }
}
