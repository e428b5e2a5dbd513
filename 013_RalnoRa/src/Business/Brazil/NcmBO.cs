/*
 * Loads a semicolon-separated NCM tax table into memory and refreshes it from an FTP server once
 * the file's expiration date has passed. It also reads a CEST table and matches CEST entries to
 * NCM codes. The constructor loads NCM.csv into the shared Content array and publishes the parsed
 * records in GlobalVars.GlobalListNcmBE. If the file is missing, VerifyAndUpdateNCMFile downloads
 * it, renames it into place and calls the loader again. GetCestListFromNcmCode searches the NCM
 * and CEST lists held in GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;

using RalnoRa.Utils;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil
{
    public class NcmBO
    {
        /// <summary>
        /// Created lazily by GetInstance, so the file is loaded on the first call.
        /// </summary>
        private static NcmBO _instance;
        /// <summary>
        /// Lines of the last loaded NCM file with blank lines removed: index 0 is the header and
        /// index 1 is the first record, which the sample and expiration lookups read.
        /// </summary>
        private static string[] Content;


        /// <summary>
        /// Retorna referencia da Classe em Memória
        /// </summary>
        /// <returns></returns>
        public static NcmBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new NcmBO();
            }

            return _instance;
        }

        /// <summary>
        /// NCM.csv caminho e nome do arquivo
        /// </summary>
        private string NCMFILE = "NCM.csv";
        private string CESTFILE = "CEST.csv";

        /// <summary>
        /// Consturutor, carrega NCM.csv na memória
        /// </summary>
        public NcmBO()
        {
            // Loading happens at construction, so the instance returned by GetInstance has either
            // parsed data or has already attempted a download.
            LoadNCMListFromCSV();
        }


        /// <summary>
        /// Carregar NCM.csv na memória.
        /// </summary>
        private void LoadNCMListFromCSV()
        {
            // A missing file triggers a download with useLatest set to true, which skips the date
            // comparison and the backup rename. On success that path calls back into this method
            // with the file now present.
            if (!File.Exists(NCMFILE))
            {
                Log.Write("[BR] NCM: Arquivo não existe na pasta Bin");
                VerifyAndUpdateNCMFile(true);
                return;
            }

            // Splitting on both CR and LF with RemoveEmptyEntries handles CRLF and LF line endings
            // alike, without leaving empty lines between records.
            Content = File.ReadAllText(NCMFILE).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            GlobalVars.GlobalListNcmBE = GetNcmList();
        }

        /// <summary>
        /// Obtém um campo no registro 2 do arquivo indicado
        /// </summary>
        /// <returns></returns>
        public static string GetSampleNcmData(NcmFieldsEnum ncmFieldsEnum)
        {
            // Returns one column of the first data record; for example, ExpirationDate reads
            // column 9.
            if(Content != null)
                return Content[1].Split(';')[(int)ncmFieldsEnum];

            return null;
        }


        /// <summary>
        /// Atualizar lista NCM.csv
        /// </summary>
        public void VerifyAndUpdateNCMFile(bool useLatest = false)
        {
            try
            {
                if (GlobalVars.GlobalBrazilFiscalConfig == null)
                    GlobalVars.GlobalBrazilFiscalConfig = new Entities.Brazil.BrazilFiscalConfigBE();

                // MinValue when useLatest is set, so any dated folder on the server counts as
                // newer.
                DateTime currentFileExpirationDate = DateTime.MinValue;
                if (!useLatest)
                {
                    // With no Content the value stays at today, which fails the expiry check
                    // below, so no update runs. If the column fails to parse, TryParse leaves
                    // MinValue, which forces an update.
                    currentFileExpirationDate = DateTime.Now;
                    if (Content != null) 
                        DateTime.TryParse(Content[1].Split(';')[9], out currentFileExpirationDate);
                }

                // Updates are skipped entirely while a debugger is attached.
                if (!Debugger.IsAttached)
                {
                    if (currentFileExpirationDate.Date < DateTime.Now.Date && NetworkUtils.CheckForInternetConnection(true))
                    {
                        DateTime lastFileExpirationDateAvailable = DateTime.Now;
                        var ftpManager = new FTPManager("ftp://ftp.updates.example", "ncmupdate", "downloads@updates.example", "<FTP_PASSWORD>");

                        // Folder names are yyyyMMdd, so descending text order is also
                        // newest-date-first.
                        var folderAux = ftpManager.ListDir().Where(o => o.Type == FTPObjectType.Directory).OrderByDescending(o => o.Description).ToList();
                        var folder = folderAux.FirstOrDefault();
                        var lastExpDate = folder.Description;

                        // An unparsable folder name yields MinValue here, which fails the
                        // newer-than check, so nothing is downloaded.
                        DateTime.TryParseExact(lastExpDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastFileExpirationDateAvailable);
                        // The newest folder is used only if its date is not in the future and is
                        // later than the current file's expiration.
                        if (lastFileExpirationDateAvailable.Date <= DateTime.Now.Date && lastFileExpirationDateAvailable.Date > currentFileExpirationDate)
                        {
                            // A second manager is scoped to the chosen dated subfolder, from which
                            // the state-specific file named from UFCode is fetched.
                            var ftpEspecificManager = new FTPManager("ftp://ftp.updates.example", "ncmupdate/" + lastExpDate, "downloads@updates.example", "<FTP_PASSWORD>");
                            //download latest
                            if (ftpEspecificManager.DownloadFile("NCM" + (GlobalVars.GlobalBrazilFiscalConfig.UFCode) + ".csv"))
                            {
                                // On the missing-file path there is no current file to back up.
                                if (!useLatest)
                                {
                                    //rename current file as old
                                    var oldFilename = NCMFILE + "." + currentFileExpirationDate.ToString("yyyyMMdd");
                                    if (!File.Exists(oldFilename))
                                        File.Move(NCMFILE, oldFilename);
                                    else
                                        File.Delete(NCMFILE);
                                }

                                // The downloaded state file, taken from the working directory,
                                // replaces NCM.csv.
                                File.Move("NCM" + (GlobalVars.GlobalBrazilFiscalConfig.UFCode) + ".csv", NCMFILE);

                                // Reloading refreshes both Content and the global NCM list from
                                // the new file.
                                LoadNCMListFromCSV();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; Content and the global list keep whatever was loaded
                // before.
                Log.Write("Error updating NCM tables.");
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Obtém uma lista com os itens do arquivo NCM.CSV
        /// </summary>
        /// <returns></returns>
        public List<NcmBE> GetNcmList()
        {
            List<NcmBE> ncmList = new List<NcmBE>();
            try
            {
                var lines = Content;
                if (lines == null)
                    return ncmList;

                string[] fields = null;
                NcmBE ncmItem = null;

                // Starts at index 1 to skip the header line.
                for (int nr = 1; nr < lines.Length; nr++)
                {
                    fields = lines[nr].Split(';');
                    // A record needs at least 8 columns, since MunicipalTax is index 7. Shorter
                    // lines are skipped without logging.
                    if (fields != null && fields.Length >= (int)NcmFieldsEnum.MunicipalTax + 1)
                    {

                        //Corrigir codificação dos caracteres Brasileiros. 
                        //A codificação do arquivo CSV vem do site da Receita Federal; caso seja aberto no Notepad, as 
                        // colunas saem desconfiguradas, mas o texto aparece de forma correta; 
                        string description = fields[(int)NcmFieldsEnum.Description];
                        // The description is converted from the system default code page to
                        // ISO-8859-1 so Brazilian accented characters come out correctly.
                        Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
                        if (encoding != null)
                        {
                            byte[] origBytes = Encoding.Default.GetBytes(description);
                            description = encoding.GetString(Encoding.Convert(Encoding.Default, encoding, origBytes));
                        }
                        
                        ncmItem = new NcmBE();
                        ncmItem.Code = fields[(int)NcmFieldsEnum.Code].StringToIntIgnoreErrors();
                        ncmItem.Description = description.Replace("\"", "");
                        ncmItem.NationalTax = fields[(int)NcmFieldsEnum.NationalTax].StringToDecimalIgnoreErrors();
                        ncmItem.ImportedTax = fields[(int)NcmFieldsEnum.ImportedTax].StringToDecimalIgnoreErrors();
                        ncmItem.StateTax = fields[(int)NcmFieldsEnum.StateTax].StringToDecimalIgnoreErrors();
                        ncmItem.MunicipalTax = fields[(int)NcmFieldsEnum.MunicipalTax].StringToDecimalIgnoreErrors();

                        ncmList.Add(ncmItem);
                    }
                }

                return ncmList;
            }
            catch
            {
                Log.Write("[BR] NCM: Erro ao executar Leitura do Arquivo");
                return ncmList;
            }
        }

        /// <summary>
        /// Obter Lista de Cest
        /// </summary>
        /// <returns></returns>
        public List<CestBE> GetCestList()
        {
            List<CestBE> cestList = new List<CestBE>();
            try
            {
                // The CEST file is read from disk on every call; nothing here caches it.
                var lines = System.IO.File.ReadAllLines(CESTFILE);
                string[] fields = null;
                CestBE cestItem = null;
                for (int nr = 1; nr < lines.Length; nr++)
                {
                    fields = lines[nr].Split(';');
                    // Needs at least three columns: CEST code, NCM code and description.
                    if (fields != null && fields.Length >= 3)
                    {
                        //Corrigir codificação dos caracteres Brasileiros. 
                        //A codificação do arquivo CSV vem do site da Receita Federal; caso seja aberto no Notepad, as 
                        // colunas saem desconfiguradas, mas o texto aparece de forma correta; 
                        Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
                        byte[] origBytes = Encoding.Default.GetBytes(fields[2]);
                        string description = encoding.GetString(Encoding.Convert(Encoding.Default, encoding, origBytes));

                        //preencher lista
                        cestItem = new CestBE()
                        {
                            Code = fields[0].StringToIntIgnoreErrors(),
                            NcmCode = fields[1].StringToIntIgnoreErrors(),
                            Description = description
                        };
                        // Entries whose codes are zero or negative are dropped. The logged line
                        // number is nr + 1, which is 1-based and counts the header.
                        if (cestItem.NcmCode <= 0 || cestItem.Code <= 0)
                        {
                            Log.Write("[BR] CEST: Código NCM inválido detectado no Arquivo CEST.CSV na linha " + (nr + 1));
                            continue;
                        }

                        cestList.Add(cestItem);
                    }
                    else
                        Log.Write("[BR] CEST: Linha inválida no arquivo CEST.CSV: " + (nr + 1));
                }

                return cestList;
            }
            catch(Exception ex)
            {
                Log.Write("[BR] CEST: Erro na leitura do Arquivo CEST.csv :");
                Log.Write(ex);
                return cestList;
            }
        }
        /// <summary>
        /// Obtém o código de CEST correspondente a um determinado Código NCM.
        /// </summary>
        /// <param name="ncmCode"></param>
        /// <returns></returns>
        public List<CestBE> GetCestListFromNcmCode(int ncmCode)
        {
            List<CestBE> cestList = new List<CestBE>();
            NcmBE ncmItem = null;
            // Finds the NCM record in the loaded list; the strict CEST match below runs only if
            // that code exists there.
            if (GlobalVars.GlobalListNcmBE != null && GlobalVars.GlobalListNcmBE.Count > 0)
                ncmItem = GlobalVars.GlobalListNcmBE.FirstOrDefault(o => o.Code == ncmCode);

            if (ncmItem != null)        //Pesquisa estrita por prioridade;
                cestList = GlobalVars.GlobalListCestBE.Where(o => o.NcmCode == ncmCode).ToList();

            //Quando não for encontrado o registro de CEST por completo, tentar encontrar por composição parcial entre o código NCM e CEST
            if (cestList == null || (cestList.Count <= 0 && ncmCode.ToString().Length >= 4))
                cestList = GlobalVars.GlobalListCestBE.Where(o => o.NcmCode.ToString().StartsWith(ncmCode.ToString().Substring(0, 4))).ToList();

            return cestList;
        }

        /// <summary>
        /// Column positions in a semicolon-split NCM line; the gaps are columns this code does not
        /// read.
        /// </summary>
        public enum NcmFieldsEnum
        { 
            Code = 0,
            Description = 3,
            NationalTax = 4,
            ImportedTax = 5,
            StateTax = 6,
            MunicipalTax = 7,
            StartDate = 8,
            ExpirationDate = 9,
            Version = 11
        }

    }
}
