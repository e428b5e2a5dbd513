/*
 * Wraps a native SAT library loaded from a relative DLL path and exposes each exported function as
 * a managed method that returns the native reply as a string. Every Str method passes its
 * arguments unchanged to a Cdecl import. It then copies the returned ANSI text into a managed
 * string with Marshal.PtrToStringAnsi. Session numbers come from a class-wide Random guarded by a
 * lock, not from the library. Base64ToAsciiStr, AbreSerialSATMInt and CloseSerialCall never call
 * the library and return fixed results.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
    /// <summary>
    /// Implements ISatDllCall and ITransactionalOperationClient on top of SatClientBase. The
    /// imports, the path constant and the Random are all static, so every instance of this class
    /// shares them.
    /// </summary>
    public class EasySatDllCaller : Entities.Brazil.SAT.SatClientBase, ISatDllCall, Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// The same constant feeds every DllImport below and DllFileName, so editing it retargets
        /// all of them at once. The library is only loaded when the first import is called, so a
        /// wrong path shows up then as DllNotFoundException, not when the object is built.
        /// </summary>
        private const string _dllName = @"..\..\dep\sat\EASYSATSAT.dll";

        /// <summary>
        /// Cdecl here, unlike the StdCall imports in Elgin2DllCaller and ElginDllCaller. The
        /// convention has to match how the DLL exports its functions, or 32-bit calls leave the
        /// stack unbalanced. Strings use the default ANSI marshalling and go out as null-terminated
        /// buffers.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "AssociarAssinatura", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

        [DllImport(_dllName, EntryPoint = "AtivarSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

        [DllImport(_dllName, EntryPoint = "AtualizarSoftwareSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "BloquearSAT", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, EntryPoint = "CancelarUltimaVenda", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName, EntryPoint = "ComunicarCertificadoICPBRASIL", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

        [DllImport(_dllName, EntryPoint = "ConfigurarInterfaceDeRede", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

        /// <summary>
        /// Takes two session numbers: the first identifies this call, like in every import, and the
        /// third is a separate value that ConsultarNumeroSessaoStr fills from its numeroSessao.
        /// </summary>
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

        /// <summary>
        /// Parameters reach the native function by position only. Their order here must follow the
        /// export exactly, and renaming them on the C# side changes nothing in marshalling.
        /// </summary>
        [DllImport(_dllName, EntryPoint = "TrocarCodigoDeAtivacao", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

        /// <summary>
        /// Returns the raw relative path as written, not a resolved full path.
        /// </summary>
        public string DllFileName { get { return _dllName; } }


        /// <summary>
        /// Returns an empty string without calling native code, because this class declares no
        /// Base64ToAscii import.
        /// </summary>
        public string Base64ToAsciiStr()
        {
            return string.Empty;
        }

        /// <summary>
        /// Same shape as every Str wrapper below. The native call runs first, then PtrToStringAnsi
        /// copies bytes from the returned pointer up to the first null into a new managed string. A
        /// zero pointer gives null, not an exception.
        /// </summary>
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo));
        }

        /// <summary>
        /// Static, so it is shared by all EasySatDllCaller instances and seeded once when the class
        /// is initialized. It is separate from the Random fields in the other caller classes.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            // Random is not thread-safe, so concurrent callers serialize on this lock to keep its
            // internal state consistent.
            lock (_sessionRandom)
            {
                // The upper bound is exclusive, so results run from 1 to 99998. A session number
                // is never 0, has at most five digits, and can repeat across calls.
                return _sessionRandom.Next(1, 99999);
            }
        }

        /// <summary>
        /// subComando lands in the native tipoCert slot and cUF in uf; the names differ, but
        /// position decides the match.
        /// </summary>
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
            return Marshal.PtrToStringAnsi(EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda));
        }

        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            // chave and dadosCancelamento map to the import's chave and dadoscancel by position,
            // after the activation code.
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
            // numeroSessao goes into the third native parameter and stays distinct from nSessao,
            // which numbers this call itself.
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

        /// <summary>
        /// Returns -1 without opening anything, since this class declares no serial import.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            return -1;
        }

        /// <summary>
        /// Does nothing and returns at once; no serial handle exists in this class to close.
        /// </summary>
        public void CloseSerialCall()
        {
            return;
        }
    }
}
