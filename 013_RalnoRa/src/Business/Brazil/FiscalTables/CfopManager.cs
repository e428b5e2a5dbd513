/*
 * Loads the CFOP fiscal table from a CSV file into a static dictionary keyed by code. Callers read
 * it through CfopDictionary or Get. The dictionary is replaced only when the file exists.
 * Otherwise the previously loaded contents stay in use.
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

public class CfopManager
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	private const int ExpectedFieldCount = 12;
	private const string FileName = "CFOP";
	private const string FtpFolderName = "cfopupdate";

	/// <summary>
	/// This is the backing store for the static lookups. LoadCfopData replaces it wholesale instead
	/// of mutating it.
	/// </summary>
	private static Dictionary<int, CFOP> _cfopDictionary = new Dictionary<int, CFOP>();

	public static IReadOnlyDictionary<int, CFOP> CfopDictionary => _cfopDictionary;

	private string FolderPath
	{
		get
		{
			if (Debugger.IsAttached)
			{
				return Path.GetFullPath(Path.Combine(Constant.GetApplicationPath(), @"..\..\XDAPI\RalnoRa\dep\NFe\FiscalTables\"));
			}
			return @"NFe\FiscalTables\";
		}
	}

	public void LoadCfopData()
	{
		FiscalTablesHelper.VerifyAndUpdateFiscalTable(FolderPath, FileName, FtpFolderName);
		var filePath = FiscalTablesHelper.GetFileFullPath(FolderPath, FileName);
		if (!File.Exists(filePath))
		{
			Logger.Warn("[BR] CFOP: Arquivo '{FileName}' não encontrado na pasta FiscalTables.", FileName);
			return;
		}
        // This line is reached only when the file exists. A missing file returns early and keeps
        // the previous dictionary, unlike the CEST loader, which clears its list first.
        _cfopDictionary = GetCfopFromFile(filePath);
	}

    private Dictionary<int, CFOP> GetCfopFromFile(string filePath)
    {
        var csvReadOptions = new FiscalCsvReadOptions(ExpectedFieldCount, "[BR] CFOP", hasHeaderRecord: true);
        var cfopList = FiscalTableCsvReader.ReadRecords<CFOP, CfopCsvMap>(csvReadOptions, filePath);
        // Records with a code of zero or less are dropped. ToDictionary throws ArgumentException
        // if two remaining records share a code.
        return cfopList.Where(c => c.Code > 0).ToDictionary(c => c.Code);
    }

    /// <summary>
    /// Returns null when the code was not loaded, including before LoadCfopData runs.
    /// </summary>
    public static CFOP? Get(int code)
    {
        if (!_cfopDictionary.TryGetValue(code, out var cfop))
        {
            return null;
        }
        return cfop;
    }
}
