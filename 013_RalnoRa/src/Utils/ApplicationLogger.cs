using System;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The log of the functions used (CommandExecutionLog), kept when the data protection settings
    /// ask for it (GDPR.UseFunctionLog): the function, the user logged in and the terminal. A log
    /// that cannot be written is noted in the program's log and the function goes on.
    /// </summary>
    public static class ApplicationLogger
    {
        public static void Log(string command, string view = null, DbUniversal context = null)
        {
            try
            {
                new CommandExecutionLogProvider(context ?? Db.CurrentDatabase).Insert(new CommandExecutionLog
                {
                    UserId = GlobalVars.GlobalEmployeeNumber,
                    CommandId = command ?? string.Empty,
                    ViewId = view ?? Constant.ApplicationName ?? string.Empty,
                    Terminal = IniFile.Terminal,
                    OSDate = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
        }
    }
}
