/*
 * Answers each SAT call declared here with fixed text or a random number, so code that works
 * through ISatDllCall can run with no SAT device attached. Fifteen string operations return the
 * literal "Mocked result". The sale call returns a pipe-delimited record. The serial-open and
 * session-number calls share one private helper built on the cryptographic random generator. No
 * state is kept between calls, so the methods work in any order and any number of times, and no
 * argument is ever read.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa
{
    /// <summary>
    /// Declares no fields of its own, so an instance holds nothing beyond what SatClientBase gives
    /// it.
    /// </summary>
    public class MockSatDllCaller : RalnoRa.Entities.Brazil.SAT.SatClientBase, ISatDllCall, RalnoRa.Entities.SyncServer.TransactionalOperations.ITransactionalOperationClient
    {
        /// <summary>
        /// Returns an empty string rather than a path, so no library file is named for loading.
        /// </summary>
        public string DllFileName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Ignores all five serial settings and returns a value from GetRandomInteger, so the
        /// result varies between calls and cannot be checked against a fixed expected number.
        /// </summary>
        public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            return GetRandomInteger();
        }
        /// <summary>
        /// Returns the same literal as the other string calls. It has no '|' in it, so a caller
        /// that splits the reply on pipes gets exactly one field.
        /// </summary>
        public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
        {
            return "Mocked result";
        }
        public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
        {
            return "Mocked result";
        }
        public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
        {
            return "Mocked result";
        }
        public string Base64ToAsciiStr()
        {
            return "Mocked result"; 
        }
        public string BloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return "Mocked result";
        }
        public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
        {
            return "Mocked result";
        }
        /// <summary>
        /// Has an empty body because AbreSerialSATMInt opens nothing, so calling it with or without
        /// a prior open has the same effect.
        /// </summary>
        public void CloseSerialCall()
        {
           
        }
        public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
        {
            return "Mocked result"; 
        }
        public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
        {
            return "Mocked result"; 
        }
        public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
        {
            return "Mocked result"; 
        }
        public string ConsultarSatStr(int sessao)
        {
            return "Mocked result"; 
        }
        public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
        {
            return "Mocked result";
        }
        public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
        {
            return "Mocked result";
        }
        /// <summary>
        /// Returns one fixed record of twelve pipe-separated fields, whatever sale data is passed.
        /// The fourth field holds the success text and the seventh a fixed Base64 block. The others
        /// are literal labels such as TimeStamp and ChaveConsulta. The first field ends in a space,
        /// so splitting on '|' yields "NumeroSessao " with that space kept.
        /// </summary>
        public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return "NumeroSessao |EEEEE|CCCC|Mocked result: emitido com sucesso|Cod|MensagemSefaz|ICAgICAgICAgICAgICAgIDxDRmU+DQogICAgICAgICAgICAgICAgICA8bkNGZSB2ZXJzYW9EYWRvc0VudD0iMC4wNyI+DQogICAgICAgICAgICAgICAgICAgIDxpZGU+DQogICAgICAgICAgICAgICAgICAgICAgPENOUEo+MDg0Mjc4NDcwMDAxNjk8L0NOUEo+DQogICAgICAgICAgICAgICAgICAgICAgPHNpZ25BQz5TR1ItU0FUIFNJU1RFTUEgREUgR0VTVEFPIEUgUkVUQUdVQVJEQSBETyBTQVQ8L3NpZ25BQz4NCiAgICAgICAgICAgICAgICAgICAgICA8bnVtZXJvQ2FpeGE+MDAxPC9udW1lcm9DYWl4YT4NCiAgICAgICAgICAgICAgICAgICAgPC9pZGU+DQogICAgICAgICAgICAgICAgICAgIDxlbWl0Pg0KICAgICAgICAgICAgICAgICAgICAgIDxDTlBKPjYxMDk5MDA4MDAwMTQxPC9DTlBKPg0KICAgICAgICAgICAgICAgICAgICAgIDxJRT4xMTExMTExMTExMTE8L0lFPg0KICAgICAgICAgICAgICAgICAgICAgIDxJTT4xMjM0NTwvSU0+DQogICAgICAgICAgICAgICAgICAgICAgPGNSZWdUcmliSVNTUU4+MzwvY1JlZ1RyaWJJU1NRTj4NCiAgICAgICAgICAgICAgICAgICAgICA8aW5kUmF0SVNTUU4+TjwvaW5kUmF0SVNTUU4+DQogICAgICAgICAgICAgICAgICAgIDwvZW1pdD4NCiAgICAgICAgICAgICAgICAgICAgPGRlc3QvPg0KICAgICAgICAgICAgICAgICAgICA8ZGV0IG5JdGVtPSIxIj4NCiAgICAgICAgICAgICAgICAgICAgICA8cHJvZD4NCiAgICAgICAgICAgICAgICAgICAgICAgIDxjUHJvZD4xMTY8L2NQcm9kPg0KICAgICAgICAgICAgICAgICAgICAgICAgPGNFQU4+OTk5MDAwMDAwMTE2MzwvY0VBTj4NCiAgICAgICAgICAgICAgICAgICAgICAgIDx4UHJvZD5DYXNjYW88L3hQcm9kPg0KICAgICAgICAgICAgICAgICAgICAgICAgPENGT1A+NTQwNTwvQ0ZPUD4NCiAgICAgICAgICAgICAgICAgICAgICAgIDx1Q29tPlVOPC91Q29tPg0KICAgICAgICAgICAgICAgICAgICAgICAgPHFDb20+MS4wMDAwPC9xQ29tPg0KICAgICAgICAgICAgICAgICAgICAgICAgPHZVbkNvbT40LjAwPC92VW5Db20+DQogICAgICAgICAgICAgICAgICAgICAgICA8aW5kUmVncmE+QTwvaW5kUmVncmE+DQogICAgICAgICAgICAgICAgICAgICAgPC9wcm9kPg0KICAgICAgICAgICAgICAgICAgICAgIDxpbXBvc3RvPg0KICAgICAgICAgICAgICAgICAgICAgICAgPElDTVM+DQogICAgICAgICAgICAgICAgICAgICAgICAgIDxJQ01TU04xMDI+DQogICAgICAgICAgICAgICAgICAgICAgICAgICAgPE9yaWc+MDwvT3JpZz4NCiAgICAgICAgICAgICAgICAgICAgICAgICAgICA8Q1NPU04+NTAwPC9DU09TTj4NCiAgICAgICAgICAgICAgICAgICAgICAgICAgPC9JQ01TU04xMDI+DQogICAgICAgICAgICAgICAgICAgICAgICA8L0lDTVM+DQogICAgICAgICAgICAgICAgICAgICAgICA8UElTPg0KICAgICAgICAgICAgICAgICAgICAgICAgICA8UElTU04+DQogICAgICAgICAgICAgICAgICAgICAgICAgICAgPENTVD40OTwvQ1NUPg0KICAgICAgICAgICAgICAgICAgICAgICAgICA8L1BJU1NOPg0KICAgICAgICAgICAgICAgICAgICAgICAgPC9QSVM+DQogICAgICAgICAgICAgICAgICAgICAgICA8Q09GSU5TPg0KICAgICAgICAgICAgICAgICAgICAgICAgICA8Q09GSU5TU04+DQogICAgICAgICAgICAgICAgICAgICAgICAgICAgPENTVD40OTwvQ1NUPg0KICAgICAgICAgICAgICAgICAgICAgICAgICA8L0NPRklOU1NOPg0KICAgICAgICAgICAgICAgICAgICAgICAgPC9DT0ZJTlM+DQogICAgICAgICAgICAgICAgICAgICAgPC9pbXBvc3RvPg0KICAgICAgICAgICAgICAgICAgICA8L2RldD4NCiAgICAgICAgICAgICAgICAgICAgPHRvdGFsLz4NCiAgICAgICAgICAgICAgICAgICAgPHBndG8+DQogICAgICAgICAgICAgICAgICAgICAgPE1QPg0KICAgICAgICAgICAgICAgICAgICAgICAgPGNNUD4wMTwvY01QPg0KICAgICAgICAgICAgICAgICAgICAgICAgPHZNUD40LjAwPC92TVA+DQogICAgICAgICAgICAgICAgICAgICAgPC9NUD4NCiAgICAgICAgICAgICAgICAgICAgPC9wZ3RvPg0KICAgICAgICAgICAgICAgICAgPC9uQ0ZlPg0KICAgICAgICAgICAgICAgIDwvQ0ZlPg==|TimeStamp|ChaveConsulta|ValorTotalCfe|CpfCnpj|AssinaturaQrCode";
        }


        public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
        {
            return "Mocked result";
        }
        /// <summary>
        /// Each session number is an independent random draw, and nothing records numbers already
        /// handed out.
        /// </summary>
        public int GeraNumeroSessaoInt()
        {
            return GetRandomInteger();
        }
        public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
        {
            return "Mocked result";
        }
        public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo, string confNovoCodigo)
        {
            return "Mocked result";
        }

        /// <summary>
        /// Creates and disposes a new generator on every call and fills sixteen bytes. BitConverter
        /// then reads only bytes 0 to 3 as an Int32, and the absolute value is returned, so a draw
        /// of -1234 comes back as 1234.
        /// </summary>
        private static int GetRandomInteger()
        {
            using (var rngCsp = RandomNumberGenerator.Create())
            {

                // Buffer storage.
                byte[] data = new byte[16];

                // Fill buffer.
                rngCsp.GetBytes(data);

                // Return integer.
                return Math.Abs(BitConverter.ToInt32(data, 0));
            }
        }




    }
}
