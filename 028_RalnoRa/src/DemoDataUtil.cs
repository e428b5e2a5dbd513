/*
 * Restores a MySQL dump file into the database named by the ini settings and reports progress to a
 * splash screen through Db events. It acts only when the configured database type is 1. For any
 * other type, or when the file is missing, it returns false. The import runs inside a transaction
 * that is committed after the whole file is read. Any exception is logged and turns into false.
 */
using MySql.Data.MySqlClient;
using System;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Utils.Localization;

namespace RalnoRa
{
  public class DemoDataUtil
  {
    public DemoDataUtil()
    {
    }

    public bool RestoreMysqlDump(string dumpFullPath)
    {
      try
      {
        if (IniFile.DbType == 1) // mysql
        {
          if (File.Exists(dumpFullPath))
          {
            string str_conn = "server=" + IniFile.DbServer + ";user=" + IniFile.DbUser + ";port=" + IniFile.DbPort + ";pwd=" + IniFile.DbPassword + ";database=" + IniFile.DbName + ";convertzerodatetime=true;";

            using (MySqlConnection conn = new MySqlConnection(str_conn))
            {
              using (MySqlCommand cmd = new MySqlCommand())
              {
                using (MySqlBackup mb = new MySqlBackup(cmd))
                {
                  cmd.Connection = conn;
                  conn.Open();
                  MySqlTransaction trans = conn.BeginTransaction();

                  // Set the splash count
                  SetSplashCounterArgs splashArgs = new SetSplashCounterArgs();
                  // Tells the splash to expect 200 steps, while the import raises at most one
                  // increment per change in percentage.
                  splashArgs.Count = 200;
                  Db.OnSetSplashCounter(this, splashArgs);

                  // Increment the splash
                  IncrementSplashArgs incrementArgs = new IncrementSplashArgs();
                  incrementArgs.Message = Language.Translate(37108);

                  int percentage = 0;

                  mb.ImportProgressChanged += ((sender, e) =>
                  {
                    // Events with zero total bytes are ignored. Otherwise the splash advances only
                    // when the percentage differs from the last one seen, so events at 3, 3 and 4
                    // give two increments.
                    if (e.TotalBytes != 0)
                    {
                      if (!e.PercentageCompleted.Equals(percentage))
                      {
                        Db.OnIncrementedSplash(sender, incrementArgs);
                        percentage = e.PercentageCompleted;
                      }
                    }
                  });

                  mb.ImportFromFile(dumpFullPath);
                  trans.Commit();
                  conn.Close();
                }
              }
            }
            return true;
          }
          else
          {
            Log.Write("Demo not found at: {0}", dumpFullPath);
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        return false;
      }
    }
  }
}
