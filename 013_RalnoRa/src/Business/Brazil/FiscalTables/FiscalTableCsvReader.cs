/*
 * Reads fiscal CSV tables through CsvHelper, mapping columns to a type with the supplied ClassMap
 * and using the options object as the reader configuration. ReadRecords returns every record, and
 * ReadRecord returns only the first data row. Both catch any exception, log it with the file name,
 * and return what they have instead of throwing. The only exception they let through is for null
 * options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using RalnoRa.Entities.Brazil.FiscalTables;

namespace RalnoRa.Business.Brazil.FiscalTables;

public static class FiscalTableCsvReader
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Logs start, invalid-line and completion messages using the options' LogPrefix. An empty list
    /// is returned with a warning rather than treated as an error.
    /// </summary>
    public static List<T> ReadRecords<T, TMap>(FiscalCsvReadOptions csvReadOptions, string filePath) where TMap : ClassMap<T>
    {
        if (csvReadOptions == null)
            throw new ArgumentNullException(nameof(csvReadOptions));
        var result = new List<T>();

        Logger.Info("{LogPrefix}: Iniciando carregamento dos dados...", csvReadOptions.LogPrefix);

        try
        {
            using StreamReader reader = new StreamReader(filePath, csvReadOptions.Encoding);
            using CsvReader csv = new CsvReader(reader, csvReadOptions);

            // Registering TMap makes field mapping follow that class map instead of CsvHelper's
            // automatic mapping by property name.
            csv.Context.RegisterClassMap<TMap>();

            var records = csv.GetRecords<T>();
            result.AddRange(records);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "{LogPrefix}: Erro crítico durante leitura do arquivo {FileName}.", [csvReadOptions.LogPrefix, Path.GetFileName(filePath)]);
            // On failure the list is returned as it stands, and the invalid-line and completion
            // logs are skipped.
            return result;
        }

        // InvalidLineCount is kept on the options object, so it is reported once after the whole
        // file has been read.
        if (csvReadOptions != null && csvReadOptions.InvalidLineCount > 0)
        {
            Logger.Warn("{LogPrefix}: Processamento finalizado - {InvalidLineCount} linhas inválidas foram ignoradas.", csvReadOptions.LogPrefix, csvReadOptions.InvalidLineCount);
        }

        if (result == null || result.Count <= 0)
        {
            Logger.Warn("{LogPrefix}: Carregamento finalizado, mas nenhum dado válido foi encontrado.", csvReadOptions.LogPrefix);
            return result;
        }

        Logger.Info("{LogPrefix}: Carregamento concluído com sucesso. {RecordCount} dados carregados.", csvReadOptions.LogPrefix, result.Count);
        return result;
    }

    /// <summary>
    /// Returns default(T) on any read or mapping error, which is null for reference types.
    /// </summary>
    public static T? ReadRecord<T, TMap>(FiscalCsvReadOptions csvReadOptions, string filePath) where TMap : ClassMap<T>
    {
        if (csvReadOptions == null)
            throw new ArgumentNullException(nameof(csvReadOptions));
        T item = default;

        try
        {
            using StreamReader reader = new StreamReader(filePath, csvReadOptions.Encoding);
            using CsvReader csv = new CsvReader(reader, csvReadOptions);

            csv.Context.RegisterClassMap<TMap>();
            // GetRecord needs the header row read and registered before the first data row, so the
            // header is consumed first when the configuration expects one.
            if (csv.Configuration.HasHeaderRecord)
            {
                csv.Read();
                csv.ReadHeader();
            }
            csv.Read();
            item = csv.GetRecord<T>();
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "{LogPrefix}: Erro crítico durante leitura do arquivo {FileName}.", [csvReadOptions.LogPrefix, Path.GetFileName(filePath)]);
        }

        return item;
    }
}
