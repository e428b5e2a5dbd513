/*
 * Upgrade step 202107 runs code instead of returning SQL. It acts only on installs where
 * ClientCountryCode is 55 and the Brazil fiscal config does not yet have UsesFiscalIdsInstead set.
 * For those, it turns each item's six stored tax codes from 1-based positions in filtered
 * FiscalTaxesBrazil lists into the Ids of those list entries. It writes the result to
 * itemstaxesbrasil and items, then sets the flag, so a later run skips the block and never
 * converts Ids a second time.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202107 : DatabaseInitializerBase
    {
        public MySqlInit202107(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202107) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            // Installs with any other country code skip straight to the empty return.
            if (SolroMex.ClientCountryCode == 55)
            {
                ConfigProvider configProvider = new ConfigProvider();
                BrazilFiscalConfigBE fiscalConfig = new BrazilFiscalConfigBE();
                configProvider.Get(fiscalConfig);
                if (!fiscalConfig.UsesFiscalIdsInstead)
                {
                    FiscalTaxesBrazilProvider fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();
                    // Each list is read once, before the loop. Input lists take rows marked E or A
                    // and output lists take rows marked S or A, so a row marked A appears in both.
                    List<FiscalTaxesBrazilBE> icmsList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'ICMS' OR Type = 'CSOSN'");
                    List<FiscalTaxesBrazilBE> pisInputList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'PIS' AND (InOrOut = 'E' OR InOrOut = 'A')");
                    List<FiscalTaxesBrazilBE> pisOutputList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'PIS' AND (InOrOut = 'S' OR InOrOut = 'A')");
                    List<FiscalTaxesBrazilBE> cofinsInputList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'COFINS' AND (InOrOut = 'E' OR InOrOut = 'A')");
                    List<FiscalTaxesBrazilBE> cofinsOutputList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'COFINS' AND (InOrOut = 'S' OR InOrOut = 'A')");
                    List<FiscalTaxesBrazilBE> ipiList = fiscalTaxesBrazilProvider.GetAll("WHERE Type = 'IPI'");

                    ItemTaxesBrazilProvider itemTaxesProvider = new ItemTaxesBrazilProvider();
                    // The items are converted and the flag saved in one transaction: a failure part way
                    // leaves every code a position and the flag false, so the next run converts each once.
                    Database.StartTransaction();
                    try
                    {
                        foreach (ItemTaxesBrazil iTax in itemTaxesProvider.GetAll())
                        {
                            // Example: IcmsCode 3 with five ICMS or CSOSN rows becomes
                            // icmsList[2].Id. IcmsCode 7 with five rows, or a null entry at that
                            // index, becomes -1. Zero and negative codes are left unchanged.
                            if (iTax.IcmsCode > 0) iTax.IcmsCode = (icmsList != null && icmsList.Count > (iTax.IcmsCode - 1) && icmsList[iTax.IcmsCode - 1] != null) ? icmsList[iTax.IcmsCode - 1].Id : -1;
                            if (iTax.IpiCode > 0) iTax.IpiCode = (ipiList != null && ipiList.Count > (iTax.IpiCode - 1) && ipiList[iTax.IpiCode - 1] != null) ? ipiList[iTax.IpiCode - 1].Id : -1;
                            if (iTax.PisInCode > 0) iTax.PisInCode = (pisInputList != null && pisInputList.Count > (iTax.PisInCode - 1) && pisInputList[iTax.PisInCode - 1] != null) ? pisInputList[iTax.PisInCode - 1].Id : -1;
                            if (iTax.PisOutCode > 0) iTax.PisOutCode = (pisOutputList != null && pisOutputList.Count > (iTax.PisOutCode - 1) && pisOutputList[iTax.PisOutCode - 1] != null) ? pisOutputList[iTax.PisOutCode - 1].Id : -1;
                            if (iTax.CofinsInCode > 0) iTax.CofinsInCode = (cofinsInputList != null && cofinsInputList.Count > (iTax.CofinsInCode - 1) && cofinsInputList[iTax.CofinsInCode - 1] != null) ? cofinsInputList[iTax.CofinsInCode - 1].Id : -1;
                            if (iTax.CofinsOutCode > 0) iTax.CofinsOutCode = (cofinsOutputList != null && cofinsOutputList.Count > (iTax.CofinsOutCode - 1) && cofinsOutputList[iTax.CofinsOutCode - 1] != null) ? cofinsOutputList[iTax.CofinsOutCode - 1].Id : -1;

                            // Both tables get the same six converted values, so items matches
                            // itemstaxesbrasil for that key. The key is passed through
                            // EscapeSqlText because it is placed inside a quoted literal.
                            Database.ExecuteCommand("UPDATE itemstaxesbrasil SET IcmsCode = " + iTax.IcmsCode.ToString() + ", IpiCode = "
                                + iTax.IpiCode.ToString() + ", PisInCode = " + iTax.PisInCode.ToString() + ", PisOutCode = " + iTax.PisOutCode.ToString() + ", CofinsInCode = " + iTax.CofinsInCode.ToString() + ", CofinsOutCode = "
                                + iTax.CofinsOutCode.ToString() + " WHERE ItemKeyId = '" + EscapeSqlText(iTax.ItemKeyId) + "'");

                            Database.ExecuteCommand("UPDATE items SET IcmsCode = " + iTax.IcmsCode.ToString() + ", IpiCode = "
                                + iTax.IpiCode.ToString() + ", PisInCode = " + iTax.PisInCode.ToString() + ", PisOutCode = " + iTax.PisOutCode.ToString() + ", CofinsInCode = " + iTax.CofinsInCode.ToString() + ", CofinsOutCode = "
                                + iTax.CofinsOutCode.ToString() + " WHERE KeyId = '" + EscapeSqlText(iTax.ItemKeyId) + "'");
                        }

                        fiscalConfig.UsesFiscalIdsInstead = true;
                        configProvider.Save(fiscalConfig);
                        Database.CommitTransaction();
                    }
                    catch
                    {
                        // The exception is rethrown unchanged after the rollback, so the caller
                        // sees the original failure.
                        Database.RollbackTransaction();
                        throw;
                    }
                }
            }

            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }

        /// <summary>
        /// This escapes text for a single-quoted MySQL literal by doubling backslashes first and
        /// then single quotes, and returns null for null. Example: a\'b becomes a\\''b, which MySQL
        /// reads back as a\'b.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
