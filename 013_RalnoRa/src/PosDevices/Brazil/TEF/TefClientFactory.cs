using System;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.Tef;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// The TEF client of a client type (the one the terminal's TEF settings name).
    /// </summary>
    public static class TefClientFactory
    {
        /// <summary>
        /// SiTef gives a CliSiTef that hands its interactive steps to commandProcessor (none: they
        /// are skipped). The client reads its settings for this terminal when it is made.
        /// </summary>
        public static ITefClient Create(TefClientType clientType, DbUniversal dbContext, ITefCommandProcessor commandProcessor)
        {
            switch (clientType)
            {
                case TefClientType.SiTef:
                    return new CliSiTef(commandProcessor);
                default:
                    throw new NotSupportedException($"TEF client {clientType} is not supported");
            }
        }
    }
}
