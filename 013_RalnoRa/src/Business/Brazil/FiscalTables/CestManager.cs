/*
 * Loads the CEST fiscal table from a CSV file into a global list and answers lookups against it by
 * NCM code. LoadCestData empties the global list, asks FiscalTablesHelper to verify or refresh the
 * file, then reads it through FiscalTableCsvReader. Only records with a positive CEST code and a
 * positive NCM code are kept. GetCestListFromNcmCode reads that global list and the global NCM
 * list, so it returns entries only after both have been loaded.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NLog;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.FiscalTables;
using RalnoRa.Entities.Brazil.FiscalTables.CsvMaps;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.FiscalTables;

public class CestManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private const int ExpectedFieldCount = 3;
    private const string FileName = "CEST";
    private const string FtpFolderName = "cestupdate";

    private string FolderPath
    {
        get
        {
            // With a debugger attached, the folder is resolved from the application path into the
            // source tree. Otherwise the relative path resolves against the process's current
            // directory.
            if (Debugger.IsAttached)
            {
                return Path.GetFullPath(Path.Combine(Constant.GetApplicationPath(), @"..\..\XDAPI\RalnoRa\dep\NFe\FiscalTables\"));
            }
            return @"NFe\FiscalTables\";
        }
    }

    public void LoadCestData()
    {
        // The list is emptied before anything else, so a missing or unreadable file leaves an
        // empty list rather than data from an earlier load.
        GlobalVars.GlobalListCestBE = new List<CestBE>();
        FiscalTablesHelper.VerifyAndUpdateFiscalTable(FolderPath, FileName, FtpFolderName);
        var filePath = FiscalTablesHelper.GetFileFullPath(FolderPath, FileName);
        if (!File.Exists(filePath))
        {
            Logger.Warn("[BR] CEST: Arquivo '{FileName}' não encontrado na pasta FiscalTables.", FileName);
            return;
        }
        GlobalVars.GlobalListCestBE = GetCestFromFile(filePath);
    }

    private List<CestBE> GetCestFromFile(string filePath)
    {
        var csvReadOptions = new FiscalCsvReadOptions(ExpectedFieldCount, "[BR] CEST", hasHeaderRecord: true);
        var allCestList = FiscalTableCsvReader.ReadRecords<CestBE, CestCsvMap>(csvReadOptions, filePath);
        // Records whose codes parsed to zero or a negative number are dropped here and counted for
        // the warning below.
        var validCestList = allCestList.Where((CestBE c) => c.Code > 0 && c.NcmCode > 0).ToList();
        var invalidCing = allCestList.Count - validCestList.Count;
        if (invalidCing > 0)
            Logger.Warn("{LogPrefix}: {InvalidCount} registro(s) com código NCM ou CEST inválido ignorado(s).", csvReadOptions.LogPrefix, invalidCing);

        return validCestList;
    }

    /// <summary>
    /// An exact NCM match is tried only when the code exists in the global NCM list. If that gives
    /// nothing, entries whose NCM starts with the same first four digits are returned. For example,
    /// 22021000 with no exact match returns every entry whose NcmCode text starts with "2202". A
    /// code under four digits, such as 999, gets no fallback and returns an empty list.
    /// </summary>
    public static List<CestBE> GetCestListFromNcmCode(int ncmCode)
    {
        List<CestBE> result = new List<CestBE>();
        NcmBE ncmCodeInfo = null;
        if (GlobalVars.GlobalListNcmBE.Count > 0)
        {
            ncmCodeInfo = GlobalVars.GlobalListNcmBE.FirstOrDefault((NcmBE o) => o.Code == ncmCode);
        }
        if (ncmCodeInfo != null)
        {
            result = GlobalVars.GlobalListCestBE.Where((CestBE o) => o.NcmCode == ncmCode).ToList();
        }
        if (result.Count <= 0 && ncmCode.ToString().Length >= 4)
        {
            // int.ToString has no leading zeros, so the prefix is taken from the digits as
            // printed, on both sides of the comparison.
            result = GlobalVars.GlobalListCestBE.Where((CestBE o) => o.NcmCode.ToString().StartsWith(ncmCode.ToString().Substring(0, 4))).ToList();
        }
        return result;
    }
}
