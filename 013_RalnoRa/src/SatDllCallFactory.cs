/*
 * Chooses the ISatDllCall implementation for a SAT vendor. The mock flag takes precedence over the
 * vendor value, each listed enum member maps to its own caller, and anything else falls back to
 * GetDefaultDllCaller.
 */
using RalnoRa.Utils;
using RalnoRa.Utils.SATdll.SatServer;

namespace RalnoRa
{
    public static class SatDllCallFactory
    {
        /// <summary>
        /// Creates a new caller on every call, so callers that need a single instance must keep it
        /// themselves. When mock is true, enumerator is not examined at all.
        /// </summary>
        public static ISatDllCall GetInstance(SatDllEnum enumerator, bool mock = false)
        {
            if(mock)
                return new MockSatDllCaller();

            switch (enumerator)
            {
                case SatDllEnum.Dimep:
                    return new DimepDllCaller();
                case SatDllEnum.Nitere:
                    return new NitereDllCaller();
                case SatDllEnum.Tanca:
                    return new TancaDllCaller();
                case SatDllEnum.Epson:
                    return new EpsonDllCaller();
                case SatDllEnum.Gertec:
                    return new GertecDllCaller();
                case SatDllEnum.Bematech:
                    return new BematechDllCaller();
                case SatDllEnum.Elgin:
                    return new ElginDllCaller();
                case SatDllEnum.Sweda:
                    return new SwedaDllCaller();
                case SatDllEnum.Daruma:
                    return new DarumaDllCaller();
                case SatDllEnum.ElginII:
                    return new Elgin2DllCaller();
                case SatDllEnum.ControlId:
                    return new ControlIdDllCaller();
                case SatDllEnum.EasySat:
                    return new EasySatDllCaller();
                case SatDllEnum.SatClient:
                    return new SatClientDllCaller();
                // Handles any enum value without a case above, including values cast from
                // out-of-range integers.
                default:
                    return GetDefaultDllCaller();
            }
        }


        public static ISatDllCall GetDefaultDllCaller()
        {
            return new DefaultSatDllCaller();
        }

        /// <summary>
        /// Returns the same fixed string on every read. It is not taken from configuration.
        /// </summary>
        public static string CompanyCNPJ => "11222333000181";
    }
}
