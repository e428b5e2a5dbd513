/*
 * Looks up the CSRT pair for a UF code and NF-e environment. Only UF code 41 has entries, and any
 * other pair yields null.
 */
using RalnoRa.Entities.Brazil.NFe;
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil
{
    public static class CsrtByUf
    {
        /// <summary>
        /// Item1 is the identifier sent as idCSRT, and Item2 is the value hashed with the access
        /// key.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<NfeEnvironment, Tuple<string, string>>> _csrtByUf = new()
        {
            { 41, new Dictionary<NfeEnvironment, Tuple<string, string>> {
            { NfeEnvironment.Production, Tuple.Create("01", "YOUR_PRODUCTION_CSRT") },
            { NfeEnvironment.Homologation, Tuple.Create("02", "YOUR_HOMOLOGATION_CSRT") }
            }
            }
        };

        public static Tuple<string, string> GetCsrt(int ufCode, NfeEnvironment environment)
        {
            // Both levels must match, so a known UF with a missing environment still returns null.
            if (_csrtByUf.TryGetValue(ufCode, out var envDictionary) &&
                envDictionary.TryGetValue(environment, out var csrtData))
            {
                return csrtData;
            }

            return null;
        }
    }
}
