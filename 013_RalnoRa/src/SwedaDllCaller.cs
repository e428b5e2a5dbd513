/*
 * Binds the ISatDllCall contract to a second vendor library using the same call-and-copy pattern:
 * each wrapper invokes one import and turns the returned pointer into a managed string with
 * Marshal.PtrToStringAnsi. Only the activation-code change runs its strings through
 * ConverterToUTF8 first, and every other call forwards its arguments untouched. Base64ToAsciiStr
 * and AbreSerialSATMInt answer locally without calling the library. Session numbers come from a
 * static random generator guarded by a lock.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using RalnoRa.Utils;

namespace RalnoRa
{
    public class SwedaDllCaller : RalnoRa.Entities.Brazil.SAT.SatClientBase, ISatDllCall, RalnoRa.Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// This is a relative path resolved when an import is first invoked. Until then, a missing
        /// file goes unnoticed.
        /// </summary>
        private const string _dllName = "..\\..\\dep\\sat\\SWEDADLL.dll";

        /// <summary>
        /// These imports are public, so other code can call the raw entry points directly and
        /// receive the unconverted IntPtr.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AssociarAssinatura(int sessao, string cod, string cnpj, string sign_cnpj);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtivarSAT(int sessao, int tipoCert, string cod_Ativacao, string cnpj, int uf);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AtualizarSoftwareSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr BloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ComunicarCertificadoICPBRASIL(int sessao, string cod, string csr);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConfigurarInterfaceDeRede(int sessao, string cod, string xmlConfig);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(int sessao, string cod, int sessao_a_ser_consultada);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarSAT(int sessao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(int sessao, string cod);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DesbloquearSAT(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(int sessao, string cod, string dados);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ExtrairLogs(int sessao, string cod_ativacao);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TesteFimAFim(int sessao, string cod, string dados);

        [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr TrocarCodigoDeAtivacao(int sessao, string cod_ativacao, int opcao, string nova_senha, string conf_senha);

        public string DllFileName => _dllName;

        /// <summary>
        /// Encodes the text as UTF-16, converts those bytes to UTF-8, then decodes them with
        /// Encoding.Default, whose code page depends on the platform and machine settings. For
        /// ASCII-only input each step keeps one byte per character, so "123456789" comes back
        /// unchanged. A character such as é becomes two UTF-8 bytes, which decode as two separate
        /// characters under a single-byte default code page.
        /// </summary>
        private string ConverterToUTF8(string dados)
        {
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(dados);
            byte[] asciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);
            return Encoding.Default.GetString(asciiBytes);
        }

        public string Base64ToAsciiStr()
        {
            // Returns an empty string without calling the library. Unlike the pointer-based
            // wrappers, it never returns null.
            return string.Empty;
        }

        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            // All three code strings are converted before ANSI marshalling. Where Encoding.Default
            // is UTF-8, the conversion returns the same text, so the effect depends on the
            // machine.
            return Marshal.PtrToStringAnsi(TrocarCodigoDeAtivacao(nSessao, ConverterToUTF8(CodigoAtivacao), opcao, ConverterToUTF8(novoCodigo), ConverterToUTF8(confNovoCodigo)));
        }

        /// <summary>
        /// Each vendor class declares its own static generator, so this one is shared only among
        /// instances of this class.
        /// </summary>
        private static readonly Random _sessionRandom = new Random();

        public int GeraNumeroSessaoInt()
        {
            // Random is not thread-safe, so callers on different threads take turns on this lock.
            lock (_sessionRandom)
            {
                // The exclusive upper bound gives values from 1 to 999998, a wider range than the
                // Nitere caller's 1 to 99998.
                return _sessionRandom.Next(1, 999999);
            }
        }

        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            // Unlike TrocarCodigoDeAtivacaoStr, this call marshals the activation code as-is,
            // without ConverterToUTF8.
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
            // nSessao numbers this call, and numeroSessao is the earlier session being looked up.
            // The two must not be swapped.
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
            // Returns 0 without opening anything. All five arguments are ignored.
            return 0;
        }

        public void CloseSerialCall()
        {
            
        }
    }
}
