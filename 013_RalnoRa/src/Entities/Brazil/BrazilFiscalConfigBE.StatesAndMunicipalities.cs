using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil
{
    public partial class BrazilFiscalConfigBE
    {
        /// <summary>
        /// States of the federation, valued by their IBGE code; EX (abroad) is 99.
        /// </summary>
        public enum FederalUnionCode
        {
            RO = 11, AC = 12, AM = 13, RR = 14, PA = 15, AP = 16, TO = 17,
            MA = 21, PI = 22, CE = 23, RN = 24, PB = 25, PE = 26, AL = 27, SE = 28, BA = 29,
            MG = 31, ES = 32, RJ = 33, SP = 35,
            PR = 41, SC = 42, RS = 43,
            MS = 50, MT = 51, GO = 52, DF = 53,
            EX = 99
        }

        private static Dictionary<int, List<Tuple<int, string>>> _municipalCodes;

        /// <summary>
        /// IBGE municipality codes and names of a state, read once from the table shipped in the
        /// assembly (Resources/MunicipalCodes.csv, "code;name" lines). A new list is returned on
        /// every call; a state without municipalities (EX) gives an empty list.
        /// </summary>
        public static List<Tuple<int, string>> MunicipalCodes(FederalUnionCode federalUnionCode)
        {
            if (_municipalCodes == null)
            {
                var table = new Dictionary<int, List<Tuple<int, string>>>();
                using (var stream = typeof(BrazilFiscalConfigBE).Assembly.GetManifestResourceStream("RalnoRa.Entities.Brazil.Resources.MunicipalCodes.csv"))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Split(';');
                        if (parts.Length != 2 || !int.TryParse(parts[0], out int code)) continue;
                        // The first two digits of the 7-digit code are the state's IBGE code.
                        int uf = code / 100000;
                        if (!table.TryGetValue(uf, out var list)) table[uf] = list = new List<Tuple<int, string>>();
                        list.Add(new Tuple<int, string>(code, parts[1]));
                    }
                }
                _municipalCodes = table;
            }

            return _municipalCodes.TryGetValue((int)federalUnionCode, out var municipalities)
                ? municipalities.ToList()
                : new List<Tuple<int, string>>();
        }

        /// <summary>
        /// Issuer state from the two-digit state code; as GetUf, but the issuer can not be abroad,
        /// so 99 throws.
        /// </summary>
        public static TUfEmi GetUfEmi(int ufcode)
        {
            TUf uf = GetUf(ufcode);
            if (uf == TUf.EX)
            {
                throw new NotSupportedException("A UF que selecionou ainda não é suportada.");
            }
            return (TUfEmi)Enum.Parse(typeof(TUfEmi), uf.ToString());
        }
    }
}
