/*
 * Restores a MySQL dump file into the configured database inside one transaction and reports
 * progress through the splash events on Db.
 */
using MySqlConnector;
using System;
using System.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa
{
    public class DemoDataUtil
    {
        public DemoDataUtil()
        { }

        /// <summary>
        /// Returns true only after the import has been committed. Returns false when the configured
        /// database is not MySQL, when the file does not exist (logged), or when any step throws
        /// (logged).
        /// </summary>
        public bool RestoreMysqlDump(String dumpFullPath)
        {
            try
            {
                if (IniFile.DbType == DbTypes.MYSQL)
                {
                    if (File.Exists(dumpFullPath))
                    {
                        // Connection settings come from IniFile; convertzerodatetime=true makes
                        // zero dates read back as DateTime.MinValue instead of raising an error.
                        using (var conn = new MySqlConnection(String.Format("server={0};user={1};port={2};pwd={3};database={4};convertzerodatetime=true;", 
                            IniFile.DbServer, IniFile.DbUser, IniFile.DbPort, IniFile.DbPassword, IniFile.DbName)))
                        {
                            using (MySqlCommand cmd = new MySqlCommand())
                            {
                                using (MySqlBackup mb = new MySqlBackup(cmd))
                                {
                                    cmd.Connection = conn;
                                    conn.Open();
                                    // The import runs inside this transaction. If ImportFromFile
                                    // throws, Commit is never reached and the handler below
                                    // returns false.
                                    var cartridge = conn.BeginTransaction();
                                    cmd.Transaction = cartridge;
                                    // Sizes the splash to 200 steps before the import starts.
                                    SetSplashCounterArgs setCountArgs = new SetSplashCounterArgs() { Count = 200 };
                                    Db.OnSetSplashCounter(this, setCountArgs);
                                    IncrementSplashArgs incrementArgs = new IncrementSplashArgs() { Message = Language.Translate(37108) };
                                    int percentage = 0;
                                    // Advances the splash one step each time the reported
                                    // percentage differs from the last one stored. With percentage
                                    // at 0, a report of 1 increments the splash and stores 1, and
                                    // further reports of 1 do nothing.
                                    mb.ImportProgressChanged += (object sender, ImportProgressArgs e) =>
                                    {
                                        // Progress reports with zero total bytes are ignored.
                                        if (e.TotalBytes != 0)
                                        {
                                            if (!e.PercentageCompleted.Equals(percentage))
                                            {
                                                Db.OnIncrementedSplash(sender, incrementArgs);
                                                percentage = (int)e.PercentageCompleted;
                                            }
                                        }
                                    };
                                    mb.ImportFromFile(dumpFullPath);
                                    cartridge.Commit();
                                    conn.Close();
                                }
                            }
                        }
                        return true;
                    }
                    else
                        Log.Write("Demo not found at: "+dumpFullPath);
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
