using RalnoRa.Utils.SATdll.SatServer;

namespace RalnoRa
{
    /// <summary>
    /// Transaction bounds of a SAT sale or cancellation. A device reached through the SAT server of
    /// another terminal (SatClientDllCaller) queues the terminals' transactions there; a device on
    /// this terminal needs no bounds, and the calls succeed at once.
    /// </summary>
    public static class SatDllCallExtensions
    {
        public static bool StartTransaction(this ISatDllCall satDllCall)
        {
            return !(satDllCall is SatClientDllCaller client) || client.StartTransaction();
        }

        public static bool Commit(this ISatDllCall satDllCall)
        {
            return !(satDllCall is SatClientDllCaller client) || client.Commit();
        }
    }
}
