/*
 * Lets one terminal at a time run database updates, using a shared table of terminal numbers as
 * the marker. CheckIfOtherTerminalIsUpdatingDatabase claims the marker or throws, and
 * FreeUpdateControl clears it afterwards.
 */
using System;
using MySql.Data.MySqlClient;
using RalnoRa.Utils;
using RalnoRa.Co;
using RalnoRa.VO;
using RalnoRa.Logging;
using RalnoRa.Security;
using RalnoRa.Exceptions;

namespace RalnoRa.Data
{
  public partial class MySqlDA :GenericMySQLDA
  {        
        public void CheckIfOtherTerminalIsUpdatingDatabase()
        {
            // The alias u is locked separately because MySQL requires every alias used under lock
            // tables to be locked. The insert adds this terminal only when no other terminal is
            // recorded.
            object result = ExecuteScalarCommand(string.Format(@"
                create table if not exists updatecheck (terminalnumber int);
                lock tables updatecheck write, updatecheck as u read;
                select distinct terminalnumber from updatecheck where terminalnumber <> {0} limit 1;
                insert into updatecheck (terminalnumber) select {0} from dual where not exists (select 1 from updatecheck as u where u.terminalnumber <> {0});
                unlock tables;",IniFile.Terminal));

            // A non-null result is another terminal's number. For example, a result of 3 on
            // terminal 1 throws with 3.
            if (result != null)
                throw new ApplicationIsAlreadyUpdatingException(Convert.ToInt32(result));
        }

        public void FreeUpdateControl()
        {
            // Removes every terminal's row, not only this terminal's.
            ExecuteCommand("delete from updatecheck;");
        }

    }
}
