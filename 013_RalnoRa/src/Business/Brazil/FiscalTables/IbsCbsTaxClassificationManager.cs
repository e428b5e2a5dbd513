/*
 * Loads the CCLASSTRIB tax-classification table from a CSV file and groups its rows by CST code in
 * a static dictionary. A lookup takes a CST code and a classification code. The dictionary is
 * replaced only when the file exists, so a missing file keeps the previously loaded groups.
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

public class IbsCbsTaxClassificationManager
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	private const int ExpectedFieldCount = 18;
	private const string FileName = "CCLASSTRIB";
	private const string FtpFolderName = "cclasstribupdate";

	/// <summary>
	/// Each key is a CST code. Its list holds that code's classifications in file order.
	/// </summary>
	private static Dictionary<int, List<IbsCbsTaxClassification>> _ibsCbsTaxClassificationDictionary = new Dictionary<int, List<IbsCbsTaxClassification>>();

	public static IReadOnlyDictionary<int, List<IbsCbsTaxClassification>> IbsCbsTaxClassificationDictionary => _ibsCbsTaxClassificationDictionary;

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

	public void LoadTributaryClassificationData()
	{
		FiscalTablesHelper.VerifyAndUpdateFiscalTable(FolderPath, FileName, FtpFolderName);
		var filePath = FiscalTablesHelper.GetFileFullPath(FolderPath, FileName);
		if (!File.Exists(filePath))
		{
			Logger.Warn("[BR] Classificação Tributária: Arquivo '{FileName}' não encontrado na pasta FiscalTables.", FileName);
			return;
		}
        // Reached only when the file exists. The early return above leaves the existing dictionary
        // untouched.
        _ibsCbsTaxClassificationDictionary = GetIbsCbsTaxClassificationFromFile(filePath);
	}

	private Dictionary<int, List<IbsCbsTaxClassification>> GetIbsCbsTaxClassificationFromFile(string filePath)
	{
		// Unlike the CEST and CFOP loaders, no record is filtered out by code value here.
		var csvReadOptions = new FiscalCsvReadOptions(ExpectedFieldCount, "[BR] Classificação Tributária", hasHeaderRecord: true);
        var ibsCbsTaxClassificationList = FiscalTableCsvReader.ReadRecords<IbsCbsTaxClassification, IbsCbsTaxClassificationCsvMap>(csvReadOptions, filePath);
        var ibsCbsTaxClassificationDictionary = new Dictionary<int, List<IbsCbsTaxClassification>>();

        // Rows are grouped in file order. For example, rows (CST 0, class 1), (CST 0, class 2) and
        // (CST 10, class 1) give key 0 with two items and key 10 with one.
        foreach (IbsCbsTaxClassification item in ibsCbsTaxClassificationList)
        {
            if (ibsCbsTaxClassificationDictionary.TryGetValue(item.CstCode, out var list))
            {
                list.Add(item);
            }
            else
            {
                ibsCbsTaxClassificationDictionary[item.CstCode] = [item];
            }
        }

        return ibsCbsTaxClassificationDictionary;
	}

    /// <summary>
    /// Returns null when the CST code is absent or its list has no matching classification code. If
    /// one CST repeats a classification code, the first row in file order is returned.
    /// </summary>
    public static IbsCbsTaxClassification? GetIbsCbsTaxClassification(int cstCode, int classificationCode)
    {
        if (_ibsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var ibsCbsTaxClassificationList))
        {
            return ibsCbsTaxClassificationList.FirstOrDefault(c => c.ClassificationCode == classificationCode);
        }

        return null;
    }
}
