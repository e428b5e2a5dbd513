/*
 * Reads tax rows from the semicolon-separated NCM.csv and CEST.csv files into lists of NcmBE and
 * CestBE, and finds the CEST records that belong to an NCM code. The two readers skip the header
 * line, turn unparseable numbers into 0 and log problems. On failure they return whatever was
 * read, without throwing. The lookup reads only GlobalVars.GlobalListNcmBE and
 * GlobalVars.GlobalListCestBE, so those lists must be filled before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using System.IO;
using System.Data;

namespace RalnoRa.Business
{
    public class NcmBO
    {
        /// <summary>
        /// Zero-based column positions in an NCM.csv row; columns 1 and 2 are never read.
        /// </summary>
        public enum NcmFieldsEnum
        {
            Code = 0,
            Description = 3,
            NationalTax = 4,
            ImportedTax = 5,
            StateTax = 6,
            MunicipalTax = 7,
        }

        /// <summary>
        /// Lazily created by GetInstance; the public constructor still allows other instances.
        /// </summary>
        private static NcmBO _instance;

        /// <summary>
        /// Relative names, so both files are looked up in the process's current directory.
        /// </summary>
        private string NCMFILE = "NCM.csv";
        private string CESTFILE = "CEST.csv";

        public NcmBO()
        {
        }

        #region Base

        public static NcmBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new NcmBO();
            }
            return _instance;
        }

        public List<NcmBE> GetNcmList()
        {
            List<NcmBE> result = new List<NcmBE>();

            try
            {
                if (!File.Exists(NCMFILE))
                {
                    Log.Write("[BR] NCM: Arquivo não existe na pasta Bin");
                    return result;
                }

                // RemoveEmptyEntries drops blank lines and CRLF pairs, so the first remaining line
                // is treated as the header.
                String[] lines = File.ReadAllText(NCMFILE).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                String[] columns = null;
                NcmBE temp = null;

                for (int i = 1; i < lines.Length; i++)
                {
                    columns = lines[i].Split(';');
                    // Rows with fewer than 8 columns are skipped without logging, because
                    // MunicipalTax at index 7 must exist.
                    if (columns == null || columns.Length < 8)
                    {
                        continue;
                    }

                    temp = new NcmBE();
                    // A code that does not parse becomes 0 instead of failing the row.
                    temp.Code = columns[(int)NcmFieldsEnum.Code].StringToIntIgnoreErrors(0);
                    temp.Description = columns[(int)NcmFieldsEnum.Description];
                    temp.NationalTax = columns[(int)NcmFieldsEnum.NationalTax].StringToDecimalIgnoreErrors(0);
                    temp.ImportedTax = columns[(int)NcmFieldsEnum.ImportedTax].StringToDecimalIgnoreErrors(0);
                    temp.StateTax = columns[(int)NcmFieldsEnum.StateTax].StringToDecimalIgnoreErrors(0);
                    temp.MunicipalTax = columns[(int)NcmFieldsEnum.MunicipalTax].StringToDecimalIgnoreErrors(0);

                    result.Add(temp);
                }
                return result;
            }
            catch (Exception)
            {
                // The result may already hold the rows added before the exception.
                Log.Write("[BR] NCM: Erro ao executar Leitura do Arquivo");
                return result;
            }
        }

        public List<CestBE> GetCestList()
        {
            List<CestBE> result = new List<CestBE>();

            try
            {
                // Unlike the NCM reader, blank lines are kept, so each blank line is logged as
                // invalid below.
                String[] lines = File.ReadAllLines(CESTFILE);
                String[] columns = null;
                CestBE temp = null;

                for (int i = 1; i < lines.Length; i++)
                {
                    columns = lines[i].Split(';');
                    if (columns != null && columns.Length >= 3)
                    {
                        temp = new CestBE
                        {
                            Code = columns[0].StringToIntIgnoreErrors(0)
                            , NcmCode = columns[1].StringToIntIgnoreErrors(0)
                            , Description = columns[2]
                        };

                        // Non-numeric codes parse to 0, so they are rejected here too.
                        if (temp.NcmCode <= 0 || temp.Code <= 0)
                        {
                            Log.Write("[BR] CEST: Código NCM inválido detectado no Arquivo CEST.CSV na linha " + (i + 1));
                            continue;
                        }

                        result.Add(temp);
                    }
                    else
                    {
                        Log.Write("[BR] CEST: Linha inválida no arquivo CEST.CSV: " + (i + 1));
                    }
                }
            }
            catch (Exception error)
            {
                Log.Write("[BR] CEST: Erro na leitura do Arquivo CEST.csv :");
                Log.Write(error);
            }

            return result;
        }

        /// <summary>
        /// Obtém os registros de CEST a partir do Código do NCM.
        /// </summary>
        /// <param name="ncmCode">Código do NCM.</param>
        public List<CestBE> GetCestListFromNcmCode(int ncmCode)
        {
            List<CestBE> result = new List<CestBE>();

            NcmBE ncmFind = null;
            // An exact match is used only when the code exists in the NCM list.
            if (GlobalVars.GlobalListNcmBE != null && GlobalVars.GlobalListNcmBE.Count > 0)
            {
                ncmFind = GlobalVars.GlobalListNcmBE.FirstOrDefault(o => o.Code == ncmCode);
            }

            if (ncmFind != null)
            {
                result = GlobalVars.GlobalListCestBE.Where(o => o.NcmCode == ncmCode).ToList();
            }

            // If there is no exact match, codes with at least 4 characters fall back to a prefix
            // match; shorter codes return an empty list.
            if (result == null || (result.Count <= 0 && ncmCode.ToString().Length >= 4))
            {
                // Example: 22021000 gives the prefix "2202", which matches a CEST NCM code of
                // 22029900. Because the codes are ints, leading zeros are lost: 01012100 is
                // 1012100 and uses the prefix "1012".
                result = GlobalVars.GlobalListCestBE.Where(o => o.NcmCode.ToString().StartsWith(ncmCode.ToString().Substring(0, 4))).ToList();
            }

            return result;
        }

        #endregion Base
    }
}
