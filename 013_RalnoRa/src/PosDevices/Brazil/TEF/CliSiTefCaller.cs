/*
 * Wraps the CliSiTef native library, which runs interactive electronic payment functions through
 * the SiTef service, behind four managed calls. The constructor picks a 32-bit or 64-bit binding
 * once, and every public method forwards to it after turning managed values into the strings the
 * library takes. A transaction is expected to run as one configuration call, then a start call,
 * then repeated resume calls that trade a text buffer with the library, then a finish call that
 * confirms or undoes it. Both bindings declare the same four entry points and differ only in the
 * DLL path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using RalnoRa.Entities.Brazil.Tef;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// Holds no state besides the chosen binding, so one instance can serve any number of
    /// transactions run one after another.
    /// </summary>
    public class CliSiTefCaller
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so the process bitness read at
        /// construction decides which DLL is used for this instance's whole life.
        /// </summary>
        private readonly CliSiTefNative _currentCliSiTefNative;

        /// <summary>
        /// Only the wrapper is picked here. DllImport resolves the library on the first call to an
        /// extern method, so a missing or wrong-bitness DLL shows up as an exception from the first
        /// public call, not from this constructor.
        /// </summary>
        public CliSiTefCaller()
        {
            CliSiTefNative native;

            if (!Environment.Is64BitProcess)
            {
                native = new CliSiTefNative32();
            }
            else
            {
                native = new CliSiTefNative64();
            }

            _currentCliSiTefNative = native;
        }

        /// <summary>
        /// Sends the server address, store id and terminal id from the config, with "0" in the
        /// reserved slot, and returns the library's result code unchanged.
        /// </summary>
        public int SetUpSiTefServer(SiTefConfig siTefConfig, string extraParams = "[]")
        {
            return _currentCliSiTefNative.ConfiguraIntSiTefInterativoExImpl(siTefConfig.SiTefServerIP, siTefConfig.StoreId, siTefConfig.TerminalId, "0", extraParams);
        }

        /// <summary>
        /// Passes the sale moment as separate date and time strings; for example, 2:05:09 PM on the
        /// 3rd of March of a year Y becomes "Y0303" in yyyyMMdd form and "140509".
        /// </summary>
        public int StartSiTefFunction(int functionId, decimal amount, int transactionId, DateTime saleDate, string userName, string extraParams = "[]")
        {
            var date = saleDate.ToString("yyyyMMdd");
            var time = saleDate.ToString("HHmmss");

            // A null user name is passed on as null; a name longer than 20 characters keeps only
            // its first 20.
            if (userName != null && userName.Length > 20)
            {
                userName = userName.Substring(0, 20);
            }

            // With the "0.00" format, 12.5 becomes "12.50" (the separator follows the current
            // culture), and the transaction id is sent as its decimal text.
            return _currentCliSiTefNative.IniciaFuncaoSiTefInterativoImpl(functionId, amount.ToString("0.00"), transactionId.ToString(),
                                                                          date, time, userName, extraParams);
        }

        /// <summary>
        /// Runs one step of the interactive loop: the command, field type and size limits come back
        /// through the out parameters, and the buffer carries text both ways.
        /// </summary>
        public int ResumeSiTefFunction(out int command, out long fieldType, out short minBufferSize, out short maxBufferSize, ref string buffer, int @continue)
        {
            const int initialBufferSize = 20000;
            // With no text to send, the library gets a 20000-byte array of zeros to write its
            // reply into.
            var castedBuffer = new byte[initialBufferSize];

            if (!string.IsNullOrEmpty(buffer))
            {
                // The array is the larger of the text's character count and 20000; the UTF-8 bytes
                // go at the start and the zero bytes after them end the text.
                castedBuffer = new byte[(buffer.Length > initialBufferSize ? buffer.Length : initialBufferSize)];
                Encoding.UTF8.GetBytes(buffer).CopyTo(castedBuffer, 0);
            }

            // The full array length is passed as the buffer size, so the library may fill any part
            // of it.
            var res = _currentCliSiTefNative.ContinuaFuncaoSiTefInterativoImpl(out command, out fieldType, out minBufferSize, out maxBufferSize, castedBuffer, castedBuffer.Length, @continue);
            // The array is decoded up to the reply's first null terminator.
            var replyLength = Array.IndexOf(castedBuffer, (byte)0);
            // If the reply fills the array with no zero byte, the whole array is decoded; the
            // result is trimmed of surrounding whitespace before it replaces the caller's string.
            buffer = Encoding.UTF8.GetString(castedBuffer, 0, replyLength < 0 ? castedBuffer.Length : replyLength).Trim();
            return res;
        }

        /// <summary>
        /// Closes the transaction that was started with the same transaction id and sale moment;
        /// the library's reply is not returned.
        /// </summary>
        public void FinishSiTefFunction(bool confirm, int transactionId, DateTime saleDate, string extraParams = "[]")
        {
            var date = saleDate.ToString("yyyyMMdd");
            var time = saleDate.ToString("HHmmss");

            // Convert.ToInt16 turns true into 1 and false into 0.
            _currentCliSiTefNative.FinalizaFuncaoSiTefInterativoImpl(Convert.ToInt16(confirm), transactionId.ToString(), date, time, extraParams);
        }

        #region Private Classes

        /// <summary>
        /// Gives both bindings one shape, so the public methods call through it without knowing
        /// which DLL is loaded.
        /// </summary>
        private abstract class CliSiTefNative
        {
            public abstract int ConfiguraIntSiTefInterativoExImpl(string IPSiTef, string IdLoja, string IdTerminal, string Reservado, string ParametrosAdicionais);

            public abstract int IniciaFuncaoSiTefInterativoImpl(int Funcao, string Valor, string CupomFiscal, string DataFiscal,
                                                                string HoraFiscal, string Operador, string ParamAdic);

            public abstract int ContinuaFuncaoSiTefInterativoImpl(out int Comando, out Int64 TipoCampo, out short TamMinimo,
                                                           out short TamMaximo, byte[] Buffer, int TamBuffer, int Continua);

            public abstract void FinalizaFuncaoSiTefInterativoImpl(Int16 Confirma, string CupomFiscal, string DataFiscal,
                                                           string HoraFiscal, string ParamAdic);
        }

        private class CliSiTefNative32 : CliSiTefNative
        {
            /// <summary>
            /// A relative path, resolved by the native loader at the time of the first call, not
            /// against this source file.
            /// </summary>
            private const string _dllName = "..\\..\\dep\\tef\\sitef\\x86\\CliSiTef32I.dll";

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int ConfiguraIntSiTefInterativoEx(string IPSiTef, string IdLoja, string IdTerminal, string Reservado, string ParametrosAdicionais);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int IniciaFuncaoSiTefInterativo(int Funcao, string Valor, string CupomFiscal, string DataFiscal,
                                                                string HoraFiscal, string Operador, string ParamAdic);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int ContinuaFuncaoSiTefInterativo(out int Comando, out Int64 TipoCampo, out short TamMinimo,
                                                           out short TamMaximo, byte[] Buffer, int TamBuffer, int Continua);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern void FinalizaFuncaoSiTefInterativo(Int16 Confirma, string CupomFiscal, string DataFiscal,
                                                           string HoraFiscal, string ParamAdic);

            public override int ConfiguraIntSiTefInterativoExImpl(string IPSiTef, string IdLoja, string IdTerminal, string Reservado, string ParametrosAdicionais)
            {
                return ConfiguraIntSiTefInterativoEx(IPSiTef, IdLoja, IdTerminal, Reservado, ParametrosAdicionais);
            }

            public override int IniciaFuncaoSiTefInterativoImpl(int Funcao, string Valor, string CupomFiscal, string DataFiscal, string HoraFiscal, string Operador, string ParamAdic)
            {
                return IniciaFuncaoSiTefInterativo(Funcao, Valor, CupomFiscal, DataFiscal, HoraFiscal, Operador, ParamAdic);
            }

            public override int ContinuaFuncaoSiTefInterativoImpl(out int Comando, out long TipoCampo, out short TamMinimo, out short TamMaximo, byte[] Buffer, int TamBuffer, int Continua)
            {
                return ContinuaFuncaoSiTefInterativo(out Comando, out TipoCampo, out TamMinimo, out TamMaximo, Buffer, TamBuffer, Continua);
            }

            public override void FinalizaFuncaoSiTefInterativoImpl(short Confirma, string CupomFiscal, string DataFiscal, string HoraFiscal, string ParamAdic)
            {
                FinalizaFuncaoSiTefInterativo(Confirma, CupomFiscal, DataFiscal, HoraFiscal, ParamAdic);
            }
        }

        /// <summary>
        /// Same entry points as the 32-bit binding; only the DLL path differs, and the constructor
        /// uses it only in a 64-bit process.
        /// </summary>
        private class CliSiTefNative64 : CliSiTefNative
        {
            private const string _dllName = "..\\..\\dep\\tef\\sitef\\x64\\CliSiTef64I.dll";

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int ConfiguraIntSiTefInterativoEx(string IPSiTef, string IdLoja, string IdTerminal, string Reservado, string ParametrosAdicionais);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int IniciaFuncaoSiTefInterativo(int Funcao, string Valor, string CupomFiscal, string DataFiscal,
                                                                string HoraFiscal, string Operador, string ParamAdic);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern int ContinuaFuncaoSiTefInterativo(out int Comando, out Int64 TipoCampo, out short TamMinimo,
                                                           out short TamMaximo, byte[] Buffer, int TamBuffer, int Continua);

            [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
            private static extern void FinalizaFuncaoSiTefInterativo(Int16 Confirma, string CupomFiscal, string DataFiscal,
                                                           string HoraFiscal, string ParamAdic);

            public override int ConfiguraIntSiTefInterativoExImpl(string IPSiTef, string IdLoja, string IdTerminal, string Reservado, string ParametrosAdicionais)
            {
                return ConfiguraIntSiTefInterativoEx(IPSiTef, IdLoja, IdTerminal, Reservado, ParametrosAdicionais);
            }

            public override int IniciaFuncaoSiTefInterativoImpl(int Funcao, string Valor, string CupomFiscal, string DataFiscal, string HoraFiscal, string Operador, string ParamAdic)
            {
                return IniciaFuncaoSiTefInterativo(Funcao, Valor, CupomFiscal, DataFiscal, HoraFiscal, Operador, ParamAdic);
            }

            public override int ContinuaFuncaoSiTefInterativoImpl(out int Comando, out long TipoCampo, out short TamMinimo, out short TamMaximo, byte[] Buffer, int TamBuffer, int Continua)
            {
                return ContinuaFuncaoSiTefInterativo(out Comando, out TipoCampo, out TamMinimo, out TamMaximo, Buffer, TamBuffer, Continua);
            }

            public override void FinalizaFuncaoSiTefInterativoImpl(short Confirma, string CupomFiscal, string DataFiscal, string HoraFiscal, string ParamAdic)
            {
                FinalizaFuncaoSiTefInterativo(Confirma, CupomFiscal, DataFiscal, HoraFiscal, ParamAdic);
            }
        }

        #endregion
    }
}
