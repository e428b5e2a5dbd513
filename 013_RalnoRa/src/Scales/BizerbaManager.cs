/*
 * Writes a list of records to a pipe-delimited text file for the scale software, drops a trigger
 * file, and waits for that software to write a response file. SendData drives the whole exchange:
 * it generates the operation file, arms a watcher on the response folder and creates the trigger.
 * It then blocks until the watcher's handler signals the shared event or 60 seconds pass, parses
 * the response and moves it to the backup folder. The response path travels from the watcher
 * callback to the reader through the _responseFile field, so one instance handles one exchange at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales;

/// <summary>
/// Generic over the record type; each record becomes one line built by reflection from its public
/// properties.
/// </summary>
public class BizerbaManager<T>
{
  private readonly string _installationPath;
  private readonly string _transfersDirectoryPath;
  private readonly string _receiverDirectoryPath;
  private readonly string _backupDirectoryPath;
  private readonly string _operationFilePath;
  private string _responseFile;
  /// <summary>
  /// Created unsignaled; the watcher callback sets it and SendData waits on it.
  /// </summary>
  private readonly ManualResetEvent _fileCreatedEvent = new ManualResetEvent(false);

  /// <summary>
  /// Only combines paths; no folder is checked or created here, so a missing install path surfaces
  /// later as an error inside SendData.
  /// </summary>
  public BizerbaManager(string installationPath, string operationFileName)
  {
    _installationPath = installationPath;
    _transfersDirectoryPath = Path.Combine(installationPath, "toBizerba");
    _receiverDirectoryPath = Path.Combine(installationPath, "responseBizerba");
    _backupDirectoryPath = Path.Combine(installationPath, "Backup");
    _operationFilePath = Path.Combine(_transfersDirectoryPath, operationFileName);
  }

  public FunctionResponse SendData(List<T> listData)
  {
    var response = new FunctionResponse(true);
    try
    {
      if (!Directory.Exists(_transfersDirectoryPath))
        Directory.CreateDirectory(_transfersDirectoryPath);

      GenerateFile(listData);

      // The event is reset before the watcher and the trigger exist, so a signal left over from an
      // earlier call can't release this wait.
      _fileCreatedEvent.Reset();
      var fsw = new FileSystemWatcher(_receiverDirectoryPath);
      fsw.NotifyFilter = NotifyFilters.FileName;
      fsw.Filter = "*.*";
      fsw.Created += FileSystemWatcher_OnCreated;
      fsw.EnableRaisingEvents = true;

      // The trigger is created only after the watcher raises events, so a response written quickly
      // is not missed.
      CreateTrigger();
      // 60000 ms is a 60-second limit; on timeout only an error is appended and no response is
      // read.
      if (!_fileCreatedEvent.WaitOne(60000))
        response.AppendError(Language.Translate(46857));
      else
        ReadResponseFromBizerba(response);
      fsw.Dispose();
      // Runs on both timeout and success; it does nothing only when no response path has been
      // recorded.
      MoveResponseToBackupDirectory();
    }
    catch (Exception e)
    {
      // Any failure, including a missing response folder for the watcher, is appended as an error
      // instead of being thrown.
      response.AppendError(Language.Translate(46858) + " " + e.Message);
    }

    return response;
  }

  private void MoveResponseToBackupDirectory()
  {
    if (_responseFile == null)
      return;

    var fileName = Path.GetFileName(_responseFile);
    var pathBackup = Path.Combine(_backupDirectoryPath, fileName);
    File.Move(_responseFile, pathBackup);
  }

  private void ReadResponseFromBizerba(FunctionResponse response)
  {
    using (var sr = new StreamReader(_responseFile))
    {
      var listResponse = sr.ReadToEnd();
      var data = listResponse.Split('|');
      // Fields 3 to 10 are read below, so fewer than 11 pieces can't be mapped; a non-numeric
      // count field makes Convert throw, which SendData catches.
      if (data.Length < 11)
      {
        response.AppendError(Language.Translate(46859));
        return;
      }
      var result = new BizerbaResponse
      {
        TcpIp = data[3],
        ErrorCode = Convert.ToInt32(data[4]),
        ErrorDescription = data[5],
        ErrorCount = Convert.ToInt32(data[6]),
        NSourceRecords = Convert.ToInt32(data[7]),
        NRecordsProcessed = Convert.ToInt32(data[8]),
        NRecordsProcessedError = Convert.ToInt32(data[9]),
        NRecordsProcessedSuccessfully = Convert.ToInt32(data[10])
      };

      // Success needs all three: an empty description, a zero error count, and every source record
      // processed successfully. For example, 5 source and 5 successful records pass, while 5 and 4
      // fail.
      if (!string.IsNullOrEmpty(result.ErrorDescription) || result.ErrorCount != 0 || result.NSourceRecords != result.NRecordsProcessedSuccessfully)
        response.AppendError(Language.Translate(46860, result.ErrorDescription, result.ErrorCount.ToString(), result.NRecordsProcessedError.ToString()));
    }
  }

  private void FileSystemWatcher_OnCreated(object sender, FileSystemEventArgs e)
  {
    Thread.Sleep(500); //this is in case if the file is not ready yet; it usually takes some time to create a file
            // Strips the temporary-name markers so the recorded path names the file as it ends up,
            // which is what the reader opens and the backup step moves.
            _responseFile = e.FullPath
                .Replace("$TMP", "")
                .Replace("TMP$", "");
    _fileCreatedEvent.Set();
  }

  private void GenerateFile(List<T> listData)
  {
    using (StreamWriter sw = new StreamWriter(_operationFilePath))
    {
      foreach (var category in listData)
      {
        var line = GetRegister(category);
        // A null line is written as an empty line, so the file keeps one line per record.
        sw.WriteLine(line ?? string.Empty);
      }
    }
  }

  private string GetRegister(T obj)
  {
    // Properties come in the order reflection returns them, and that order fixes the field order
    // in the line.
    var properties = obj.GetType().GetProperties();
    string result = "";
    foreach (PropertyInfo prop in properties)
    {
      if (!string.IsNullOrEmpty(result))
        result += "|";

      var value = prop.GetValue(obj);
      if (value != null)
      {
        // Enum values are written as their integer value, e.g. a member with value 1 becomes "1",
        // not its name.
        if (value.GetType().IsEnum)
          result += Convert.ToInt32(value).ToString();
        else
          result += value.ToString();
      }
    }
    return result;
  }

  private void CreateTrigger()
  {
    string fileTrigger = Path.Combine(_transfersDirectoryPath, "SENDFULL_SX.TXT");
    // Dispose closes the handle at once, so the empty trigger file is not held open while the
    // other side reacts to it.
    File.Create(fileTrigger).Dispose();
  }
}
