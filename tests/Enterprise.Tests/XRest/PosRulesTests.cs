using System.Collections.Generic;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's rules that its screens ask through Function: who may do an operation (the group's
    /// rows deny the POS's own "xdpos..." actions), who may open a table (the zone's lists of
    /// employees and terminals, written "1,3,7..10"), and whether a button's function parameter can
    /// be used.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosRulesTests
    {
        /// <summary>
        /// Group 5 has unticked "cancel a registered line": its waiter (11) may not do it but may do
        /// every other operation of the POS's tree, the administrator (1) may do everything, and an
        /// employee the POS does not know may do nothing.
        /// </summary>
        [Fact]
        public void GroupRowsDenyThePosOperationsAndAdministratorMayDoAll()
        {
            List<UserBE> employees = GlobalVars.GlobalListEmployee;
            List<UserGroupBE> groups = GlobalVars.GlobalListEmployeeGroup;
            try
            {
                var waiters = new UserGroupBE { Id = 5, Description = "Waiters" };
                waiters.Permissions["xdpos_operations_registercancel"] = new UserActionConfigBE();
                GlobalVars.GlobalListEmployeeGroup = new List<UserGroupBE> { waiters };
                GlobalVars.GlobalListEmployee = new List<UserBE>
                {
                    new UserBE { Id = 1, GroupId = 5, IsAdmin = true },
                    new UserBE { Id = 11, GroupId = 5 }
                };

                Assert.False(Function.ValidatePermission(11, Permission.RegisterCancel));
                Assert.True(Function.ValidatePermission(11, Permission.Discount));
                Assert.True(Function.ValidatePermissionOpenReports(11));
                Assert.True(Function.ValidatePermission(1, Permission.RegisterCancel));
                Assert.False(Function.ValidatePermission(99, Permission.Discount));
            }
            finally
            {
                GlobalVars.GlobalListEmployee = employees;
                GlobalVars.GlobalListEmployeeGroup = groups;
            }
        }

        /// <summary>
        /// Tables 1 to 20 form a zone that employees 1, 3 and 7 to 10 may open, from terminals 2 and
        /// 4; table 30 lies in no zone and anyone may open it anywhere. A list that is not numbers
        /// and ranges is refused.
        /// </summary>
        [Fact]
        public void ZoneListsWhoMayOpenItsTablesAndFromWhere()
        {
            List<BoardZoneBE> zones = GlobalVars.GlobalListBoardZone;
            int terminal = IniFile.Terminal;
            try
            {
                GlobalVars.GlobalListBoardZone = new List<BoardZoneBE>
                {
                    new BoardZoneBE { InitialValue = 1, FinalValue = 20, AuthorizedEmployees = "1,3,7..10", AuthorizedTerminals = "2, 4" }
                };

                Assert.True(Function.ValidateZoneBoardEmployee(new UserBE { Id = 8 }, 5));
                Assert.True(Function.ValidateZoneBoardEmployee(new UserBE { Id = 3 }, 20));
                Assert.False(Function.ValidateZoneBoardEmployee(new UserBE { Id = 2 }, 5));
                Assert.False(Function.ValidateZoneBoardEmployee(new UserBE { Id = 11 }, 5));
                Assert.True(Function.ValidateZoneBoardEmployee(new UserBE { Id = 2 }, 30));

                IniFile.Terminal = 4;
                Assert.True(Function.ValidateZoneBoardTerminal(5));
                IniFile.Terminal = 3;
                Assert.False(Function.ValidateZoneBoardTerminal(5));
                Assert.True(Function.ValidateZoneBoardTerminal(30));

                Assert.True(Function.ValidateBoardEmployeePatternString("1,3,7..10"));
                Assert.True(Function.ValidateBoardEmployeePatternString(""));
                Assert.False(Function.ValidateBoardEmployeePatternString("1,x"));
                Assert.False(Function.ValidateBoardEmployeePatternString("1..3..5"));
            }
            finally
            {
                GlobalVars.GlobalListBoardZone = zones;
                IniFile.Terminal = terminal;
            }
        }

        /// <summary>
        /// A button's parameter: empty only where it may be left out, otherwise a whole number (the
        /// functions convert it with Convert.ToInt32), or any text where text is taken (the DIGIT
        /// keys' "DEL", "SPC", "ENT").
        /// </summary>
        [Fact]
        public void FunctionParameterIsAWholeNumberUnlessTextIsTaken()
        {
            Assert.False(Function.ValidadeFunctionParameter("", true, false));
            Assert.True(Function.ValidadeFunctionParameter(" ", false, false));
            Assert.True(Function.ValidadeFunctionParameter("12", true, false));
            Assert.False(Function.ValidadeFunctionParameter("2.5", false, false));
            Assert.False(Function.ValidadeFunctionParameter("-3", true, false));
            Assert.False(Function.ValidadeFunctionParameter("DEL", true, false));
            Assert.True(Function.ValidadeFunctionParameter("DEL", true, true));
        }
    }
}
