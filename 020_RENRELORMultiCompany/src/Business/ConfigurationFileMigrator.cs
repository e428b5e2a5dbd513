/*
 * Renames per-company configuration files in the configuration directory so their names follow
 * identifiers stored in the Companies table. Both public migrations first build VAT-keyed maps
 * through GetCompanyMaps, then scan the directory for one file extension and rename each matching
 * file in place with File.Move, never overwriting an existing target. A file whose name matches no
 * VAT, or whose new name already exists, is left untouched. Per-file errors are logged and
 * counted, so one bad file does not stop the rest, and each migration returns true only when no
 * file failed.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using RalnoRa.Utils;
using MySqlConnector;
using System.Collections.Generic;
using RENRELOR.MultiCompany.Data;

namespace RENRELOR.MultiCompany.Business
{
    public class ConfigurationFileMigrator
    {
        /// <summary>
        /// Used only by GetCompanyMaps to read the Companies rows that both migrations map against.
        /// </summary>
        private readonly DatabaseHelperHandler _dbHandler;

        public ConfigurationFileMigrator(DatabaseHelperHandler dbHandler)
        {
            _dbHandler = dbHandler ?? throw new ArgumentNullException(nameof(dbHandler));
        }

        /// <summary>
        /// Renames "&lt;VAT&gt;.lic" files to "&lt;LicenceId&gt;.lic"; for example, with a row
        /// whose Vat is "500100200" and LicenceId is "L-7", the file 500100200.lic becomes L-7.lic.
        /// </summary>
        public bool MigrateLicFiles()
        {
            try
            {
                if (!Directory.Exists(Constant.PathConfig))
                {
                    Log.Write($"O diretório de configuração '{Constant.PathConfig}' não foi encontrado.");
                    return false;
                }

                // Only the VAT-to-licence map is used here, and an empty map ends the run with
                // false, including one left empty by a failed query.
                var (vatToLicense, _) = GetCompanyMaps();
                if (vatToLicense == null || vatToLicense.Count == 0)
                {
                    return false;
                }

                string[] files = Directory.GetFiles(Constant.PathConfig, "*.lic");
                int moved = 0, skipped = 0, failed = 0;

                foreach (var source in files)
                {
                    string vatCandidate = Path.GetFileNameWithoutExtension(source);
                    string fileName = Path.GetFileName(source);
                    try
                    {
                        // The whole file name must equal a VAT exactly, using the dictionary's
                        // case-sensitive lookup, so files already renamed to a licence id are
                        // normally skipped on later runs.
                        if (!vatToLicense.ContainsKey(vatCandidate))
                        {
                            skipped++;
                            continue;
                        }

                        string targetFileName = $"{vatToLicense[vatCandidate]}.lic";
                        string target = Path.Combine(Constant.PathConfig, targetFileName);

                        // An existing target is kept as it is and the source stays under its VAT
                        // name, so no licence file is overwritten.
                        if (File.Exists(target))
                        {
                            skipped++;
                            continue;
                        }

                        File.Move(source, target);
                        moved++;
                    }
                    catch (IOException ex)
                    {
                        Log.Write($"Falha ao mover '{fileName}'. Detalhes: {ex.Message}");
                        failed++;
                    }
                    catch (Exception ex)
                    {
                        Log.Write($"Falha ao processar '{fileName}'. Detalhes: {ex.Message}");
                        failed++;
                    }
                }

                // Skipped files do not affect the result; only caught per-file exceptions make it
                // false.
                return failed == 0;
            }
            catch (Exception ex)
            {
                Log.Write($"Falha inesperada ao executar a migração de ficheiros .lic. Detalhes: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Renames .ini files whose names begin with a company VAT to
        /// "&lt;VAT&gt;_&lt;CompanyId&gt;.ini"; for example, 500100200_pos.ini becomes
        /// 500100200_&lt;CompanyId&gt;.ini.
        /// </summary>
        public bool MigrateIniFiles()
        {
            try
            {

                if (!Directory.Exists(Constant.PathConfig))
                {
                    return false;
                }

                var (_, vatToCompany) = GetCompanyMaps();
                if (vatToCompany == null || vatToCompany.Count == 0)
                {
                    Log.Write("Nenhuma empresa encontrada na base de dados para mapeamento VAT → CompanyId.");
                    return false;
                }

                string[] files = Directory.GetFiles(Constant.PathConfig, "*.ini");
                int moved = 0, skipped = 0, failed = 0;

                foreach (var file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                    try
                    {
                        if (string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                        {
                            skipped++;
                            continue;
                        }

                        // Matching is a case-insensitive prefix test, and the first VAT in the
                        // dictionary's enumeration order that fits wins. When one VAT is a prefix
                        // of another, the chosen company therefore depends on that order.
                        var matchedVat = vatToCompany.Keys.FirstOrDefault(v =>
                            fileNameWithoutExtension.StartsWith(v, StringComparison.OrdinalIgnoreCase));

                        if (string.IsNullOrEmpty(matchedVat))
                        {
                            skipped++;
                            continue;
                        }

                        if (!vatToCompany.TryGetValue(matchedVat, out Guid companyId))
                        {
                            skipped++;
                            continue;
                        }

                        // The VAT is written as stored in the database, not as spelled in the file
                        // name, and the Guid is written in its default hyphenated form.
                        string targetFileName = $"{matchedVat}_{companyId}.ini";
                        string target = Path.Combine(Constant.PathConfig, targetFileName);

                        // A file already in the target form maps to itself here, so it counts as
                        // skipped and rerunning the migration leaves it alone.
                        if (File.Exists(target))
                        {
                            skipped++;
                            continue;
                        }

                        File.Move(file, target);
                        moved++;
                    }
                    catch (IOException ex)
                    {
                        Log.Write($"Falha ao mover {fileName}. - {ex.Message}");
                        failed++;
                    }
                    catch (Exception ex)
                    {
                        Log.Write($"Falha ao processar '{fileName}'. {ex.Message}");
                        failed++;
                    }
                }

                return failed == 0;
            }
            catch (Exception ex)
            {
                Log.Write($"Falha inesperada na migração de ficheiros .ini. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads every Companies row once and builds two maps keyed by trimmed VAT. A row with an
        /// empty VAT is ignored, and a later row with the same VAT replaces an earlier one. A row
        /// joins the licence map only with a non-empty LicenceId, and the company map only when its
        /// CompanyId parses as a Guid.
        /// </summary>
        private (Dictionary<string, string> vatToLicense, Dictionary<string, Guid> vatToCompany) GetCompanyMaps()
        {
            var vatToLicense = new Dictionary<string, string>();
            var vatToCompany = new Dictionary<string, Guid>();

            try
            {
                string query = "SELECT Vat, LicenceId, CompanyId FROM Companies;";
                using (DataTable dt = _dbHandler.GetDataTable(query))
                {
                    if (dt != null)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string vat = row["Vat"]?.ToString()?.Trim();
                            string licenseId = row["LicenceId"]?.ToString()?.Trim();
                            string companyIdStr = row["CompanyId"]?.ToString()?.Trim();

                            if (!string.IsNullOrEmpty(vat))
                            {
                                if (!string.IsNullOrEmpty(licenseId))
                                {
                                    vatToLicense[vat] = licenseId;
                                }

                                if (Guid.TryParse(companyIdStr, out Guid id))
                                {
                                    vatToCompany[vat] = id;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Query errors are logged rather than thrown, so callers get whatever maps were
                // filled so far, often empty, and treat emptiness as failure.
                Log.Write($"Falha ao obter mapeamentos VAT → LicenceId e CompanyId. {ex.Message}");
            }

            return (vatToLicense, vatToCompany);
        }
    }
}
