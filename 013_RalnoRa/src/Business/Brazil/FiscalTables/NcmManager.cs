/*
 * Loads the NCM fiscal table from a CSV file into GlobalVars.GlobalListNcmBE. LoadNcmData first
 * resets that list. It then reads just the first record to get the file's expiration date and
 * hands that date to FiscalTablesHelper to check and update the file. Only after this does it read
 * all records, and only if the file exists. The first row's expiration date from that full read is
 * kept in NcmFileExpirationDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.FiscalTables;
using RalnoRa.Entities.Brazil.FiscalTables.CsvMaps;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.FiscalTables;

public class NcmManager
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private const int ExpectedFieldCount = 13;
    private const string FileName = "NCM";
    private const string FtpFolderName = "ncmupdate";
    public static DateTime NcmFileExpirationDate { get; private set; } = DateTime.MinValue;

    private string FolderPath
    {
        get
        {
            // With a debugger attached, the tables are read from a folder resolved relative to the
            // application path instead of the plain relative path.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return System.IO.Path.GetFullPath(
                    System.IO.Path.Combine(Constant.GetApplicationPath(), @"..\..\XDAPI\RalnoRa\dep\NFe\FiscalTables\")
                );
            }

            return @"NFe\FiscalTables\";
        }
    }

    public void LoadNcmData()
    {
        // Resetting first means a missing file leaves an empty list rather than data from an
        // earlier load.
        GlobalVars.GlobalListNcmBE = new List<NcmBE>();
        VerifyAndUpdateNCMFile();

        if (!System.IO.File.Exists(FiscalTablesHelper.GetFileFullPath(FolderPath, FileName)))
        {
            Logger.Warn("[BR] NCM: Arquivo '{FileName}' não encontrado na pasta FiscalTables", FileName);
            return;
        }

        GlobalVars.GlobalListNcmBE = GetNcmFromFile();
    }

    private void VerifyAndUpdateNCMFile()
    {
        var csvOptions = new FiscalCsvReadOptions(expectedFieldCount: ExpectedFieldCount, logPrefix: "[BR] NCM", false);

        // MinValue is passed on when the first record can't be read, for example when the file is
        // absent.
        var expirationDate = DateTime.MinValue;
        var sampleFirstData = FiscalTableCsvReader.ReadRecord<NcmBE, NcmCsvMap>(
            csvOptions,
            FiscalTablesHelper.GetFileFullPath(FolderPath, FileName)
        );

        if (sampleFirstData != null)
        {
            expirationDate = sampleFirstData.ExpirationDate;
        }

        FiscalTablesHelper.VerifyAndUpdateNcmFile(FolderPath, FileName, FtpFolderName, expirationDate);
    }

    private List<NcmBE> GetNcmFromFile()
    {
        var csvOptions = new FiscalCsvReadOptions(expectedFieldCount: ExpectedFieldCount, logPrefix: "[BR] NCM", false);
        string csvFile = FiscalTablesHelper.GetFileFullPath(FolderPath, FileName);
        List<NcmBE> ncmList = FiscalTableCsvReader.ReadRecords<NcmBE, NcmCsvMap>(csvOptions, csvFile);

        NcmFileExpirationDate = ncmList.FirstOrDefault()?.ExpirationDate ?? DateTime.MinValue;
        // Rows whose Code is zero or less are dropped. The expiration date above is taken before
        // this filter, so it can come from a dropped row.
        return ncmList.Where(n => n.Code > 0).ToList();
    }
}
