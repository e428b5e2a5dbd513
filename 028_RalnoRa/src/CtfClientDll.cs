using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalnoRa
{
    public class CTFClientDll
    {
        /// <summary>
        /// Every entry point below is bound by name to this native library, so the DLL must be
        /// loadable from the process search path or each first call throws DllNotFoundException.
        /// </summary>
        private const string ctfClient = "ctfclient.dll";

        [DllImport(ctfClient, EntryPoint = "iniciaClientCTF")]
        public static extern void iniciaClientCTF(StringBuilder resultado, string terminal, string versao_ac, string nome_ac, string num_sites, string lista_ips, string criptografia, string log, string interativo, string parametros);

        /// <summary>
        /// Plain string arguments are only read by the DLL; the outcome comes back solely through
        /// the resultado buffer.
        /// </summary>
        [DllImport(ctfClient, EntryPoint = "iniciaTransacaoCTF")]
        public static extern void iniciaTransacaoCTF(StringBuilder resultado, string operacao, string valor, string num_doc, string data_cli, string num_trans);

        [DllImport(ctfClient, EntryPoint = "iniciaTransacaoCTFext")]
        public static extern void iniciaTransacaoCTFext(StringBuilder resultado, string operacao, string valor, string num_doc, string data_cli, string num_trans, string dados);

        /// <summary>
        /// All six arguments are StringBuilder because the DLL writes the next command, sub-field
        /// number and data back into them; callers must size each buffer before the call or the
        /// native write has no room.
        /// </summary>
        [DllImport(ctfClient, EntryPoint = "continuaTransacaoCTF")]
        public static extern void continuaTransacaoCTF(StringBuilder resultado, StringBuilder comando, StringBuilder num_sc, StringBuilder p_sc, StringBuilder tam_sc, StringBuilder aux);

        /// <summary>
        /// Type StringBuilder (mutable string) is used instead of string (immutable string) to specify that the parameters are also modified by the DLL
        /// StringBuilder is similar to unsigned char * meaning the content is modified
        /// When any type of string (immutable) is used, the DLL only reads from the string
        /// </summary>
        [DllImport(ctfClient, EntryPoint = "finalizaTransacaoCTF")]
        public static extern void finalizaTransacaoCTF(StringBuilder resultado, string confirmar, string num_trans, string data_cli);
    }
}
