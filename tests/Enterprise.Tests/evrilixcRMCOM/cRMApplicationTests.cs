using evrilix.cRM.COM;
using Xunit;

namespace Enterprise.Tests.evrilixcRMCOM
{
    public class cRMApplicationTests
    {
        /// <summary>
        /// The wrapper over the host's automation object (the stub plays the cRM program): a
        /// process lookup hands back a wrapped program, or null when no program runs as it.
        /// </summary>
        [Fact]
        public void ProcessLookupWrapsTheProgramRunningAsThatProcess()
        {
            using (var crm = new cRMApplication(new cRMCOM.StandIn.Application("crm-db01")))
            {
                cRMApplication found = crm.GetcRMByProcessID(crm.ProcessID);
                Assert.Equal("crm-db01", found.DBServerName);
                Assert.Null(crm.GetcRMByProcessID(crm.ProcessID + 1));
            }
        }
    }
}
