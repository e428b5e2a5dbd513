/*
 * CsvHelper configuration for the fiscal table imports: ISO-8859-1 text, semicolon-delimited,
 * invariant culture and an optional header. Its handlers turn problem rows into log entries and a
 * running InvalidLineCount instead of exceptions. A caller can therefore read a whole file and
 * inspect the counters afterwards. The counters live on the instance, so reusing an instance keeps
 * adding to them.
 */
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System.Globalization;
using System.Text;

namespace RalnoRa.Entities.Brazil.FiscalTables
{
    public record FiscalCsvReadOptions : CsvConfiguration
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Encoding DefaultEncoding = Encoding.GetEncoding("iso-8859-1");

        public int InvalidLineCount { get; private set; }
        public int CurrentLineNumber { get; private set; }
        public int ExpectedFieldCount { get; private set; }
        public string LogPrefix { get; private set; }

        public FiscalCsvReadOptions(int expectedFieldCount, string logPrefix, bool hasHeaderRecord = true) : base(CultureInfo.InvariantCulture)
        {
            Encoding = DefaultEncoding;
            HasHeaderRecord = hasHeaderRecord;
            Delimiter = ";";
            ExpectedFieldCount = expectedFieldCount;
            LogPrefix = logPrefix;

            // Handlers are attached with += to CsvHelper's delegate properties. MissingFieldFound
            // is cleared so that short rows raise no missing-field error.
            ShouldSkipRecord += ShouldSkipRecordHandler;
            BadDataFound += BadDataFoundHandler;
            ReadingExceptionOccurred += ReadingExceptionOccurredHandler;
            MissingFieldFound = null;
        }

        /// <summary>
        /// Example with ExpectedFieldCount 10: a 10-field row is read, while a 9-field row is
        /// skipped, logged and counted as invalid. CurrentLineNumber advances for every record
        /// checked here, so it counts records rather than physical file lines.
        /// </summary>
        private bool ShouldSkipRecordHandler(ShouldSkipRecordArgs args)
        {
            CurrentLineNumber++;
            if (args.Row?.ColumnCount == ExpectedFieldCount)
                return false;

            InvalidLineCount++;
            Logger.Warn("{LogPrefix}: Linha {CurrentLineNumber} ignorada | Esperado: {ExpectedFieldCount} campos | Encontrado: {ColumnCount} | Conteúdo: {RawRecord}", LogPrefix, CurrentLineNumber, ExpectedFieldCount, args.Row?.ColumnCount, args.Row?.Parser?.RawRecord);
            return true;
        }

        /// <summary>
        /// Bad data is logged and counted, but the record is not skipped here.
        /// </summary>
        private void BadDataFoundHandler(BadDataFoundArgs args)
        {
            InvalidLineCount++;
            Logger.Warn("{LogPrefix}: Dado inválido detectado na linha {CurrentLineNumber} | Conteúdo: {RawRecord}", LogPrefix, CurrentLineNumber, args.RawRecord);
        }

        /// <summary>
        /// Returning false tells CsvHelper not to rethrow, so reading continues past a failed field
        /// conversion.
        /// </summary>
        private bool ReadingExceptionOccurredHandler(ReadingExceptionOccurredArgs args)
        {
            InvalidLineCount++;
            Logger.Error(args.Exception, "{LogPrefix}: Falha ao converter campo na linha {CurrentLineNumber}.", LogPrefix, CurrentLineNumber);
            return false;
        }
    }
}
