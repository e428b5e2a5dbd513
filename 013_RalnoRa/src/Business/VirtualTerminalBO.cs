using RalnoRa.Utils;
using System;

namespace RalnoRa.Business
{
    /// <summary>
    /// Hands out terminal ids offset by service type so they stay apart from physical terminal
    /// numbers.
    /// </summary>
    public class VirtualTerminalBO
    {
        private static VirtualTerminalBO _instance;

        private VirtualTerminalBO()
        {
        }

        public static VirtualTerminalBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new VirtualTerminalBO();
            }
            return _instance;
        }

        /// <summary>
        /// Get the phisical terminal and based in that value it returns a virtual termical that is the terminal id + offset of the input param.
        /// This method is to be used to give virtual terminal ids to TorleDor and Airmenu that are greater than the max value XD POS can reach, to avoid
        /// collisions.
        /// </summary>
        /// <param name="terminalType">The Terminal Type requesting a Virtual Terminal</param>
        /// <returns></returns>
        public int RequestVirtualTerminal(EnumVirtualTerminalType terminalType)
        {
            var terminalid = 0;
            
            switch (terminalType)
            {
                // Offsets are 100000000 apart, so ids stay distinct only while IniFile.Terminal is
                // below 100000000. Example: terminal 5 as TorleDor gives 200000005.
                case EnumVirtualTerminalType.XDOrders:
                        terminalid = 100000000 + IniFile.Terminal;
                    break;
                case EnumVirtualTerminalType.TorleDor:
                        terminalid = 200000000 + IniFile.Terminal;
                    break;
                case EnumVirtualTerminalType.Airmenu:
                        terminalid = 300000000 + IniFile.Terminal;
                    break;
                default:
                    throw new ArgumentException("Invalid Virtual Terminal Type");
            }
            return terminalid;
        }
    }
}
